    /*
     * Extends the product catalog at api/distribucion/productos with stock-article lookups from
     * the inventory module. Create fills the new product's article classifications after the base
     * catalog Create. The other actions query an ArticuloStockFacade or the product facade.
     */
    using Miratix.Business.Distribucion;
using Miratix.Business.Inventario;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/productos")]
    public class ProductosController : CatalogController<ProductosFacade, ProductosService, ProductosInfo>
    {        
        public ProductosController() : base(new ProductosFacade()) { }

        [HttpGet]
        [Route("create")]
        public override ProductosInfo Create()
        {
            // This runs outside any try block, so a failure in base.Create or in the
            // classification load propagates directly. The result must already hold
            // Articulo.ArticuloStock for the assignment that follows.
            ProductosInfo pi = base.Create();
            ArticuloStockFacade articuloStockFacade = new ArticuloStockFacade();
            pi.Articulo.ArticuloStock.Clasificaciones = articuloStockFacade.LoadClassifications(SessionID, 0);
            return pi;
        }

        [HttpGet]
        [Route("get-articulo-stock")]
        public StockItem GetArticuloStock(int idSucursal, string codigo)
        {
            try
            {
                // Blank codes skip the lookup: null or "  " (which trims to empty) returns a new
                // empty StockItem. A code such as " A1 " is passed to the facade untrimmed.
                if (codigo != null && codigo.Trim() != string.Empty)
                {
                    ArticuloStockFacade af = new ArticuloStockFacade();
                    StockItem stockItem = af.GetArticuloStock(SessionID, idSucursal, codigo);
                    return stockItem;
                }
                return new StockItem();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("articulo-asignado-check")]
        public bool ArticuloAsignadoCheck(int idArticuloStock)
        {
            bool result = false;
            try
            {
                result = Facade.ArticuloAsignadoCheck(SessionID, idArticuloStock);
            }
            catch (Exception ex)
            {
                HandleException("Error en al revisar si el articulo stock ya esta asignado a un producto.", ex);
            }
            return result;
        }
    }
}
