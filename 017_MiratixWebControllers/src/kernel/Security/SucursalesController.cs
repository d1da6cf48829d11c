/*
 * Manages branches. Beyond the catalog actions, it lists a branch's users, adds and removes
 * members, lists branches by company and user, and returns the LoadCBO list. All calls go through
 * the inherited SucursalFacade with the request session.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Miratix.Web.Controllers.Kernel.Security
{
    [Route("api/kernel/security/sucursales")]
    public class SucursalesController : CatalogController<SucursalFacade, SucursalService, SucursalInfo>

    {
        public SucursalesController() : base(new SucursalFacade()) { }

        [HttpGet]
        [Route("members")]
        public List<UsuarioItem> GetMembers(int idBranch)
        {
            try
            {
                var usuarios = this.Facade.LoadUsers(SessionID, idBranch);
                return usuarios;
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }

        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int idBranch, [FromBody] List<UsuarioItem> users)
        {

            try
            {
                // Users are added one at a time in list order. If one AddUser call throws, the
                // rest are skipped and the ones already added stay added, because no rollback
                // happens here. A null body throws and reaches HandleException. Only each item's
                // ID is used.
                users.ForEach(user => { this.Facade.AddUser(SessionID, idBranch, user.ID); });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

        }

        [HttpDelete]
        [Route("remove-member")]
        public void DeleteMember(int idBranch, int idUser)
        {

            try
            {
                // Removal passes the branch id before the user id, matching the order of the query
                // parameters.
                this.Facade.RemoveUser(SessionID, idBranch, idUser);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

        }

        [HttpGet]
        [Route("load-list-by-user-company")]
        public List<SucursalItem> LoadListByUserCompany(int idEmpresa, int idUsuario)
        {
            try
            {
                // Uses the LoadList overload that takes a company id and a user id, returning the
                // branches for that pair.
                var sucursales = Facade.LoadList(SessionID, idEmpresa, idUsuario);
                return sucursales;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }

        }

        [HttpGet]
        [Route("load-cbo")]
        public List<SucursalItem> LoadCBO()
        {
            try
            {
                // Takes no filter beyond the session, so what it returns depends only on the
                // facade and the caller's session.
                var sucursales = Facade.LoadCBO(SessionID);
                return sucursales;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
