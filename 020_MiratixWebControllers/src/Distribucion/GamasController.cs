/*
 * Manages Gama catalog entries at api/distribucion/gamas and the products that belong to each one.
 * The listing actions return an empty DataTable on failure. The membership actions call the facade
 * once per product and return nothing, so failures surface only through HandleException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/gamas")]
    public class GamasController : CatalogController<GamaFacade, GamaService, GamaInfo>
    {
        public GamasController() : base(new GamaFacade()){ }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idSucursal)
        {
            DataTable dt = new DataTable();
            try
            {
                dt = Facade.LoadList(SessionID, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar las Listas de Gamas de articulos.", ex);
            }            
            return dt;
        }

        [HttpGet]
        [Route("load-productos-list")]
        public DataTable LoadProductosList(int idGama)
        {
            DataTable dt = new DataTable();
            try
            {
                dt = Facade.LoadProductosList(SessionID, idGama);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los productos por gama.", ex);
            }
            return dt;
        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int idGama, [FromBody]List<ProductosItem> usuarios)
        {
            try
            {
                // Products are added one call at a time in list order. If the third of five fails,
                // the first two stay added and the last two are never attempted. A null body
                // throws here and is handled by the catch.
                usuarios.ForEach(producto => { Facade.AddMembers(SessionID, idGama, producto.ID); });
            }
            catch (Exception ex)
            {
                HandleException("Error al agregar producto a gama.", ex);
            }

        }

        [HttpDelete]
        [Route("remove-member")]
        public void RemoveMember(int idGama, int idProducto)
        {
            try
            {
                // Removes a single product per request, identified by both ids from the query
                // string.
                Facade.RemoveMember(SessionID, idGama, idProducto);
            }
            catch (Exception ex)
            {
                HandleException("Error al quitar el producto del gama.", ex);
            }
        }
    }
}
