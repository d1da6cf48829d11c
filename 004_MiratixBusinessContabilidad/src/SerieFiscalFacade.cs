using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Configuration;
using Miratix.Kernel.Search;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
	/// <summary>
	/// Proporciona la lógica de negocios para generar la información relacionada a las series fiscales.
	/// </summary>
	public class SerieFiscalFacade: CatalogFacade<SerieFiscalInfo, SerieFiscalService>
	{

		/// <summary>
		/// Loads the fiscal series of one company. It returns null if the load fails and
		/// HandlException returns.
		/// </summary>
		public DataTable LoadList(Guid sessionID, int idEmpresa)
		{
			this.ValidateSession(sessionID);
			DataTable series = null;

			try
			{
				this.Connection = DataServices.OpenConnection();

				// Establece la variable que servirá de acceso a las operaciones del servicio de entidades
				this.Service = new SerieFiscalService(sessionID, this.Connection);

				series = this.Service.LoadList(idEmpresa);
			}
			catch (Exception ex)
			{
				this.HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}

			return series;
		}

		public SerieFiscalFacade()
			: base(new SerieFiscalService())
		{
		}
	}	
}
