/*
 * Extends the hierarchy endpoints for modules with three reads: the module categories, the modules
 * for a user's menu in a given company and branch, and the root modules. Every action uses the
 * request session and returns null after HandleException when the facade throws.
 */
using System;
using System.Collections.Generic;

using Miratix.Kernel.Security;
using Miratix.Web.Controllers;

using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.Security
{

    [Route("api/kernel/security/modulos")]
    public class ModulosController : HierarchyController<ModuloFacade, ModuloService, ModuloInfo>
    {

        public ModulosController() : base(new ModuloFacade()) { }

        [Route("load-categories")]
        [HttpGet]
        public List<CategoriaModulos> LoadCategories()
        {
            try
            {
                var categorias = this.Facade.LoadCategoriesList(SessionID);
                return categorias;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("menu-modules")]
        public List<ModuloItem> LoadMenuModules(int idCompany, int idBranch, int idUsuario)
        {
            try
            {
                // Company, branch and user ids are forwarded unchanged and in that order.
                var modulos = this.Facade.LoadMenuModules(SessionID, idCompany, idBranch, idUsuario);
                return modulos;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("root-modules")]
        public List<ModuloItem> LoadRootModules()
        {
            try
            {
                // Passes 0 as the second argument, so callers of root-modules cannot choose that
                // value.
                var modulos = this.Facade.LoadRootModules(SessionID, 0);
                return modulos;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }

}
