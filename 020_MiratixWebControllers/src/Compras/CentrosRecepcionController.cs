/*
 * Serves the reception center catalog at api/compras/centros-recepcion, adding a department-scoped
 * list and user membership endpoints. The list action returns the facade's DataTable, or an empty
 * one if the call throws and HandleException returns. Members are read through LoadAccess and
 * mapped to UsuarioItem. They are added with one AddUser call per posted user and removed one at a
 * time with RemoveUser. All calls carry SessionID.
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
    [Route("api/compras/centros-recepcion")]
    public class CentrosRecepcionController : CatalogController<CentroRecepcionFacade, CentroRecepcionService, CentroRecepcionInfo>
    {
        public CentrosRecepcionController()
            : base(new CentroRecepcionFacade())
        {
        }

        [HttpGet]
        [Route("load-list-by-departamento")]
        public DataTable LoadListByDepartamentoUser(int IdDepartamento, Int32 IdSucursal)
        {
            // Starts empty, so a failed lookup still yields an empty table once HandleException
            // returns.
            DataTable result = new DataTable();
            try
            {
                result = Facade.LoadListByDepartamentoUser(SessionID, IdDepartamento, IdSucursal);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return result;
        }

        [HttpGet]
        [Route("members")]
        public List<UsuarioItem> GetMembers(int idCentroRecepcion)
        {
            try
            {
                // LoadAccess returns a DataTable, which DataTableUtils.ToList converts to
                // UsuarioItem objects.
                return DataTableUtils.ToList<UsuarioItem>(Facade.LoadAccess(SessionID, idCentroRecepcion));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int idCentroRecepcion, [FromBody] List<UsuarioItem> users)
        {
            try
            {
                // Adds users one by one in list order. An exception ends the loop, and earlier
                // additions have already gone to the facade. A null body fails with
                // NullReferenceException inside the try.
                users.ForEach(user =>
                {
                    Facade.AddUser(SessionID, idCentroRecepcion, user.ID);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpDelete]
        [Route("remove-member")]
        public void DeleteMember(int idCentroRecepcion, int idUser)
        {
            try
            {
                Facade.RemoveUser(SessionID, idCentroRecepcion, idUser);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
