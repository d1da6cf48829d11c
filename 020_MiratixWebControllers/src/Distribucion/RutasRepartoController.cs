/*
 * Mirrors the presale route controller for delivery routes at api/distribucion/rutas-reparto. It
 * handles cell membership for a route and lists the routes still pending their count for a branch
 * and date. Failed loads return an empty table or list rather than null.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/rutas-reparto")]
    public class RutasRepartoController : CatalogController<RutasRepartoFacade, RutasRepartoService, RutasRepartoInfo>
    {
        public RutasRepartoController() : base(new RutasRepartoFacade()){ }

        [HttpGet]
        [Route("load-celulas-list")]
        public DataTable LoadCelulasList(int idRutaReparto)
        {
            DataTable dt = new DataTable();
            try
            {
                dt = Facade.LoadCelulasList(SessionID, idRutaReparto);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los celulas de la ruta de reparto.", ex);
            }
            return dt;
        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int idRutaReparto, [FromBody]List<CelulasItem> celulas)
        {
            try
            {
                // Cells are added one per facade call in list order. A failure stops the remaining
                // additions without undoing earlier ones, and a null list is handled by the catch.
                celulas.ForEach(celula => { Facade.AddMembers(SessionID, idRutaReparto, celula.ID); });
            }
            catch (Exception ex)
            {
                HandleException("Error al agregar celulas a la ruta de reparto.", ex);
            }
            
        }

        [HttpDelete]
        [Route("remove-member")]
        public void RemoveMember(int idRutaReparto, int idCelula)
        {
            try
            {
                // Removes one cell from the route, identified by both query values.
                Facade.RemoveMember(SessionID, idRutaReparto, idCelula);
            }
            catch (Exception ex)
            {
                HandleException("Error al quitar la celula a la ruta de reparto.", ex);
            }           
        }

        [HttpGet]
        [Route("rutas-conteo-pendientes")]
        public List<RutaConteoItem> RutasPendientesConteo(int idSucursal, DateTime fecha)
        {
            // The list starts empty, so the client gets [] when the facade throws and
            // HandleException returns.
            List<RutaConteoItem> l = new List<RutaConteoItem>();
            try
            {
                l = Facade.RutasPendientesConteo(SessionID, idSucursal, fecha);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los celulas de la ruta de reparto.", ex);
            }
            return l;
        }
    }
}
