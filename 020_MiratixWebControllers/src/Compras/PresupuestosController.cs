/*
 * Handles Presupuestos documents and the queries built around them. Besides the DocumentController
 * endpoints, it loads PresupuestoCategoriaPresupuestalItem entries for an IdDepartamento and
 * IdPresupuesto, and lists the categories that contain a given IdArticulo or IdServicio. It also
 * lists PresupuestoItem records by IdDepartamento, posts Lock, Unlock and Cambiar requests, and
 * returns a PDF link. Every action passes SessionID to the facade and sends exceptions to
 * HandleException, and the queries return null when it returns.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Common;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/presupuestos")]
    public class PresupuestosController : DocumentController<PresupuestosInfo, PresupuestosDetail, PresupuestosService, PresupuestosFacade>
    {
        public PresupuestosController() : base(new PresupuestosFacade())
        {

        }
        [HttpGet("load-categorias-presupuestales")]
        public List<PresupuestoCategoriaPresupuestalItem> GetCategoriasPresupuestales(int IdDepartamento, string IdPresupuesto)
        {
            try
            {
                // Works in two steps: the facade's category rows are mapped to items with
                // DataTableUtils.ToList, then that list goes back to LoadArticulosServicios with
                // IdPresupuesto. The list LoadArticulosServicios returns, not the mapped one, is
                // the response.
                List<PresupuestoCategoriaPresupuestalItem> data = Miratix.Kernel.Common.DataTableUtils.ToList<PresupuestoCategoriaPresupuestalItem>(Facade.LoadCategoriasPresupuestales(SessionID, IdDepartamento, IdPresupuesto));
                return Facade.LoadArticulosServicios(SessionID, data, IdPresupuesto);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        [HttpGet("load-categorias-presupuestales-con-articulo")]
        public List<CategoriasPresupuestalesItem> GetCategoriasPresupuestalesConArticulo(string IdPresupuesto, int IdArticulo)
        {
            try
            {
                // Maps the facade's rows for the categories containing IdArticulo into
                // CategoriasPresupuestalesItem objects.
                List<CategoriasPresupuestalesItem> data = Miratix.Kernel.Common.DataTableUtils.ToList<CategoriasPresupuestalesItem>(Facade.LoadCategoriasConArticulo(SessionID, IdPresupuesto, IdArticulo));
                return data;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet("load-categorias-presupuestales-con-servicio")]
        public List<CategoriasPresupuestalesItem> GetCategoriasPresupuestalesConServicio(string IdPresupuesto, int IdServicio)
        {
            try
            {
                // Uses the same mapping as GetCategoriasPresupuestalesConArticulo, keyed by
                // IdServicio through LoadCategoriasConServicio.
                List<CategoriasPresupuestalesItem> data = Miratix.Kernel.Common.DataTableUtils.ToList<CategoriasPresupuestalesItem>(Facade.LoadCategoriasConServicio(SessionID, IdPresupuesto, IdServicio));
                return data;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet("load-presupuestos")]
        public List<PresupuestoItem> LoadPresupuestos(int IdDepartamento)
        {
            try
            {
                return Facade.LoadListByDepartamento(SessionID, IdDepartamento);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }


        /// <summary>
        /// Lock and Unlock only forward IdPresupuesto to the facade. The caller gets no result
        /// either way, so a failure shows only through what HandleException does.
        /// </summary>
        [HttpPost("unlock")]
        public void Unlock(string IdPresupuesto)
        {
            try
            {
                Facade.Unlock(SessionID, IdPresupuesto);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpPost("lock")]
        public void Lock(string IdPresupuesto)
        {
            try
            {
                Facade.Lock(SessionID, IdPresupuesto);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpPost("change")]
        public void Cambiar([FromBody]PresupuestosInfo Presupuesto)
        {
            try
            {
                // The whole posted PresupuestosInfo is handed to Cambiar, and no result is
                // returned.
                Facade.Cambiar(SessionID, Presupuesto);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpGet("pdf-presupuesto")]
        public Miratix.Kernel.Business.FileLink GenerarPdfPresupuesto(string idPresupuesto)
        {
            try
            {
                // Follows the same pattern as the order PDF endpoint: the facade builds the file
                // and returns a FileLink, or the action returns null after a handled exception.
                Miratix.Kernel.Business.FileLink pdf = Facade.GenerarPdf(SessionID, idPresupuesto);
                return pdf;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
