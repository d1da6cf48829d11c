/*
 * Catalog service for "TiposMotor" in the "Maintenance" schema. LoadList fills a DataTable
 * straight from a database function and returns it without mapping rows to item objects. GetDetail
 * copies six columns from ItemInfo into TipoMotorInfo after the base call. Update adds the same
 * six values as SPUpdate parameters before calling the base, so the two lists must stay in step
 * when a field is added.
 */
using System;

using System.Data;

using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class TipoMotorService : CatalogService<TipoMotorInfo>
    {
        public DataTable LoadList()
        {
            DataTable tipoMotor = new DataTable();
            try
            {
                // Uses Connection only. A failure is wrapped in BusinessException, so callers of
                // this method get that type and not the raw data exception.
                FunctionSQL fn = new FunctionSQL("Maintenance", "fxTiposMotorCBO", this.Connection);
                fn.Fill(tipoMotor);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los Tipos de Motor.", ex);
            }
            return tipoMotor;
        }

        public TipoMotorService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "TiposMotor", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public TipoMotorService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }
        public TipoMotorService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        /// <summary>
        /// Used by TipoMotorFacade's constructor; it has Guid.Empty as session and no connection.
        /// </summary>
        internal TipoMotorService()
            : this(Guid.Empty)
        { }

        public override void GetDetail(int idTipoMotor, TipoMotorInfo tipoMotor, bool checkStatus)
        {
            base.GetDetail(idTipoMotor, tipoMotor, checkStatus);

            tipoMotor.Nombre = ItemInfo["Nombre"].ToString();
            tipoMotor.IdTipoCombustible = (int)ItemInfo["IdTipoCombustible"];
            tipoMotor.Cilindraje = (int)ItemInfo["Cilindraje"];
            // Unboxing to decimal needs the column to come back as exactly decimal; a double, an
            // int or DBNull makes this cast throw.
            tipoMotor.CentimetrosCubicos = (decimal)ItemInfo["CentimetrosCubicos"];
            tipoMotor.Potencia = (int)ItemInfo["Potencia"];
            tipoMotor.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override TipoMotorInfo Update(TipoMotorInfo tipoMotor)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoMotor.Nombre;
            SPUpdate.Parameters.Add("@IdTipoCombustible", DbType.Int32).Value = tipoMotor.IdTipoCombustible;
            SPUpdate.Parameters.Add("@Cilindraje", DbType.Int32).Value = tipoMotor.Cilindraje;
            // Sent as DbType.Decimal, matching the decimal type read back in GetDetail.
            SPUpdate.Parameters.Add("@CentimetrosCubicos", DbType.Decimal).Value = tipoMotor.CentimetrosCubicos;
            SPUpdate.Parameters.Add("@Potencia", DbType.Int32).Value = tipoMotor.Potencia;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = tipoMotor.IdCuenta;
            return base.Update(tipoMotor);
        }

        protected override bool ValidateInfo(TipoMotorInfo tipoMotor)
        {
            return base.ValidateInfo(tipoMotor);
        }

        public override TipoMotorInfo Create()
        {
            return new TipoMotorInfo();
        }
    }
}
