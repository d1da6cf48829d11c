/*
 * Catalog service for "TiposTransmision" in the "Maintenance" schema. LoadList fills a DataTable
 * from a database function called with the idEmpresa parameter. GetDetail copies Nombre and
 * IdCuenta from ItemInfo after the base call, and Update adds both as SPUpdate parameters before
 * the base call.
 */
using System;

using System.Data;

using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class TipoTransmisionService : CatalogService<TipoTransmisionInfo>
    {
        public DataTable LoadList(int idEmpresa)
        {
            DataTable tipoTransmision = new DataTable();
            try
            {
                FunctionSQL fn = new FunctionSQL("Maintenance", "fxTiposTransmisionCBO", this.Connection);
                // idEmpresa is passed through unchanged as @IdEmpresa; the facade takes it
                // straight from its own caller.
                fn.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                fn.Fill(tipoTransmision);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a BusinessException carrying the original exception.
                throw new BusinessException("Error al obtener los Tipos de Transmisión.", ex);
            }
            return tipoTransmision;
        }

        /// <summary>
        /// Every constructor ends here. The shorter ones pass null for the transaction, and the
        /// shortest passes null for the connection too.
        /// </summary>
        public TipoTransmisionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "TiposTransmision", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public TipoTransmisionService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }
        public TipoTransmisionService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        internal TipoTransmisionService()
            : this(Guid.Empty)
        { }

        public override void GetDetail(int idTipoTransmision, TipoTransmisionInfo tipoTransmision, bool checkStatus)
        {
            base.GetDetail(idTipoTransmision, tipoTransmision, checkStatus);

            tipoTransmision.Nombre = ItemInfo["Nombre"].ToString();
            // Unboxing to int throws if IdCuenta is DBNull or not an int.
            tipoTransmision.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override TipoTransmisionInfo Update(TipoTransmisionInfo tipoTransmision)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoTransmision.Nombre;
            // Matches the column read in GetDetail.
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = tipoTransmision.IdCuenta;

            return base.Update(tipoTransmision);
        }

        protected override bool ValidateInfo(TipoTransmisionInfo tipoTransmision)
        {
            return base.ValidateInfo(tipoTransmision);
        }

        public override TipoTransmisionInfo Create()
        {
            return new TipoTransmisionInfo();
        }
    }
}
