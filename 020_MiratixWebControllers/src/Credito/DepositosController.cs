/*
 * Adds a keyword search for deposits under api/credito/depositos on top of the generic
 * DocumentController, using the DepositoFacade given to the base class in the constructor.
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
    [Route("api/credito/depositos")]
    public class DepositosController
        : DocumentController<DepositoInfo, DepositoDetail, DepositoService, DepositoFacade>
    {
        #region Constructors

        public DepositosController() : base(new DepositoFacade())
        { }

        #endregion

        #region Métodos REST

        [HttpGet]
        [Route("search-depositos")]
        public List<DepositoItem> SearchKeyword(int idBranch, string keyword)
        {
            // Stays null when the search throws and HandleException returns, so callers must
            // accept a null list.
            List<DepositoItem> lista = null;
            try
            {
                // Uses the inherited Facade rather than a new DepositoFacade.
                lista = Facade.SearchDepositos(SessionID, idBranch, keyword);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener la lista de depositos", ex);
            }
            return lista;
        }

        #endregion
    }
}
