/*
 * Serves meta-warehouses on top of the generic catalog controller. It lists the branches linked to
 * a meta-warehouse within a company and links a warehouse of a branch to it. Both actions use the
 * inherited Facade and return null or false when an exception is handled.
 */
using System;
using System.Collections.Generic;
using Miratix.Business.Inventario;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/meta-almacenes")]
    public class MetaAlmacenesController : CatalogController<MetaAlmacenFacade, MetaAlmacenService, MetaAlmacenInfo>
    {
        public MetaAlmacenesController() : base(new MetaAlmacenFacade()) { }

        [HttpGet("metaalmacenes-sucursales-load")]
        public List<MetaAlmacenSucursalItem> LoadMetaAlmacenesSucursales(int idMetaAlmacen, int idEmpresa)
        {
            try
            {
                var response = Facade.LoadMetaAlmacenesSucursales(SessionID, idMetaAlmacen, idEmpresa);
                return response;
            }
            catch(Exception exception)
            {
                base.HandleException(exception);
                return null;
            }
        }

        [HttpPost("add-almacen")]
        public bool AddAlmacen(int idMetaAlmacen, int idSucursal, int idAlmacen)
        {
            try
            {
                // The meta-warehouse, the branch and the warehouse ids all go to the facade, which
                // does any checks on them. true reports only that the call did not throw.
                Facade.AddAlmacen(SessionID, idMetaAlmacen, idSucursal, idAlmacen);
                return true;
            }
            catch(Exception exception)
            {
                base.HandleException(exception);
                return false;
            }
        }

    }
}
