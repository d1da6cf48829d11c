/*
 * Manages the OperacionTipo catalog and the users granted access to each operation type. Besides
 * the inherited catalog endpoints, it lists the types available to the current session for an
 * IdSucursal, and reads, adds and removes access entries keyed by idOperacionTipo and user ID.
 * Every action forwards SessionID to the facade and routes exceptions to HandleException.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/operaciones-tipos")]
    public class OperacionesTiposController : CatalogController<OperacionTipoFacade, OperacionTipoService, OperacionTipoInfo>
    {
        public OperacionesTiposController() : base(new OperacionTipoFacade())
        {
        }

        [HttpGet("load-list-by-user")]
        public DataTable LoadListByUser(int IdSucursal)
        {

            // An empty table is returned if the facade throws and HandleException returns.
            DataTable datos = new DataTable();
            try
            {
                datos = Facade.LoadListByUser(SessionID, IdSucursal);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return datos;
        }

   
        [HttpGet("members")]
        public List<UsuarioItem> GetMembers(int idOperacionTipo)
        {
            try
            {
                // The facade returns tabular access rows, and DataTableUtils.ToList maps them to
                // UsuarioItem objects.
                List<UsuarioItem> data = Miratix.Kernel.Common.DataTableUtils.ToList<UsuarioItem>(Facade.LoadAccesos(SessionID, idOperacionTipo));
                return data;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost("add-members")]
        public void AddMembers(int idOperacionTipo, [FromBody]List<UsuarioItem> users)
        {
            try
            {
                // Inserts one access per user in list order. An exception stops the loop and
                // leaves the later users unprocessed, and a null body throws before any insert.
                users.ForEach(user =>
                {
                    Facade.InsertarAcceso(SessionID, idOperacionTipo, user.ID);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpDelete("remove-member")]
        public void DeleteMember(int idOperacionTipo, int idUser)
        {
            try
            {
                Facade.RemoverAcceso(SessionID, idOperacionTipo, idUser);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
