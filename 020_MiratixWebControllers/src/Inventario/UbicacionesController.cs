/*
 * Serves warehouse locations on top of the hierarchy controller. It loads the location tree for a
 * branch and warehouse, and it searches a warehouse's locations by keyword. Both actions use the
 * inherited Facade.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Inventario;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/ubicaciones")]
    public class UbicacionesController : HierarchyController<UbicacionFacade, UbicacionService, UbicacionInfo>
    {
        public UbicacionesController() : base(new UbicacionFacade()) { }
        [HttpGet("load-jerarquia")]
        public List<UbicacionInfo> loadJerarquia(int idSucursal, int idAlmacen)
        {
            try
            {
                // The facade builds the list of nodes. A failure returns null.
                var response = Facade.LoadJerarquia(SessionID, idSucursal, idAlmacen);

                return response;
            }
            catch (Exception exception)
            {
                base.HandleException("Error al cargar los nodos de la jerarquía", exception);
                return null;
            }
        }

        [HttpGet("search-by-almacen")]
        public DataTable SearchByAlmacen(int idAlmacen, string keyword)
        {
            try
            {
                // Null or empty keywords return an empty table without querying the facade. For
                // example, "" yields no rows, while " " is neither null nor empty and is still
                // sent to SearchByAlmacen.
                if (keyword != null && keyword != string.Empty)
                {
                    var response = Facade.SearchByAlmacen(SessionID, idAlmacen, keyword);
                    return response;

                }
                return new DataTable();

            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                return null;
            }
        }
    }
}
