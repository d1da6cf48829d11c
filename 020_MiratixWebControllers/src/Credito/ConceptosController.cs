/*
 * Exposes concepts through CatalogController on a ConceptoFacade. Adds one action that returns all
 * concepts for the session as a DataTable.
 */
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Credito;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using System;
using System.Data;

namespace Miratix.Web.Controllers.Credito
{
    /// <summary>
    /// Define una clase que proporciona servicios web al recurso Conceptos
    /// </summary>
    [Route("api/credito/conceptos")]
    public class ConceptosController : CatalogController<ConceptoFacade, ConceptoService, ConceptoInfo>
    {

        /// <summary>
        /// Inicializa una nueva instancia de la clase ConceptosController
        /// </summary>
        public ConceptosController()
            : base(new ConceptoFacade())
        { }

        [HttpGet]
        [Route("get-conceptos")]
        public DataTable GetConceptos()
        {
            // Starting from an empty table means a failed load yields no rows instead of null once
            // HandleException returns. The call uses a new facade, not the inherited one.
            DataTable list = new DataTable();
            try
            {
                ConceptoFacade conceptoFacade = new ConceptoFacade();
                list = conceptoFacade.GetConceptos(SessionID);
            }
            catch (Exception exception)
            {
                HandleException("Error al cargar los conceptos.", exception);
            }
            return list;
        }
    }
}
