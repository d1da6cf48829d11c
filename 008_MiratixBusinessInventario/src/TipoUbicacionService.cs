/*
 * Reads and saves location-type records through the inherited catalog service, adding Nombre and
 * IdCuenta to the detail load and to the save command. LoadList fills a table from
 * fxTiposUbicacionCBO. The constructors chain to one that stores the connection and transaction
 * used by later calls.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.Inventario
{
    public class TipoUbicacionService : CatalogService<TipoUbicacionInfo>
    {
        #region Métodos

        #region Metodos Publicos

        public DataTable LoadList()
        {
            DataTable ret = new DataTable();
            try
            {
                // Built with the connection only, so Transaction is not passed to this query.
                FunctionSQL fxList = new FunctionSQL("Inventory", "fxTiposUbicacionCBO", this.Connection);
                fxList.Fill(ret);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los tipos de ubicación.", ex);
            }
            return ret;
        }

        #endregion
        #endregion

        #region Constructors

        public TipoUbicacionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Inventory", "TiposUbicacion", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public TipoUbicacionService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public TipoUbicacionService(Guid sessionID)
            : this(sessionID, null) { }

        /// <summary>
        /// Empty session with null connection and transaction, as the facade constructor uses.
        /// </summary>
        internal TipoUbicacionService()
            : this(Guid.Empty) { }
        #endregion

        #region Metodos base

        public override void GetDetail(Int32 idTipoUbicacion, TipoUbicacionInfo tipoUbicacion, Boolean checkStatus)
        {
            base.GetDetail(idTipoUbicacion, tipoUbicacion, checkStatus);

            tipoUbicacion.Nombre = ItemInfo["Nombre"].ToString();
            // IdCuenta is unboxed directly; a DBNull or non-Int32 value in ItemInfo throws
            // InvalidCastException.
            tipoUbicacion.IdCuenta = (Int32)ItemInfo["IdCuenta"];
        }

        public override TipoUbicacionInfo Update(TipoUbicacionInfo tipoUbicacion)
        {
            // These parameters join the inherited SPUpdate before base.Update is called.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoUbicacion.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = tipoUbicacion.IdCuenta;

            return base.Update(tipoUbicacion);
        }


        /// <summary>
        /// Adds no checks beyond the base ones.
        /// </summary>
        protected override bool ValidateInfo(TipoUbicacionInfo tipoUbicacion)
        {
            return base.ValidateInfo(tipoUbicacion);
        }

        public override TipoUbicacionInfo Create()
        {
            return new TipoUbicacionInfo();
        }
        #endregion
    }
}
