/*
 * Serves the department hierarchy through HierarchyController and adds per-user department access
 * handling plus two branch-scoped ...WithAccess queries. LoadAccesos and UpdateAccesos read and
 * write one user's DepartamentoAcceso list. The two queries each build a local DepartamentoFacade.
 * After a handled failure, null or false is returned.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/departamento")]
    public class DepartamentoController : HierarchyController<DepartamentoFacade, DepartamentoService, DepartamentoInfo>
    {
        public DepartamentoController() : base(new DepartamentoFacade())
        {
        }

        /// <summary>
        /// Assigns a new DepartamentoFacade before reading the access entries of user idUsuario.
        /// </summary>
        [HttpGet]
        [Route("load-accesos")]
        public List<DepartamentoAcceso> LoadAccesos(int idUsuario)
        {
            try
            {
                Facade = new DepartamentoFacade();
                return Facade.LoadAccesos(SessionID, idUsuario);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Writes through the Facade member without reassigning it, unlike LoadAccesos. The posted
        /// list for idUsuario is handed over as a whole.
        /// </summary>
        [HttpPost]
        [Route("update-accesos")]
        public bool UpdateAccesos(int idUsuario, [FromBody] List<DepartamentoAcceso> departamentosAccesos)
        {
            try
            {
                Facade.AccesosUpdate(SessionID, idUsuario, departamentosAccesos);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }


        /// <summary>
        /// Searches the departments of branch idBranch by keyword. result stays null if
        /// HandleException returns after a failure.
        /// </summary>
        [HttpGet]
        [Route("search-keyword-with-access")]
        public List<DepartamentoItem> SearchKeywordWithAccess(int idBranch, string keyword)
        {
            List<DepartamentoItem> result = null;
            try
            {
                DepartamentoFacade dFacade = new DepartamentoFacade();
                result = dFacade.SearchKeyWordWithAccess(SessionID, idBranch, keyword);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener listado de departamentos", ex);
            }
            return result;
        }

        /// <summary>
        /// Returns the hierarchy nodes of branch idBranch from NodesWithAccess, or null after a
        /// handled failure.
        /// </summary>
        [HttpGet]
        [Route("nodes-with-access")]
        public List<DepartamentoInfo> NodesWithAccess(int idBranch)
        {
            List<DepartamentoInfo> result = null;
            try
            {
                DepartamentoFacade dFacade = new DepartamentoFacade();
                result = dFacade.NodesWithAccess(SessionID, idBranch);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener listado de nodos con accesos", ex);
            }
            return result;
        }
    }
}
