/*
 * Adds a product explosion endpoint to the inherited catalog actions for productos.
 */
using Miratix.Business.Produccion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Produccion
{
    [Route("api/produccion/productos")]
    public class ProductosController : CatalogController<ProductoFacade, ProductoService, ProductoInfo>
    {
        public ProductosController()
            : base(new ProductoFacade())
        {
        }

        [HttpGet, Route("explosionar")]
        public List<ProductoInsumo> Explosionar(int IdProducto, decimal Cantidad)
        {
            List<ProductoInsumo> items = new List<ProductoInsumo>();
            try
            {
                ProductoFacade fac = new ProductoFacade();
                // Asks a new ProductoFacade to explode the product for the given quantity, which
                // returns ProductoInsumo items. The list is empty rather than null if the call
                // fails.
                items = fac.Explosionar(this.SessionID, IdProducto, Cantidad);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }
            return items;
        }

    }

}
