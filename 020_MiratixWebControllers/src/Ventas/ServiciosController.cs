/*
 * Exposes api/ventas/servicios for services, adding actions to the inherited catalog ones. The
 * added actions read and batch-update a service's price-list and discount-group rows, and compute
 * a price through the facade. Batch updates send only items whose State is "CHANGED", and each
 * returns the result of the last call it made. Read actions return null after an exception has
 * been handled.
 */
using Miratix.Business.Ventas;
using Miratix.Web.Controllers.Kernel;
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/servicios")]
    public class ServiciosController : CatalogController<ServicioFacade, ServicioService, ServicioInfo>
    {
        public ServiciosController() : base(new ServicioFacade()) { }

        /// <summary>
        /// Returns the facade's DataTable for the given company and service. After an exception it
        /// returns null, not an empty table.
        /// </summary>
        [HttpGet]
        [Route("load-servicio-lista-precios")]
        public DataTable LoadServicioListaPrecios(int IdEmpresa, int IdServicio)
        {
            try
            {
                var result = Facade.LoadServicioListaPrecios(SessionID, IdEmpresa, IdServicio);
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("update-servicio-lista-precios")]
        public bool UpdateServicioListaPrecios([FromBody] ServicioListaPrecios[] info, int IdServicio)
        {
           // Stays false when no item is marked CHANGED or when an exception is caught.
           bool result = false;

            try
            {
                // Items are processed in array order, and result is overwritten by each update.
                // For example, with items A (CHANGED, returns true), B (unchanged) and C (CHANGED,
                // returns false), the method returns false. A null array throws inside the try and
                // reaches HandleException.
                foreach (ServicioListaPrecios item in info)
                {
                    // Rows in any other State are skipped entirely, so the client must mark edited
                    // rows with exactly this value.
                    if (item.State == "CHANGED")
                    {
                        result = Facade.UpdateServicioListaPrecios(SessionID, item.ID, IdServicio, item.Precio, item.IdDivisa);
                    }
                }
            }
            catch(Exception ex)
            {
                HandleException("Mensaje de error", ex);
            }

            return result;
        }

        [HttpGet]
        [Route("load-servicio-grupo-descuento")]
        public DataTable LoadServicioGrupoDescuento(int IdEmpresa, int IdServicio)
        {
            try
            {
                var result = Facade.LoadServicioGrupoDescuento(SessionID, IdEmpresa, IdServicio);
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("update-servicio-grupo-descuento")]
        public bool UpdateServicioGrupoDescuento([FromBody] ServicioGrupoDescuentos[] info, int IdServicio)
        {
            // Same rule as UpdateServicioListaPrecios: false if nothing was sent, otherwise the
            // result of the last CHANGED item. Updates sent before an exception are not undone
            // here.
            bool result = false;

            try
            {
                foreach (ServicioGrupoDescuentos item in info)
                {
                    if (item.State == "CHANGED")
                    {
                        // All five discount percentages are sent together for each changed group
                        // row.
                        result = Facade.UpdateServicioGrupoDescuento(SessionID, item.ID, IdServicio, item.PorcentajeDescuento1, item.PorcentajeDescuento2, item.PorcentajeDescuento3, item.PorcentajeDescuento4, item.PorcentajeDescuento5);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException("Mensaje de error", ex);
            }

            return result;
        }

        /// <summary>
        /// Price from an explicit price list and discount group; the overload below starts from a
        /// client instead. Both take a gross price and return a PrecioInfo built by the facade.
        /// </summary>
        [HttpGet]
        [Route("precio")]
        public PrecioInfo CalcularPrecio(int idServicio, int idListaPrecios, int idGrupoDescuentos, int idEmpresa, int idZonaVenta, decimal precioBruto)
        {
            try
            {
                PrecioInfo result = Facade.CalcularPrecio(SessionID, idServicio, idListaPrecios, idGrupoDescuentos, idEmpresa, idZonaVenta, precioBruto);
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Same action name as above, told apart by the precio-cliente route. Here the facade is
        /// given a client ID in place of the list and group IDs.
        /// </summary>
        [HttpGet]
        [Route("precio-cliente")]
        public PrecioInfo CalcularPrecio(int idServicio, int idCliente, int idEmpresa, int idZonaVenta, decimal precioBruto)
        {
            try
            {
                PrecioInfo result = Facade.CalcularPrecio(SessionID, idServicio, idCliente, idEmpresa, idZonaVenta, precioBruto);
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
