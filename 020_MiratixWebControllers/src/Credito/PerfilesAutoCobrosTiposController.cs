/*
 * Adds a per-sucursal list endpoint to the generic CatalogController for the PerfilAutoCobroTipo
 * catalog. The list is served from a new PerfilAutoCobroTipoFacade on each call under
 * api/credito/perfiles-auto-cobros-tipos.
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
    [Route("api/credito/perfiles-auto-cobros-tipos")]
    public class PerfilesAutoCobrosTiposController
        : CatalogController<PerfilAutoCobroTipoFacade, PerfilAutoCobroTipoService, PerfilAutoCobroTipoInfo>
    {
        #region Constructors

        /// <summary>
        /// Constructor del controlador.
        /// </summary>
        public PerfilesAutoCobrosTiposController()
            : base(new PerfilAutoCobroTipoFacade())
        { }

        #endregion

        #region Métodos REST

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int IdSucursal)
        {
            // Empty DataTable default, returned unchanged if LoadList throws and HandleException
            // returns; the exception goes to HandleException without a custom message.
            DataTable lista = new DataTable();
            try
            {
                PerfilAutoCobroTipoFacade facade = new PerfilAutoCobroTipoFacade();
                lista = facade.LoadList(SessionID, IdSucursal);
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
