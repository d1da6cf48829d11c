/*
 * Adds a per-branch list endpoint to the generic CatalogController for deposit types, delegating
 * to the inherited Facade with the session id.
 */
using Miratix.Business.Credito;
using Miratix.Web.Controllers.Kernel;
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;

namespace Miratix.Web.Controllers.Credito
{
    [Route("api/credito/depositos-tipos")]
    public class DepositosTiposController
        : CatalogController<DepositoTipoFacade, DepositoTipoService, DepositoTipoInfo>
    {
        #region Constructors

        /// <summary>
        /// Constructor del controlador.
        /// </summary>
        public DepositosTiposController()
            : base(new DepositoTipoFacade())
        { }

        #endregion

        #region Métodos REST

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idBranch)
        {
            // Initialized to an empty table, so a failed load returns an empty DataTable, not
            // null, as long as HandleException does not throw.
            DataTable lista = new DataTable();
            try
            {
                lista = Facade.LoadList(SessionID, idBranch);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return lista;
        }

        #endregion
    }
}
