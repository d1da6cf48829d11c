/*
 * Exposes api/ventas/unidades-negocio for business units, on top of the inherited catalog actions.
 * Two list actions read units per branch, one also filtered by user. The member actions read, add
 * and remove a unit's user access entries through the facade's LoadAccesos, SaveAcceso and
 * RemoveAcceso. Exceptions are passed to HandleException, after which reads return null.
 */
using Miratix.Business.Ventas;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/unidades-negocio")]
    public class UnidadesNegocioController : CatalogController<UnidadNegocioFacade, UnidadNegocioService, UnidadNegocioInfo>
    {
        public UnidadesNegocioController() : base(new UnidadNegocioFacade()) { }

        /// <summary>
        /// Shares the LoadList name with the load-list action below; routing tells them apart by
        /// path, and this one also takes the user ID.
        /// </summary>
        [HttpGet]
        [Route("user-access")]
        public List<UnidadNegocioItem> LoadList(int idSucursal, int idUsuario)
        {
            try
            {
                var result = Facade.LoadList(SessionID, idSucursal, idUsuario);
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        #region Members

        [HttpGet]
        [Route("members")]
        public List<UsuarioItem> GetMembers(int idUnidadNegocio)
        {
            try
            {
                // ToList copies the facade's sequence into a new list, so enumeration happens
                // inside the try and its errors are handled here.
                var members = Facade.LoadAccesos(SessionID, idUnidadNegocio).ToList<UsuarioItem>();
                return members;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int idUnidadNegocio, [FromBody] List<UsuarioItem> users)
        {
            try
            {
                // Users are granted access one at a time in list order. An exception stops the
                // loop, and users saved earlier stay saved as far as this method is concerned. A
                // null body throws inside the try.
                users.ForEach(user =>
                {
                    Facade.SaveAcceso(SessionID, idUnidadNegocio, user.ID);
                });
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        /// <summary>
        /// Removes a single user's access to the unit. Failures are reported only through
        /// HandleException, since the action returns nothing.
        /// </summary>
        [HttpDelete]
        [Route("remove-member")]
        public void DeleteMember(int idUnidadNegocio, int idUser)
        {
            try
            {
                Facade.RemoveAcceso(SessionID, idUnidadNegocio, idUser);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }
        #endregion


        /// <summary>
        /// Returns the facade's DataTable for the branch, or null after an exception.
        /// </summary>
        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idSucursal)
        {
            try
            {
                var result = Facade.LoadList(SessionID, idSucursal);
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
