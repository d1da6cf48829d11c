/*
 * Endpoints for operation types under api/tesoreria/operaciones-tipos, built on CatalogController
 * with a new OperacionTipoFacade. This class adds a list filtered by branch and the caller's
 * session, and per-type user access management. Users can be listed, added in bulk, or removed one
 * at a time. Each action forwards SessionID and hands exceptions to HandleException; list actions
 * then return an empty table or null, and void actions simply end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Tesoreria;
using System.Data;

namespace Miratix.Web.Controllers.Tesoreria
{
    [Route("api/tesoreria/operaciones-tipos")]
    public class OperacionesTiposController : CatalogController<OperacionTipoFacade, OperacionTipoService, OperacionTipoInfo>
    {
        public OperacionesTiposController() : base(new OperacionTipoFacade()) { }

        [Route("load-list-by-user")]
        [HttpGet]
        public DataTable LoadListByUser(int IdSucursal)
        {
            // An empty table is the fallback result when the query throws.
            DataTable Respuesta = new DataTable();
            try
            {
                // Uses a new facade instance instead of the inherited Facade.
                OperacionTipoFacade obj = new OperacionTipoFacade();
                Respuesta = obj.LoadListByUser(SessionID, IdSucursal);
                return Respuesta;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return Respuesta;
            }
        }

        [HttpGet]
        [Route("members")]
        public List<UsuarioItem> GetMembers(int idOperacionTipo)
        {
            try
            {
                // Lists the users who currently have access to the operation type; null comes back
                // on failure.
                var result = Facade.LoadAccesos(SessionID, idOperacionTipo).ToList<UsuarioItem>();

                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);

                return null;
            }
        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(
            int idOperacionTipo,
            [FromBody]List<UsuarioItem> users
            )
        {
            try
            {
                // Grants access user by user in the order received. An exception ends the loop,
                // leaving earlier grants in place as far as this code goes.
                users.ForEach(user => Facade.InsertarAcceso(SessionID, idOperacionTipo, user.ID));
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpDelete]
        [Route("remove-member")]
        public void DeleteMember(int idOperacionTipo, int idUser)
        {
            try
            {
                // Revokes one user's access; if it fails, nothing is reported back beyond
                // HandleException.
                Facade.RemoverAcceso(SessionID, idOperacionTipo, idUser);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
