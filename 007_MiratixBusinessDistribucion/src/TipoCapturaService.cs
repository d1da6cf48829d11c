/*
 * Capture-type catalog service over the Distribution schema's TiposCapturas table, adding Nombre
 * and Descripcion to the generic catalog base's read and update.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Security = Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion {
    public class TipoCapturaService : CatalogService<TipoCapturaInfo> {

        public TipoCapturaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Distribution", "TiposCapturas", sessionID) {
            Connection = connection;
            Transaction = transaction;
        }

        public TipoCapturaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public TipoCapturaService(Guid sessionID) : this(sessionID, null) { }

        internal TipoCapturaService() : this(Guid.Empty) { }

        /// <summary>
        /// Nombre and Descripcion are read from ItemInfo after base.GetDetail has run, and a DBNull
        /// in either becomes an empty string through ToString.
        /// </summary>
        public override void GetDetail(int idTipoCaptura, TipoCapturaInfo tipoCaptura, bool checkStatus) {
             base.GetDetail(idTipoCaptura, tipoCaptura, checkStatus);
			tipoCaptura.Nombre = ItemInfo["Nombre"].ToString();
			tipoCaptura.Descripcion = ItemInfo["Descripcion"].ToString();

		}

        /// <summary>
        /// Both parameters are added to SPUpdate before base.Update, so they are already attached
        /// when the base executes the command.
        /// </summary>
        public override TipoCapturaInfo Update(TipoCapturaInfo tipoCaptura) {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoCaptura.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = tipoCaptura.Descripcion;
            return base.Update(tipoCaptura);
        }

        /// <summary>
        /// Adds no checks of its own, so validation is exactly what the base does.
        /// </summary>
        protected override bool ValidateInfo(TipoCapturaInfo tipoCaptura) {
            return base.ValidateInfo(tipoCaptura);
		}

		public override TipoCapturaInfo Create() {
			return new TipoCapturaInfo();
		}
	}
}
