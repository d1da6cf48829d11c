/*
 * Manages inventory areas on top of the generic catalog controller. It covers lists filtered by
 * branch or user, an area's warehouses and member users, adding and removing members, shifts, and
 * opening, loading and closing cuts. The read actions each build a local AreaFacade, while
 * remove-member, add-members, abrir-corte and cerrar-corte use the inherited Facade. Every action
 * routes exceptions to HandleException with a Spanish message and, where it returns data, falls
 * back to the empty object created before the call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Inventario;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/areas")]
    public class AreasController : CatalogController<AreaFacade, AreaService, AreaInfo>
    {
        public AreasController() : base(new AreaFacade()) { }

        [HttpGet("load-list")]
        public DataTable LoadList(int idSucursal)
        {
            // If HandleException returns after a failure, the caller gets this empty table instead
            // of null.
            DataTable response = new DataTable();
            try
            {
                var facade = new AreaFacade();
                response = facade.LoadList(SessionID, idSucursal);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cargar los usuarios por área.", exception);
            }
            return response;
        }

        /// <summary>
        /// This overload shares the C# name LoadList with the one above. Distinct routes keep them
        /// apart, and this one adds idUsuario to filter by user.
        /// </summary>
        [HttpGet("load-list-by-user")]
        public DataTable LoadList(int idSucursal, int idUsuario)
        {
            DataTable response = new DataTable();
            try
            {
                var facade = new AreaFacade();
                response = facade.LoadList(SessionID, idSucursal, idUsuario);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cargar los usuarios por área.", exception);
            }
            return response;
        }

        [HttpGet("load-almacenes")]
        public DataTable LoadAlmacenes(int idArea)
        {
            DataTable response = new DataTable();
            try
            {
                var facade = new AreaFacade();
                response = facade.LoadAlmacenes(SessionID, idArea);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cargar los almacenes por área.", exception);
            }
            return response;
        }

        [HttpGet("load-almacenes-by-user")]
        public DataTable LoadAlmacenes(int idArea, int idUsuario)
        {
            DataTable response = new DataTable();
            try
            {
                var facade = new AreaFacade();
                response = facade.LoadAlmacenes(SessionID, idArea, idUsuario);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cargar los almacenes por área.", exception);
            }
            return response;
        }

        [HttpGet("load-access-users-list")]
        public DataTable LoadAreaAccess(int idArea)
        {
            DataTable response = new DataTable();
            try
            {
                var facade = new AreaFacade();
                response = facade.LoadAreaAccess(SessionID, idArea);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cargar los usuarios por área.", exception);
            }
            return response;
        }

        /// <summary>
        /// This action returns nothing, so the client learns of a failure only through whatever
        /// HandleException does.
        /// </summary>
        [HttpDelete("remove-member")]
        public void RemoveMember(int idArea, int idUsuario)
        {
            try
            {
                Facade.RemoveUser(SessionID, idArea, idUsuario);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al quitar el usuario del área.", exception);
            }
        }

        [HttpPost("add-members")]
        public void AddMembers(int idArea, [FromBody]List<UsuarioItem> usuarios)
        {
            try
            {
                // Users are added one at a time. If one AddUser call throws, the loop stops: the
                // users before it stay added and the rest are skipped. A null list throws inside
                // the try block and ends up in the same handler.
                usuarios.ForEach(user =>
                {
                    Facade.AddUser(SessionID, idArea, user.ID);
                });
            }
            catch (Exception exception)
            {
                base.HandleException("Error al agregar miembros al área.", exception);
            }
        }

        [HttpGet("load-turnos")]
        public List<TurnoItem> LoadTurnos(int idArea)
        {
            // The list starts empty, so a failed load returns an empty list rather than null.
            var response = new List<TurnoItem>();
            try
            {
                var facade = new AreaFacade();
                response = facade.LoadTurnos(SessionID, idArea);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cargar los turnos.", exception);
            }
            return response;
        }

        [HttpGet("load-corte")]
        public CorteInfo LoadCorte(Guid idCorte)
        {
            // A failed load returns a new, empty CorteInfo, which the client cannot tell apart by
            // type from a real cut.
            var response = new CorteInfo();
            try
            {
                var facade = new AreaFacade();
                response = facade.LoadCorte(SessionID, idCorte);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cargar la información del corte.", exception);
            }
            return response;
        }

        [HttpGet("load-corte-actual")]
        public CorteInfo LoadCorteActual(int idArea)
        {
            var response = new CorteInfo();
            try
            {
                var facade = new AreaFacade();
                response = facade.LoadCorteActual(SessionID, idArea);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cargar la información del corte Actual.", exception);
            }
            return response;
        }

        [HttpGet("abrir-corte")]
        public CorteInfo AbrirCorte(int idArea, int idTurno, int idUsuario)
        {
            var response = new CorteInfo();
            try
            {
                // Although this action opens a cut, it is mapped to GET. It takes the area, shift
                // and user and returns the CorteInfo that the facade creates.
                response = Facade.AbrirCorte(SessionID, idArea, idTurno, idUsuario);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al abrir el corte.", exception);
            }
            return response;
        }

        [HttpDelete("cerrar-corte")]
        public void CerrarCorte(Guid idCorte, bool ajustarInventario, int idUsuario)
        {
            try
            {
                // ajustarInventario is passed to the facade as received. Any inventory adjustment
                // on closing happens inside the facade.
                Facade.CerrarCorte(SessionID, idCorte, ajustarInventario, idUsuario);
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cerrar el corte.", exception);
            }
        }
    }
}
