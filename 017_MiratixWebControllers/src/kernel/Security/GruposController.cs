/*
 * Group catalog endpoints under api/kernel/security/grupos, adding member management and process
 * access to the catalog base routes. Member and process calls are keyed by group ID and go
 * straight to the facade with the caller's SessionID.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Security;

namespace Miratix.Web.Controllers.Kernel.Security
{
    [Route("api/kernel/security/grupos")]
    public class GruposController : CatalogController<GrupoFacade, GrupoService, GrupoInfo>
    {
        /// <summary>
        /// This passes its own GrupoFacade to the base so the shared Facade field is set.
        /// </summary>
        public GruposController() : base(new GrupoFacade()) {}
     
        [HttpGet]
        [Route("get-members")]
        public List<UsuarioItem> GetMembers(int idGrupo)
        {
            try
            {
                List<UsuarioItem> users = Facade.LoadUsers(this.SessionID, idGrupo);
                return users;
            }
            catch (Exception exc)
            {
                this.HandleException("Error al cargar los miembros del grupo.", exc);
                return null;
            }
        }
        
        [HttpDelete]
        [Route("remove-member")]
        public void RemoveMember(int idGrupo, int idUsuario)
        {
            try
            {
                Facade.RemoveUser(this.SessionID, idGrupo, idUsuario);
            }
            catch (Exception exc)
            {
                this.HandleException("Error al quitar el usuario del grupo.", exc);
            }
        }
        
        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int idGrupo, [FromBody()] List<UsuarioItem> usuarios)
        {
            try
            {
                // Users are added one facade call at a time by their ID. If one call throws, users
                // added before it stay added and the rest are skipped, since nothing here undoes
                // earlier calls. A null body throws on ForEach and is passed to HandleException.
                usuarios.ForEach(user => {
                    Facade.AddUser(this.SessionID, idGrupo, user.ID);
                });
            }
            catch (Exception exc)
            {
                this.HandleException("Error al agregar miembros al grupo.", exc);
            }
        }
        
        [HttpGet]
        [Route("procesos")]
        public List<ProcesoAcceso> LoadProcesos(int idGrupo) {
            try
            {
                List<ProcesoAcceso> procesos = Facade.LoadProcesos(this.SessionID, idGrupo);
                return procesos;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpPost]
        [Route("save-procesos")]
        public bool SaveProcesos(int idGrupo, [FromBody()] List<ProcesoAcceso> procesos) {
            try
            {
                // The whole posted list is saved in one facade call; true means that call returned
                // without throwing.
                Facade.SaveProcesos(this.SessionID, idGrupo, procesos);
                return true;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return false;
            }
        }
    }
}
