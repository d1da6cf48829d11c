/*
 * Reads and saves contract types, each with a name, description, fiscal code and account id, and
 * lists them for combo boxes. GetDetail copies the columns out of ItemInfo after the base load,
 * and Update adds them to SPUpdate before the base save.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Data;

namespace Miratix.Business.Contabilidad
{
	public class TipoContratoService : CatalogService<TipoContratoInfo>
	{
        /// <summary>
        /// Returns the function's rows as they are. A BusinessException passes through unchanged,
        /// and other errors are wrapped.
        /// </summary>
        public DataTable LoadCbo()
        {
            try
            {
                FunctionSQL sp = new FunctionSQL(base.ModuleName, "fxTiposContratosCBO", base.Connection, base.Transaction);
                return sp.GetTable();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los tipos de contratos", ex);
            }
        }

        /// <summary>
        /// Binds the service to the Accounting module and the TiposContratos catalog; the shorter
        /// overloads pass null for the transaction and the connection.
        /// </summary>
        public TipoContratoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "TiposContratos", sessionID)
		{
			base.Connection = connection;
			base.Transaction = transaction;
		}

		public TipoContratoService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null) { }

		public TipoContratoService(Guid sessionID)
			: this(sessionID, null) { }

		internal TipoContratoService()
			: this(Guid.Empty) { }

		public override void GetDetail(int idTipoContrato, TipoContratoInfo tipoContrato, bool checkStatus)
		{
			// Must run before the ItemInfo reads.
			base.GetDetail(idTipoContrato, tipoContrato, checkStatus);

			tipoContrato.Nombre = this.ItemInfo["Nombre"].ToString();
			tipoContrato.Descripcion = this.ItemInfo["Descripcion"].ToString();
			tipoContrato.CodigoFiscal = this.ItemInfo["CodigoFiscal"].ToString();
			// The cast throws if IdCuenta is DBNull, while the text columns become empty strings.
			tipoContrato.IdCuenta = (int) this.ItemInfo["IdCuenta"];
		}

		public override TipoContratoInfo Update(TipoContratoInfo tipoContrato)
		{
			// The four parameters must be in place before base.Update sends SPUpdate.
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoContrato.Nombre;
			this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = tipoContrato.Descripcion;
			this.SPUpdate.Parameters.Add("@CodigoFiscal", DbType.String).Value = tipoContrato.CodigoFiscal;
			this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = tipoContrato.IdCuenta;

			return base.Update(tipoContrato);
		}

		protected override bool ValidateInfo(TipoContratoInfo tipoContrato)
		{
			return base.ValidateInfo(tipoContrato);
		}


		public override TipoContratoInfo Create()
		{
			return new TipoContratoInfo();
		}
	}
}
