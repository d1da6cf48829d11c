/*
 * Serves the tipos de servicio endpoints: a list of types, the users attached to one type, and
 * adding or removing those users, each called with the caller's SessionID. The two loaders create
 * their own TipoServicioFacade, while the membership actions use the inherited Facade. Errors go
 * to HandleException with a Spanish message, and the loaders then return their still-empty
 * DataTable.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Maintenance
{
    [Route("api/mantenimiento/servicios-tipos")]
    public class TiposServicioController : CatalogController<TipoServicioFacade, TipoServicioService, TipoServicioInfo>
    {
        public TiposServicioController() : base(new TipoServicioFacade()){}

        [HttpGet, Route("load-list")]
        public System.Data.DataTable LoadList(int arg)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                TipoServicioFacade fac = new TipoServicioFacade();
                dt = fac.LoadList(this.SessionID);
            }
            catch(Exception ex)
            {
                HandleException("Mensaje de error", ex);
            }
            return dt;
        }

        [HttpGet, Route("load-access-users-list")]
        public System.Data.DataTable LoadTipoServicioAccess(int idTipoServicio)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                TipoServicioFacade fac = new TipoServicioFacade();
                dt = fac.LoadTipoServicioAccess(this.SessionID, idTipoServicio);
            }
            catch(Exception ex)
            {
                HandleException("Error al cargar los usuarios por tipo de servicio.", ex);
            }
            return dt;
        }

        [HttpDelete, Route("remove-member")]
        public void RemoveMember(int idTipoServicio, int idUsuario)
        {
            try
            {
                // A membership is identified by the type and user pair, with the type id passed
                // first.
                this.Facade.RemoveUser(this.SessionID, idTipoServicio, idUsuario);
            }
            catch(Exception ex)
            {
                HandleException("Error al quitar el usuario del tipo de servicio.", ex);
            }
        }

        [HttpPost, Route("add-members")]
        public void AddMembers(int idTipoServicio, [FromBody] List<UsuarioItem> usuarios)
        {
            try
            {
                // Calls AddUser once per user, passing the type id before the user id, the reverse
                // of the zonas de compra order. A failure stops the remaining additions and leaves
                // earlier ones as made, and a null body throws inside the try.
                usuarios.ForEach((UsuarioItem user) => this.Facade.AddUser(this.SessionID, idTipoServicio, user.ID));
            }
            catch(Exception ex)
            {
                HandleException("Error al agregar miembros al tipo de servicio.", ex);
            }
        }
    }
}
