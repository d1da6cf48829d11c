using Miratix.Business.Contabilidad;
using System;
using System.Data;
using Miratix.Web;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Contabilidad
{
	/// <summary>
	/// Controlador para consultar/administrar la infromacion de la tabla [erp].[CFDSeries]
	/// </summary>
	[Route("api/contabilidad/cfdseries")]
    public class CFDSeriesController : CatalogController<SerieFiscalFacade, SerieFiscalService, SerieFiscalInfo>
    {
        /// <summary>
        /// Este constructor inicializa el controlador de la tabla erp.CFDSeries y establece la relacion con la fachada de negocio.
        /// </summary>
        public CFDSeriesController(): base(new SerieFiscalFacade())       
        {
		}

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int IdEmpresa)
        {
            // Starts as an empty table so a failed load returns no rows instead of null.
            DataTable dt = new DataTable();
            try
            {
                // Uses a new SerieFiscalFacade rather than the base Facade instance; both are the
                // same type, so the result is the same.
                var facade = new SerieFiscalFacade();
                dt = facade.LoadList(SessionID, IdEmpresa);

            }
            catch (Exception ex)
            {

                HandleException("Mensaje de error", ex);
            }
            return dt;
        }

	}
}
