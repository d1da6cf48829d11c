using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Search;


namespace Miratix.Business.Contabilidad
{
	/// <summary>
	/// Proporciona los métodos necesarios para mantener los datos de la tabla CFDSeries
	/// </summary>
	public class SerieFiscalService : CatalogService<SerieFiscalInfo>
	{

		/// <summary>
		/// Asks CFDCrearFolio for the next folio of the series. The call runs on the service's
		/// transaction, so whatever the procedure writes is rolled back with that transaction.
		/// </summary>
		public long CrearFolio(int idSerie)
		{
			long siguienteFolio = 0;
			try
			{
				StoredProcedure spNextFolio = new StoredProcedure( "Accounting", "CFDCrearFolio", this.Connection, this.Transaction);
				
				spNextFolio.Parameters.Add("@IdCFDSerie", DbType.Int32).Value = idSerie;
				// @Folio goes in as 0, and the procedure returns the new folio through it as
				// Int64.
				spNextFolio.Parameters.Add("@Folio", DbType.Int64, ParameterDirection.InputOutput ).Value = 0;
				
				spNextFolio.Execute();
				
				// The cast to long needs a non-null bigint output. DBNull raises
				// InvalidCastException, which is wrapped below together with the series ID.
				siguienteFolio = (long)spNextFolio.Parameters["@Folio"].Value;
			}
			catch ( Exception ex )
			{
				throw new BusinessException("Error al crear un nuevo folio para la serie con ID: " + idSerie.ToString(), ex );
			}
			return siguienteFolio;
		}

		public DataTable LoadList(int idEmpresa)
		{
			try
			{
				FunctionSQL fSucursales = new FunctionSQL("Accounting", "fxCFDSeriesCBO", this.Connection, this.Transaction);
				fSucursales.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				DataTable dtSeries = fSucursales.GetTable();
				return dtSeries;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la lista de series fiscales.", ex);
			}
		}

		#region Constuctor
		/// <summary>
		/// Inicializa una nueva instancia de la clase SerieFiscalService.
		/// </summary>
		/// <param name="sessionID">Id de la sesión</param>
		/// <param name="connection">Conexión a la DB</param>
		/// <param name="transaction">Transacción a ejecutar</param>
		public SerieFiscalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "CFDSeries", sessionID)
		{
			this.Connection = connection;
			this.Transaction = transaction;
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase SerieFiscalService.
		/// </summary>
		/// <param name="sessionID">Id de la sesión</param>
		/// <param name="connection">Conexión a la DB</param>
		public SerieFiscalService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase SerieFiscalService.
		/// </summary>
		/// <param name="sessionID">Id de la sesión</param>
		public SerieFiscalService(Guid sessionID)
			: this(sessionID, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase SerieFiscalService (método interno usado por el SerieFiscalFacade).
		/// </summary>
		internal SerieFiscalService()
			: this(Guid.Empty)
		{
		}

		#endregion

		#region Metodos de lectura
		/// <summary>
		/// Consulta los datos de la serie fiscal.
		/// </summary>
		/// <param name="idSerieFiscal">Id de la serie fiscal</param>
		/// <param name="serieFiscal">Serie fiscal que contendrá el resultado de la operación</param>
		public override void GetDetail(int idSerieFiscal, SerieFiscalInfo serieFiscal, bool checkStatus)
		{
			base.GetDetail(idSerieFiscal, serieFiscal, checkStatus);

			// Direct casts require both columns to be non-null. UltimoFolio must come back as
			// bigint for the cast to long to succeed.
			serieFiscal.IdCFDCertificado = (int)this.ItemInfo["IdCFDCertificado"];
			serieFiscal.UltimoFolio = (long)this.ItemInfo["UltimoFolio"];
		}
		#endregion

		#region Métodos de Actualización
		/// <summary>
		/// Actualiza los datos de una serie fiscal determinada
		/// </summary>
		/// <param name="serieFiscal">Datos de la serie fiscal (con los cambios listos para salvar)</param>
		public override SerieFiscalInfo Update(SerieFiscalInfo serieFiscal)
		{
			// Only the certificate is sent. UltimoFolio is not passed by Update.
			SPUpdate.Parameters.Add("@IdCFDCertificado", DbType.Int32).Value = serieFiscal.IdCFDCertificado;
			return base.Update(serieFiscal);
		}

		#endregion

		#region Métodos de validación
		/// <summary>
		/// Realiza las validaciones de la información de la serie fiscal
		/// </summary>
		/// <param name="serieFiscal">Datos de la serie fiscal a validar</param>
		/// <returns>True si validación fue satisfactoria; de lo contrario False. Un false normalmente se generará por la disparación de una excepción respectiva.</returns>
		protected override bool ValidateInfo(SerieFiscalInfo serieFiscal)
		{
			// Code must not be null. Empty or whitespace-only codes are rejected.
			if (serieFiscal.Code.Trim() == string.Empty)
				throw new BusinessException("El código no puede estar vacío.");

			// A value of 0 means no certificate is assigned.
			if (serieFiscal.IdCFDCertificado == 0)
				throw new BusinessException("La serie debe tener asignado un certificdo.");

			return base.ValidateInfo(serieFiscal);
		}
		#endregion

		public override SerieFiscalInfo Create()
		{
			return new SerieFiscalInfo();
		}
	}
}
