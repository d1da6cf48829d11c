/*
 * Serves the department catalog at api/compras/departamentos. It adds two list queries and three
 * membership relations: users, reception centers and budget categories. Each relation has the same
 * shape: a GET maps the facade's DataTable to typed items with DataTableUtils.ToList, a POST calls
 * the facade once per posted ID, and a DELETE removes one link given both IDs. After
 * HandleException returns, the plain list returns an empty DataTable, the other reads return null,
 * and writes end.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Common;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/departamentos")]
    public class DepartamentosController : CatalogController<DepartamentoFacade, DepartamentoService, DepartamentoInfo>
    {
        public DepartamentosController()
            : base(new DepartamentoFacade())
        {
        }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadListByUser(Int32 IdSucursal)
        {
            // An empty fallback table means a failure still returns a table, not null, once
            // HandleException returns.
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
        [Route("load-list-by-central-user")]
        public List<DepartamentoItem> LoadListByCentralUser(int idCentral, int idSucursal)
        {
            try
            {
                // Filters by both central and branch, then maps the rows to DepartamentoItem.
                return DataTableUtils.ToList<DepartamentoItem>(Facade.LoadListByCentralUser(SessionID, idCentral, idSucursal));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("members")]
        public List<UsuarioItem> GetMembers(int IdDepartamento)
        {
            try
            {
                // Reads user access through LoadAccess and converts the rows to UsuarioItem.
                return DataTableUtils.ToList<UsuarioItem>(Facade.LoadAccess(SessionID, IdDepartamento));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int IdDepartamento, [FromBody] List<UsuarioItem> users)
        {
            try
            {
                // Each user gets its own AddUser call. The first exception ends the loop with
                // earlier users already passed on, and a null body throws NullReferenceException
                // into the catch.
                users.ForEach(user =>
                {
                    Facade.AddUser(SessionID, IdDepartamento, user.ID);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpDelete]
        [Route("remove-member")]
        public void DeleteMember(int IdDepartamento, int IdUser)
        {
            try
            {
                Facade.RemoveUser(SessionID, IdDepartamento, IdUser);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpGet]
        [Route("load-centros-recepcion")]
        public List<CentroRecepcionItem> GetCentrosRecepcion(int IdDepartamento)
        {
            try
            {
                // Reception centers linked to the department are mapped from DataTable rows to
                // CentroRecepcionItem.
                return DataTableUtils.ToList<CentroRecepcionItem>(Facade.LoadCentrosRecepcion(SessionID, IdDepartamento));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("add-centros-recepcion")]
        public void AddCentrosRecepcion(int IdDepartamento, [FromBody] List<CentroRecepcionItem> centrosRecepcion)
        {
            try
            {
                // Uses the same per-item pattern for reception centers, with one
                // AddCentroRecepcion call per posted ID.
                centrosRecepcion.ForEach(centroRecepcion =>
                {
                    Facade.AddCentroRecepcion(SessionID, IdDepartamento, centroRecepcion.ID);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpDelete]
        [Route("remove-centro-recepcion")]
        public void DeleteCentroRecepcion(int IdDepartamento, int IdCentroRecepcion)
        {
            try
            {
                Facade.RemoveCentroRecepcion(SessionID, IdDepartamento, IdCentroRecepcion);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpGet]
        [Route("load-categorias-presupuestales")]
        public List<CategoriasPresupuestalesItem> GetCategoriasPresupuestales(int IdDepartamento)
        {
            try
            {
                // Budget categories linked to the department are returned as
                // CategoriasPresupuestalesItem objects.
                return DataTableUtils.ToList<CategoriasPresupuestalesItem>(Facade.LoadCategoriasPresupuestales(SessionID, IdDepartamento));
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("add-categoria-presupuestal")]
        public void AddCategoriaPresupuestal(int IdDepartamento, [FromBody] List<CategoriasPresupuestalesItem> categoriasPresupuestales)
        {
            try
            {
                // Links budget categories one at a time. An empty list makes no facade calls.
                categoriasPresupuestales.ForEach(categoriaPresupuestal =>
                {
                    Facade.AddCategoriaPresupuestal(SessionID, IdDepartamento, categoriaPresupuestal.ID);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpDelete]
        [Route("remove-categoria-presupuestal")]
        public void DeleteCategoriaPresupuestal(int IdDepartamento, int IdCategoriaPresupuestal)
        {
            try
            {
                // Removes a single category link; both IDs come from the query string.
                Facade.RemoveCategoriaPresupuestal(SessionID, IdDepartamento, IdCategoriaPresupuestal);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
