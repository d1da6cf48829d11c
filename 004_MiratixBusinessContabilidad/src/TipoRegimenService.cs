/*
 * Reads and saves regime types, each with a name, description, fiscal code and account id, and
 * lists them for combo boxes. GetDetail fills the object from ItemInfo once the base has loaded
 * the row, and Update adds the same fields to SPUpdate before the base save.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Data;

namespace Miratix.Business.Contabilidad
{
	public class TipoRegimenService : CatalogService<TipoRegimenInfo>
	{

        /// <summary>
        /// Returns the raw rows of the list function. A BusinessException passes through unchanged,
        /// and any other error is wrapped with its own message.
        /// </summary>
        public DataTable LoadCBO()
        {
            try
            {
                FunctionSQL sp = new FunctionSQL(this.ModuleName, "fxTiposRegimenesCBO", this.Connection, this.Transaction);
                return sp.GetTable();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los tipos de regimen de contratación", ex);
            }
        }

        /// <summary>
        /// Binds the service to the Accounting module and the TiposRegimenes catalog; the shorter
        /// overloads fall back to a null transaction and connection.
        /// </summary>
        public TipoRegimenService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "TiposRegimenes", sessionID)
		{
			base.Connection = connection;
			base.Transaction = transaction;
		}

		public TipoRegimenService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null) { }

		public TipoRegimenService(Guid sessionID)
			: this(sessionID, null) { }

		internal TipoRegimenService()
			: this(Guid.Empty) { }

		public override void GetDetail(int idTipoRegimen, TipoRegimenInfo tipoRegimen, bool checkStatus)
		{
			// ItemInfo is only read after this call, so it has to come first.
			base.GetDetail(idTipoRegimen, tipoRegimen, checkStatus);

			tipoRegimen.Nombre = this.ItemInfo["Nombre"].ToString();
			tipoRegimen.Descripcion = this.ItemInfo["Descripcion"].ToString();
			tipoRegimen.CodigoFiscal = this.ItemInfo["CodigoFiscal"].ToString();
			// The unboxing cast throws on DBNull, unlike the ToString reads above.
			tipoRegimen.IdCuenta = (int) this.ItemInfo["IdCuenta"];
		}

		public override TipoRegimenInfo Update(TipoRegimenInfo tipoRegimen)
		{
			// Parameters are added to SPUpdate ahead of base.Update, which runs the save.
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoRegimen.Nombre;
			this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = tipoRegimen.Descripcion;
			this.SPUpdate.Parameters.Add("@CodigoFiscal", DbType.String).Value = tipoRegimen.CodigoFiscal;
			this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = tipoRegimen.IdCuenta;

			return base.Update(tipoRegimen);
		}

		protected override bool ValidateInfo(TipoRegimenInfo tipoRegimen)
		{
			return base.ValidateInfo(tipoRegimen);
		}

		public override TipoRegimenInfo Create()
		{
			return new TipoRegimenInfo();
		}
	}
}
