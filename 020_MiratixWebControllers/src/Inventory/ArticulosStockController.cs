/*
 * Routes HTTP requests under api/inventory/articulos-stock to facade calls that carry the
 * inherited SessionID plus query or body values. Most actions build a new ArticuloStockFacade per
 * request. The lot, series and serie lookups use the inherited base.Facade, and load-list goes to
 * TipoInventarioFacade. Each action catches exceptions and hands them to HandleException. If that
 * call returns, list and object reads give a null body, while load-list gives an empty DataTable.
 */
using System;
using System.Data;
using Miratix.Business.Inventario;
using Miratix.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Miratix.Web.Controllers.Kernel;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Inventory {
    [Route("api/inventory/articulos-stock")]
    public class ArticulosStockController : CatalogController<ArticuloStockFacade, ArticuloStockService, ArticuloStockInfo> {
        /// <summary>
        /// The ArticuloStockFacade given here is what base.Facade returns in the lot and series
        /// actions.
        /// </summary>
        public ArticulosStockController() : base(new ArticuloStockFacade()) {

        }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int arg) {
            DataTable dt = new DataTable();
            try {
                // The list comes from TipoInventarioFacade.LoadList with only the session, not
                // from this controller's own facade.
                var fcd = new TipoInventarioFacade();
                dt = fcd.LoadList(SessionID);
            }
            catch (Exception ex) {
                HandleException("Mensaje de error", ex);
            }

            return dt;
        }

        [HttpGet]
        [Route("load-fotografias")]
        public List<ArticuloFotografia> LoadFotografías(int idArticuloStock) {
            // Stays null if CargarFotografias throws and HandleException returns, so the response
            // body is then null.
            List<ArticuloFotografia> res = null;
            try {
                var fcd = new ArticuloStockFacade();
                res = fcd.CargarFotografias(SessionID, idArticuloStock);
            }
            catch(Exception ex) {
                HandleException("Error al obtener fotografías del articulo", ex);
            }
            return res;
        }

        [HttpGet]
        [Route("load-costo-estandar-list")]
        public List<ArticuloCostoEstandar> LoadCostoEstandarList(int idSucursal) {
            List<ArticuloCostoEstandar> res = null;
            try {
                var fcd = new ArticuloStockFacade();
                res = fcd.CostoEstandarList(SessionID, idSucursal);
            }
            catch (Exception ex) {
                HandleException("Error al obtener el listado de costos estandar", ex);
            }
            return res;
        }

        [HttpPost]
        [Route("update-costo-estandar")]
        public void UpdateCostoEstandar([FromBody] List<ArticuloCostoEstandar> articulosCostoEstandar) {
            try {
                var afc = new ArticuloStockFacade();
                // Sends the whole posted list to the facade in a single call, unlike the per-item
                // loops in AlmacenesController.
                afc.UpdateCostoEstandar(SessionID, articulosCostoEstandar);
            }
            catch (Exception ex) {
                HandleException("Error al guardar costo estandar", ex);
            }
        }

        [HttpPost]
        [Route("agregar-fotografia")]
        public void AgregarFotografia(int idArticuloStock, [FromBody] ArticuloFotografia fotografia) {
            try {
                ArticuloStockFacade afc = new ArticuloStockFacade();
                // idArticuloStock comes from the query string and the photograph data from the
                // JSON body.
                afc.AgregarFotografia(SessionID, idArticuloStock, fotografia);
            }
            catch (Exception ex) {
                HandleException("Error al guardar documento del articulo", ex);
            }
        }

        [HttpDelete]
        [Route("eliminar-fotografia")]
        public void EliminarFotografia(int idArticuloStock, Guid idArchivo) {
            try {
                ArticuloStockFacade afc = new ArticuloStockFacade();
                // The file is identified by its Guid idArchivo together with the owning
                // idArticuloStock.
                afc.EliminarFotografia(SessionID, idArticuloStock, idArchivo);
            }
            catch (Exception ex) {
                HandleException("Error al eliminar fotografía del articulo", ex);
            }
        }

        [HttpGet]
        [Route("existencia-lotes")]
        public List<LoteInfo> LoadExistenciaLote(int idArticuloStock, int idAlmacen)
        {
            try
            {
                List<LoteInfo> res = base.Facade.ExistenciasPorLote(SessionID, idArticuloStock, idAlmacen);
                return res;
            }
            catch(Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("existencias-serie")]
        public List<SerieInfo> LoadExistenciasSerie(int idArticuloStock, int idAlmacen)
        {
            try
            {
                List<SerieInfo> res = base.Facade.ExistenciasPorSerie(SessionID, idArticuloStock, idAlmacen);
                return res;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("serie")]
        public SerieInfo GetSerieInfo(int idArticuloStock, int idAlmacen, string numeroSerie)
        {
            try
            {
                // numeroSerie is passed through exactly as received; this action does no trimming
                // and no null check.
                SerieInfo res = base.Facade.GetSerieInfo(SessionID, idArticuloStock, idAlmacen, numeroSerie);
                return res;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("search-articulo")]
        public List<ArticuloStockItem> SearchKeyword(int idUsuario, string keyWord, int idBranch) {
            List<ArticuloStockItem> res = null;
            try {
                var fcd = new ArticuloStockFacade();
                // The facade takes idBranch before keyWord, the reverse of this action's parameter
                // order, so keep these positional arguments in this order when editing.
                res = fcd.BuscarArticuloStock(SessionID, idUsuario, idBranch, keyWord);
            }
            catch(Exception ex) {
                HandleException("Error al obtener listado de equipos", ex);
            }
            return res;
        }
    }
}
