/*
 * Serves the purchasing central catalog at api/compras/centrales. It manages three membership
 * relations of a central: user access, reception centers and departments. Each relation has a
 * list, a bulk add and a single remove endpoint. Lists turn the facade's DataTable into typed
 * items with DataTableUtils.ToList. Adds loop over the posted items and call the facade once per
 * item ID, and removes pass both IDs through. After HandleException returns, DataTable actions
 * return an empty table, list actions return null, and void actions end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business;
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/centrales")]
    public class CentralesController : CatalogController<CentralFacade, CentralService, CentralInfo>
    {
        public CentralesController()
            : base(new CentralFacade())
        {
        }

        [HttpGet]
        [Route("load-security-context")]
        public DataTable LoadSecurityContext(Int32 IdEmpresa)
        {
            // Starts as an empty table, so the response is an empty DataTable rather than null
            // when the facade throws and HandleException returns.
            DataTable result = new DataTable();
            try
            {
                result = Facade.LoadSecurityContext(SessionID, IdEmpresa);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return result;
        }
        [HttpGet]
        [Route("load-list")]
        public DataTable LoadListByUser(Int32 IdSucursal)
        {
            // Uses the same empty-table fallback as LoadSecurityContext. The branch ID is the only
            // filter passed besides the session.
            DataTable result = new DataTable();
            try
            {
                result = Facade.LoadList(SessionID, IdSucursal);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return result;
        }

        [HttpGet]
        [Route("members")]
        public List<UsuarioItem> GetMembers(int idCentral)
        {
            try
            {
              // The facade returns a DataTable, and DataTableUtils.ToList maps its rows to
              // UsuarioItem objects.
              return  DataTableUtils.ToList<UsuarioItem>(Facade.LoadCentralAccesos(SessionID, idCentral));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int idCentral, [FromBody] List<UsuarioItem>  users)
        {
            try
            {
                // Makes one InsertaAcceso call per posted user, in list order. If one call throws,
                // the remaining users are skipped, while users before it were already sent to the
                // facade. A null body throws NullReferenceException, which is caught by the same
                // catch.
                users.ForEach(user =>
                {
                    Facade.InsertaAcceso(SessionID, idCentral, user.ID);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpDelete]
        [Route("remove-member")]
        public void DeleteMember(int idCentral, int idUser)
        {
            try
            {
                // Removes a single user's access. The central and user IDs both come from the
                // query string.
                Facade.RemoverAcceso(SessionID, idCentral, idUser);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpGet]
        [Route("get-centros-recepcion")]
        public List<CentroRecepcionItem> GetCentrosRecepcion(int idCentral)
        {
            try
            {
                // Reception centers linked to the central come back as a DataTable and are mapped
                // to CentroRecepcionItem.
                return DataTableUtils.ToList<CentroRecepcionItem>(Facade.GetCentrosRecepcion(SessionID, idCentral));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Serves the add-centro-recepcion route and links each posted reception center by ID. It
        /// shares its method name with the add-departamento action, and C# tells the two apart by
        /// the list element type.
        /// </summary>
        [HttpPost]
        [Route("add-centro-recepcion")]
        public void AddDepartamentos(int idCentral, [FromBody] List<CentroRecepcionItem> CentrosRecepcion)
        {
            try
            {
                // Makes one AddCentroRecepcion call per item. An empty list makes no facade calls.
                CentrosRecepcion.ForEach(item =>
                {
                    Facade.AddCentroRecepcion(SessionID, idCentral, item.ID);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpDelete]
        [Route("remove-centro-recepcion")]
        public void DeleteCentroRecepcion(int idCentral, int idCentroRecepcion)
        {
            try
            {
                Facade.RemoveCentroRecepcion(SessionID, idCentral, idCentroRecepcion);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpGet]
        [Route("get-central-departamentos")]
        public List<DepartamentoItem> GetDepartamentos(int idCentral)
        {
            try
            {
                return DataTableUtils.ToList<DepartamentoItem>(Facade.LoadCentralDepartamentos(SessionID, idCentral));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("add-departamento")]
        public void AddDepartamentos(int idCentral, [FromBody] List<DepartamentoItem> departamentos)
        {
            try
            {
                // Follows the same per-item loop as the other add actions: each posted department
                // ID is inserted separately, and the loop stops at the first failure.
                departamentos.ForEach(depto =>
                {
                    Facade.InsertaDepartamento(SessionID, idCentral, depto.ID);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        /// <summary>
        /// Removes one department link from the central, identified by both IDs from the query
        /// string.
        /// </summary>
        [HttpDelete]
        [Route("remove-departamento")]
        public void DeleteDepartamento(int idCentral, int idDepartamento)
        {
            try
            {
                Facade.RemoverDepartamento(SessionID, idCentral, idDepartamento);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
