/*
 * Manages presale routes at api/distribucion/rutas-preventa. It lists, adds and removes the cells
 * assigned to a route, lists a branch's routes as typed items, and builds the device catalogs for
 * a route and date. Each action calls the facade with the session id. After HandleException,
 * failures become an empty table, null, or no result.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/rutas-preventa")]
    public class RutasPreventaController: CatalogController<RutasPreventaFacade, RutasPreventaService, RutasPreventaInfo>
    {        
        public RutasPreventaController() : base(new RutasPreventaFacade()) { }

        [HttpGet]
        [Route("load-celulas-list")]
        public DataTable LoadCelulasList(int idRutaPreventa)
        {
            DataTable dt = new DataTable();
            try
            {
                dt = Facade.LoadCelulasList(SessionID, idRutaPreventa);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los celulas de la ruta de preventa.", ex);
            }
            return dt;
        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int idRutaPreventa, [FromBody]List<CelulasItem> celulas)
        {
            try
            {
                // AddMembers is called once per cell in list order. An exception stops the loop,
                // leaving earlier cells added and later ones untouched. A null list is handled by
                // the catch.
                celulas.ForEach(celula => { Facade.AddMembers(SessionID, idRutaPreventa, celula.ID); });
            }
            catch (Exception ex)
            {
                HandleException("Error al agregar celulas a la ruta de preventa.", ex);
            }

        }

        [HttpDelete]
        [Route("remove-member")]
        public void RemoveMember(int idRutaPreventa, int idCelula)
        {
            try
            {
                Facade.RemoveMember(SessionID, idRutaPreventa, idCelula);
            }
            catch (Exception ex)
            {
                HandleException("Error al quitar la celula a la ruta de preventa.", ex);
            }
        }

        [HttpGet]
        [Route("load-list-by-user")]
        public List<RutasPreventaItem> LoadList(int idSucursal, int idUsuario)
        {
            try
            {
                // The facade's list for the branch is mapped row by row into RutasPreventaItem
                // objects by DataTableUtils.ToList.
                DataTable dt = Facade.LoadList(SessionID, idSucursal);
                List<RutasPreventaItem> list = Miratix.Kernel.Common.DataTableUtils.ToList<RutasPreventaItem>(dt);
                return list;
                    
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("load-catalogs")]
        public string[] LoadCatalogos(int idRutaPreventa, string fecha)
        {
            string[] catalogs = null;
            // fecha is parsed here, before the try, so a string that is not a valid date throws
            // out of the action instead of reaching HandleException.
            DateTime dateWithTime = Convert.ToDateTime(fecha);
            DateTime fechaCatalogos = DateTime.Parse(fecha);
            RutasPreventaFacade ruteFacade = new RutasPreventaFacade();
            try
            {
                // The catalogs are always built for the TipoPDA.Miratix device type.
                var collection = ruteFacade.GenerarCatalogos(SessionID, idRutaPreventa, fechaCatalogos, TipoPDA.Miratix);
                // The twelve catalog strings go in a fixed order, from Clientes at index 0 to
                // Comodatos at index 11, so callers read them by position. If generation fails,
                // catalogs stays null and null is returned.
                catalogs = new string[] { collection.Item("Clientes"), collection.Item("Productos"),
                    collection.Item("Eventos"), collection.Item("Firmas"), collection.Item("Rutas"),
                    collection.Item("TiposPedido"), collection.Item("TiposVale"), collection.Item("Promociones"),
                collection.Item("Prestamos"), collection.Item("PromocionesArticulos"), collection.Item("ListaPrecios"),
                collection.Item("Comodatos")};
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los catalogos de la ruta de preventa.", ex);
            }
            return catalogs;
        }

    }
}
