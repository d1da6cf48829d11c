/*
 * Reads and saves payment periods through the catalog base, each with a name, description, fiscal
 * code and account id, and lists them for combo boxes. GetDetail copies the columns after the base
 * load, and Update adds them as SPUpdate parameters before the base save.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Data;

namespace Miratix.Business.Contabilidad
{
	public class PeriodoPagoService : CatalogService<PeriodoPagoInfo>
	{
        /// <summary>
        /// A BusinessException passes through unchanged; any other error is wrapped with a message
        /// about loading payment periods.
        /// </summary>
        public DataTable LoadCbo()
        {
            try
            {
                FunctionSQL sp = new FunctionSQL(base.ModuleName, "fxPeriodosPagosCBO", base.Connection, base.Transaction);

                return sp.GetTable();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los periodos de pago", ex);
            }
        }

        public PeriodoPagoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "PeriodosPagos", sessionID)
		{
			base.Connection = connection;
			base.Transaction = transaction;
		}

		public PeriodoPagoService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null) { }

		public PeriodoPagoService(Guid sessionID)
			: this(sessionID, null) { }
        
		/// <summary>
		/// Uses Guid.Empty as the session, with no connection or transaction.
		/// </summary>
		internal PeriodoPagoService()
			: this(Guid.Empty) { }

		public override void GetDetail(int idPeriodoPago, PeriodoPagoInfo periodoPago, bool checkStatus)
		{
			// ItemInfo is read only after this call, so it must stay first.
			base.GetDetail(idPeriodoPago, periodoPago, checkStatus);

			periodoPago.Nombre = this.ItemInfo["Nombre"].ToString();
			periodoPago.Descripcion = this.ItemInfo["Descripcion"].ToString();
			periodoPago.CodigoFiscal = this.ItemInfo["CodigoFiscal"].ToString();
			// The unboxing cast throws if IdCuenta is DBNull, while the text columns above turn
			// DBNull into empty strings.
			periodoPago.IdCuenta = (int) this.ItemInfo["IdCuenta"];
		}

		public override PeriodoPagoInfo Update(PeriodoPagoInfo periodoPago)
		{
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = periodoPago.Nombre;
			this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = periodoPago.Descripcion;
			this.SPUpdate.Parameters.Add("@CodigoFiscal", DbType.String).Value = periodoPago.CodigoFiscal;
			this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = periodoPago.IdCuenta;

			return base.Update(periodoPago);
		}

		protected override bool ValidateInfo(PeriodoPagoInfo periodoPago)
		{
			return base.ValidateInfo(periodoPago);
		}


		public override PeriodoPagoInfo Create()
		{
			return new PeriodoPagoInfo();
		}
	}
}
