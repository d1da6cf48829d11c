/*
 * Serves the cost center catalog at api/compras/centros-costo and adds a filtered list plus user
 * membership endpoints. The list action passes branch, a type string and an ID to the facade. If
 * that call fails and HandleException returns, it returns an empty DataTable. Membership follows a
 * list, bulk add and single remove pattern: members are read through LoadCentralAccesos, added
 * with InsertaAcceso once per posted user, and removed with RemoverAcceso.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/centros-costo")]
    public class CentrosCostoController : CatalogController<CentroCostoFacade, CentroCostoService, CentroCostoInfo>
    {
        public CentrosCostoController()
            : base(new CentroCostoFacade())
        {
        }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadListByUser(Int32 IdSucursal, String type, int id)
        {
            // Starts empty, so a failed lookup still answers with a table.
            DataTable result = new DataTable();
            try
            {
                // The type and id values are passed through unchanged, and the facade decides how
                // they narrow the list.
                result = Facade.LoadList(SessionID, IdSucursal, type, id);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return result;
        }

        [HttpGet]
        [Route("members")]
        public List<UsuarioItem> GetMembers(int idCentroCosto)
        {
            try
            {
                // Calls the facade's LoadCentralAccesos with the cost center ID and maps the
                // returned rows to UsuarioItem.
                return DataTableUtils.ToList<UsuarioItem>(Facade.LoadCentralAccesos(SessionID, idCentroCosto));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int idCentroCosto, [FromBody] List<UsuarioItem> users)
        {
            try
            {
                // Inserts each user separately. A failure stops the loop after the earlier inserts
                // have been sent.
                users.ForEach(user =>
                {
                    Facade.InsertaAcceso(SessionID, idCentroCosto, user.ID);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpDelete]
        [Route("remove-member")]
        public void DeleteMember(int idCentroCosto, int idUser)
        {
            try
            {
                Facade.RemoverAcceso(SessionID, idCentroCosto, idUser);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
