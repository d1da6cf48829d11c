/*
 * Adds an invoice search endpoint to the generic DocumentController for facturas under
 * api/credito/facturas, filtered by branch, keyword, debtor and debtor group.
 */
using Miratix.Business.Credito;
using Miratix.Web.Controllers.Kernel;
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;

namespace Miratix.Web.Controllers.Credito
{
    [Route("api/credito/facturas")]
    public class FacturasController
        : DocumentController<FacturaInfo, FacturaDetail, FacturaService, FacturaFacade>
    {
        #region Constructors

        /// <summary>
        /// Constructor del controlador.
        /// </summary>
        public FacturasController() : base(new FacturaFacade())
        { }

        #endregion

        #region Métodos REST

        [HttpGet]
        [Route("search-facturas")]
        public List<FacturaItem> SearchKeyword(int idBranch, string keyword, int idDeudor, int idGrupoDeudor)
        {
            // Remains null if SearchFacturas throws and HandleException returns.
            List<FacturaItem> lista = null;
            try
            {
                // A fresh FacturaFacade is built for the search instead of using the inherited
                // Facade; the keyword and both filter ids pass through unchanged.
                FacturaFacade facade = new FacturaFacade();
                lista = facade.SearchFacturas(SessionID, idBranch, keyword, idDeudor, idGrupoDeudor);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener la lista de facturas", ex);
            }
            return lista;
        }
        #endregion
    }
}
