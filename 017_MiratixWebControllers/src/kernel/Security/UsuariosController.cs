/*
 * Handles users: login, branch access, passwords and per-branch process permissions, on top of the
 * CatalogController actions. Login builds its own UsuarioFacade and does not use the request
 * session; it returns the SessionInfo whose id the other calls rely on. Every other action uses
 * the inherited Facade with the request SessionID. Write actions return true when the facade call
 * completes and false after HandleException.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace Miratix.Web.Controllers.Kernel.Security
{
    [Route("api/kernel/security/usuarios")]
    public class UsuariosController : CatalogController<UsuarioFacade, UsuarioService, UsuarioInfo>
    {

        public UsuariosController() : base(new UsuarioFacade()) { }

        [Route("login")]
        [HttpGet]
        public SessionInfo Login(string userName, string password, string workstation)
        {
            var fac = new UsuarioFacade();
            SessionInfo sessionInfo = null;

            try
            {
                // The timeZone argument is fixed at -6 here instead of coming from the client,
                // unlike the with-user actions of AsyncTaskController.
                sessionInfo = fac.LogIn(userName, password, workstation, -6);
            }
            catch (Exception ex)
            {
                HandleException("Error al iniciar sesión", ex);
            }

            // Stays null when LogIn throws, so a failed login answers null.
            return sessionInfo;
        }

        [Route("load-branch-access")]
        [HttpGet]
        public List<SucursalItem> LoadSucursales(int idUsuario)
        {
            try
            {
                // Returns the branches the given user can access, or null on failure.
                var sucursales = Facade.LoadBranchAccess(SessionID, idUsuario);
                return sucursales;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [Route("add-branches")]
        [HttpPost]
        public bool AddBranches(int idUsuario, [FromBody] List<SucursalItem> sucursales)
        {
            try
            {
                // The whole list goes to the facade in a single call, unlike AddMembers in
                // SucursalesController, which adds one user at a time.
                Facade.AddBranches(SessionID, idUsuario, sucursales);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }

        }

        [Route("remove-branch")]
        [HttpDelete]
        public bool RemoveBranch(int idUsuario, int idSucursal)
        {
            try
            {
                // The facade takes the branch id before the user id, the reverse of this action's
                // parameter order.
                Facade.RemoveBranch(SessionID, idSucursal, idUsuario);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        [Route("reset-password")]
        [HttpPut]
        public bool ResetPassword(int idUsuario)
        {
            try
            {
                // Resets the password to a fixed literal without asking for the current one, using
                // the three-argument ChangePassword overload.
                Facade.ChangePassword(SessionID, idUsuario, "12345678");
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        [Route("change-password")]
        [HttpPut]
        public bool ChangePassword(int idUsuario, string passwordActual, string nuevoPassword)
        {
            try
            {
                // The four-argument overload receives the current password alongside the new one.
                Facade.ChangePassword(SessionID, idUsuario, passwordActual, nuevoPassword);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        [Route("procesos")]
        [HttpGet]
        public List<ProcesoAcceso> LoadProcesos(int idUsuario, int idSucursal)
        {
            try
            {
                // Reads the process access entries for one user in one branch.
                var procesos = Facade.LoadProcesos(SessionID, idUsuario, idSucursal);
                return procesos;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [Route("save-procesos")]
        [HttpPost]
        public bool SaveProcesos(int idUsuario, int idSucursal, [FromBody] List<ProcesoAcceso> procesos)
        {
            try
            {
                // Writes the posted ProcesoAcceso list for the same user and branch pair that the
                // procesos route reads by.
                Facade.SaveProcesos(SessionID, idUsuario, idSucursal, procesos);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }
    }
}
