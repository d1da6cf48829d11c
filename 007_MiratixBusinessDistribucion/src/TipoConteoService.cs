/*
 * Count-type catalog service over the Distribution schema's TiposConteos table. It extends the
 * generic catalog base with Nombre, Descripcion and TAG, and adds a list query that takes a branch
 * and the session's current user.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Security = Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion {
    public class TipoConteoService : CatalogService<TipoConteoInfo> {

        public DataTable LoadTipoConteoCBO(int idSucursal) {
            try {
                FunctionSQL function = new FunctionSQL("Distribution", "fxTiposConteosCBO", Connection, Transaction);
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return function.GetTable();
            } catch ( BusinessException e ) {
                throw e;
            } catch ( Exception e ) {
                throw new BusinessException("Error al cargar los tipos de conteo", e);
            }
        }

        public TipoConteoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Distribution", "TiposConteos", sessionID) {
            Connection = connection;
            Transaction = transaction;
        }

        public TipoConteoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public TipoConteoService(Guid sessionID) : this(sessionID, null) { }

        internal TipoConteoService() : this(Guid.Empty) { }

        /// <summary>
        /// Reads Nombre, Descripcion and TAG from ItemInfo once base.GetDetail has run, and a
        /// DBNull in any of them turns into an empty string.
        /// </summary>
        public override void GetDetail(int idTipoConteo, TipoConteoInfo tipoConteo, bool checkStatus) {
             base.GetDetail(idTipoConteo, tipoConteo, checkStatus);
			tipoConteo.Nombre = ItemInfo["Nombre"].ToString();
			tipoConteo.Descripcion = ItemInfo["Descripcion"].ToString();
			tipoConteo.TAG = ItemInfo["TAG"].ToString();

		}

        /// <summary>
        /// TAG travels alongside Nombre and Descripcion as a string parameter, staged on SPUpdate
        /// before the base executes it.
        /// </summary>
        public override TipoConteoInfo Update(TipoConteoInfo tipoConteo) {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoConteo.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = tipoConteo.Descripcion;
            SPUpdate.Parameters.Add("@TAG", DbType.String).Value = tipoConteo.TAG;
            return base.Update(tipoConteo);
        }

        protected override bool ValidateInfo(TipoConteoInfo tipoConteo) {
            return base.ValidateInfo(tipoConteo);
		}

		public override TipoConteoInfo Create() {
			return new TipoConteoInfo();
		}
	}
}
