/*
 * Catalog service for "TiposOrdenes" in the "Maintenance" schema. LoadList returns the unmapped
 * DataTable from a database function run on Connection. GetDetail fills Nombre and Descripcion
 * from ItemInfo after the base call, and Update adds the same two fields to SPUpdate before the
 * base call.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;


namespace Miratix.Business.Mantenimiento
{
    public class TipoOrdenService : CatalogService<TipoOrdenInfo>
    {
        public DataTable LoadList()
        {
            DataTable tipoOrden = new DataTable();
            try
            {
                FunctionSQL fn = new FunctionSQL("Maintenance", "fxTiposOrdenesCBO", this.Connection);
                fn.Fill(tipoOrden);
            }
            catch (Exception ex)
            {
                // Wraps every failure of the function call in a BusinessException, with the
                // original kept as the inner exception.
                throw new BusinessException("Error al obtener los Tipos de oRDENES.", ex);
            }
            return tipoOrden;
        }

        public TipoOrdenService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "TiposOrdenes", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public TipoOrdenService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }
        public TipoOrdenService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        /// <summary>
        /// Chains to the Guid.Empty constructor, which leaves Connection and Transaction null.
        /// </summary>
        internal TipoOrdenService() 
            : this(Guid.Empty)
        { }

        public override void GetDetail(int idTipoOrden, TipoOrdenInfo tipoOrden, bool checkStatus)
        {
            base.GetDetail(idTipoOrden, tipoOrden, checkStatus);

            tipoOrden.Nombre = ItemInfo["Nombre"].ToString();
            // ToString on a DBNull value gives an empty string, so a missing Descripcion arrives
            // as "" and does not throw.
            tipoOrden.Descripcion = ItemInfo["Descripcion"].ToString();
        }

        public override TipoOrdenInfo Update(TipoOrdenInfo tipoOrden)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoOrden.Nombre;
            // Parameter names match the columns read in GetDetail.
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = tipoOrden.Descripcion;

            return base.Update(tipoOrden);
        }

        protected override bool ValidateInfo(TipoOrdenInfo tipoOrden)
        {
            return base.ValidateInfo(tipoOrden);
        }

        public override TipoOrdenInfo Create()
        {
            return new TipoOrdenInfo();
        }
    }
}
