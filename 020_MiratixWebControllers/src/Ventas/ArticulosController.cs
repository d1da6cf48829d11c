/*
 * Exposes the ArticuloInfo catalogue over HTTP and adds actions for stock lookups, per-article
 * price lists, discount groups and price calculation. Most actions call the Facade held by the
 * CatalogController base, which the constructor creates once, passing the controller's SessionID.
 * Create and GetArticuloStock build a separate ArticuloStockFacade. The update actions receive
 * arrays of rows and send only rows marked "CHANGED" to the facade, one call per row. Exceptions
 * go to HandleException, after which the action returns null, false or 0.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;

using Miratix.Business.Ventas;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Inventario;

namespace Miratix.Web.Controllers.ventas
{
    [Route("api/ventas/articulos")]
    public class ArticulosController : CatalogController<ArticuloFacade, ArticuloService, ArticuloInfo>
    {
        public ArticulosController() : base(new ArticuloFacade()) { }
        
        [HttpGet, Route("create")]
        public override ArticuloInfo Create()
        {
            // The base creates the new ArticuloInfo. The next lines assume its ArticuloStock is
            // already set, because they write Clasificaciones on it directly.
            var item = base.Create();

            ArticuloStockFacade artStockFacade = new ArticuloStockFacade();
            // Classifications are loaded with the fixed argument 0, so every new article asks the
            // facade for them with the same value.
            item.ArticuloStock.Clasificaciones = artStockFacade.LoadClassifications(this.SessionID, 0);

            return item;
        }

        [HttpGet, Route("get-articulo-stock")]
        public StockItem GetArticuloStock(int idSucursal, string codigo)
        {
            try 
            {
                // A null, empty or whitespace-only codigo returns an empty StockItem without
                // calling the facade. For example, "  " trims to "" and yields new StockItem().
                if (codigo == null || codigo.Trim() == string.Empty) return new StockItem();
                ArticuloStockFacade artStockFacade = new ArticuloStockFacade();
                StockItem stock = artStockFacade.GetArticuloStock(this.SessionID, idSucursal, codigo);
                return stock;
            }
            catch (Exception ex) 
            {
                HandleException(ex);
                return null;
            }
        }
        [HttpGet, Route("articulo-asignado-check")]
        public bool ArticuloAsignadoCheck(int idArticuloStock)
        {
            bool result = false;
            try
            {
                result = Facade.ArticuloAsignadoCheck(this.SessionID, idArticuloStock);
            }
            catch (Exception ex)
            {
                base.HandleException("Error en al revisar si el articulo stock ya esta asignado a un articulo de venta.", ex);
            }
            return result;
        }
        [HttpGet, Route("get-articulo-by-articulo-stock")]
        public int GetArticuloByArticuloStock(int idArticuloStock)
        {
            try
            {
                int idarticulo = Facade.GetArticuloByArticuloStock(this.SessionID, idArticuloStock);
                return idarticulo;
            }
            catch (Exception ex)
            {
                base.HandleException(ex);
                return 0;
            }
        }

        [HttpGet("load-articulo-lista-precios")]
        public DataTable LoadArticuloListaPrecios(int IdEmpresa, int IdArticulo)
        {
            try
            {
                DataTable list = Facade.LoadArticuloListaPrecios(this.SessionID, IdEmpresa, IdArticulo);
                return list;
            }
            catch (Exception ex)
            {
                base.HandleException(ex);
            }
            return null;
        }

        [HttpPost, Route("update-articulo-lista-precios")]
        public bool UpdateArticuloListaPrecios([FromBody]ArticuloListaPrecios[] info, int IdArticulo)
        {
            bool success = false;
            try
            {
                // Only rows whose State is exactly "CHANGED" (case-sensitive) are sent, each in
                // its own facade call, and success keeps only the last call's result. For example,
                // rows CHANGED→true, UNCHANGED, CHANGED→false return false. An empty array, an
                // array with no changed rows, or a null body (the foreach throws and the exception
                // is caught) all return false. A failure partway through leaves the earlier rows
                // already sent to the facade.
                foreach (ArticuloListaPrecios detalle in info)
                    if (detalle.State == "CHANGED")
                        success = Facade.UpdateArticuloListaPrecios(this.SessionID, detalle.ID, IdArticulo, detalle.Precio, detalle.IdDivisa);

            }
            catch (Exception ex)
            {
                HandleException("Mensaje de error", ex);
            }
            return success;
        }

        [HttpGet("load-articulo-grupo-descuento")]
        public DataTable LoadArticuloGrupoDescuento(int IdEmpresa, int IdArticulo)
        {
            try
            {
                DataTable list = Facade.LoadArticuloGrupoDescuento(this.SessionID, IdEmpresa, IdArticulo);
                return list;
            }
            catch (Exception ex)
            {
                base.HandleException(ex);
            }
            return null;
        }

        [HttpPost, Route("update-articulo-grupo-descuento")]
        public bool UpdateArticuloGrupoDescuento([FromBody]ArticuloGrupoDescuentos[] info, int IdArticulo)
        {
            bool success = false;
            try
            {
                // Uses the same row selection and result rule as the price-list update. Each
                // changed row sends its five discount percentages for IdArticulo in one call.
                foreach (ArticuloGrupoDescuentos detalle in info)
                    if (detalle.State == "CHANGED")
                        success = Facade.UpdateArticuloGrupoDescuento(this.SessionID, detalle.ID, IdArticulo
                            , detalle.PorcentajeDescuento1, detalle.PorcentajeDescuento2, detalle.PorcentajeDescuento3, detalle.PorcentajeDescuento4
                            , detalle.PorcentajeDescuento5);

            }
            catch (Exception ex)
            {
                HandleException("Mensaje de error", ex);
            }
            return success;
        }

        /// <summary>
        /// Computes a price from an explicit price list and discount group, while the
        /// precio-cliente overload below takes a client instead. The facade overload is chosen by
        /// argument count: five IDs here, four there.
        /// </summary>
        [HttpGet, Route("precio")]
        public PrecioInfo CalcularPrecio(int idArticulo, int idListaPrecios, int idGrupoDescuentos, int idEmpresa, int idZonaVenta)
        {
            try
            {
                PrecioInfo result = Facade.CalcularPrecio(this.SessionID, idArticulo, idListaPrecios, idGrupoDescuentos, idEmpresa, idZonaVenta);
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet, Route("precio-cliente")]
        public PrecioInfo CalcularPrecio(int idArticulo, int idCliente, int idEmpresa, int idZonaVenta)
        {
            try
            {
                PrecioInfo result = Facade.CalcularPrecio(this.SessionID, idArticulo, idCliente, idEmpresa, idZonaVenta);
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

    }
}
