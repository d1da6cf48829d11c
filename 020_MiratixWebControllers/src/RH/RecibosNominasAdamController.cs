/*
 * Adds ReciboNominaAdam actions on top of the generic document endpoints. These are a paged search
 * per branch, receipt generation from a NominaAdamInfo body, creation of a new NominaAdamInfo, and
 * timbrar, enviar and cancelar per receipt id. It also loads an employee's comprobante by number
 * and date, and does an attendance lookup through a separate facade. Each action uses a fresh
 * facade with SessionID. Boolean actions answer true only when no exception was thrown, and
 * failures otherwise end in false or null.
 */
using Miratix.Business.RH;
using Miratix.Business.RH.Catalogos.Facades;
using Miratix.Kernel.Search;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/recibos-nominas-adam")]
    public class RecibosNominasAdamController : DocumentController<ReciboNominaAdamInfo, ReciboNominaAdamDetail,
        ReciboNominaAdamService, ReciboNominaAdamFacade>
    {
        public RecibosNominasAdamController() : base(new ReciboNominaAdamFacade())
        {
        }

        [HttpPost]
        [Route("search-recibos")]
        public SearchResult SearchRecibos(Int32 idBranch, [FromBody] SearchRequest request)
        {
            try
            {
                // The result is filled by two separate facade calls: a total count under the same
                // conditions, and the rows themselves.
                var result = new SearchResult();
                if (request != null)
                {
                    // Page stays 0 for unpaged requests. For paged ones the zero-based PageIndex
                    // is sent one-based, so PageIndex 0 goes out as page 1 and PageIndex 2 as page
                    // 3.
                    var page = 0;
                    if (request.Paged)
                        page = request.PageIndex + 1;
                    Facade = new ReciboNominaAdamFacade();
                    result.TotalRows = Facade.GetTotalRecords(SessionID, idBranch, request.Conditions);
                    result.Rows = Facade.Search(SessionID, idBranch, request.Conditions, request.Order, page,
                        request.PageSize);
                }
                else
                {
                    // With no request body, both calls run with null conditions, and Search uses
                    // the overload that takes no page or page size.
                    Facade = new ReciboNominaAdamFacade();
                    result.TotalRows = Facade.GetTotalRecords(SessionID, idBranch, null);
                    result.Rows = Facade.Search(SessionID, idBranch, null, null);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Search failures pass a message to HandleException, as generar-recibo does; the
                // later actions pass only the exception.
                HandleException("Error al ejecutar la búsqueda.", ex);
                return null;
            }
        }

        [HttpPost]
        [Route("generar-recibo")]
        public Boolean GenerarRecibo( Int32 idSucursal, [FromBody] NominaAdamInfo nominaAdam)
        {
            try
            {
                var fac = new ReciboNominaAdamFacade();
                fac.GenerarRecibo(SessionID, idSucursal, nominaAdam);
                return true;
            }
            catch (Exception ex)
            {
                HandleException("Error al generar el recibo.", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the NominaAdamInfo the facade creates for this session. It has the same type
        /// that generar-recibo and the schedule controller take in their bodies.
        /// </summary>
        [HttpGet("create-nomin-adam")]
        public NominaAdamInfo CreateNominaAdam() {
            try
            {
                ReciboNominaAdamFacade fac = new ReciboNominaAdamFacade();
                return fac.CreateNominaAdam(SessionID);
            }
            catch (Exception ex) {
                HandleException(ex);
            }
            return null;
        }
        /// <summary>
        /// Timbrar, enviar and cancelar each identify the receipt by a string id. Each returns
        /// false only when the facade threw and HandleException returned.
        /// </summary>
        [HttpPost("timbrar-recibo")]
        public Boolean TimbrarRecibo(String idReciboNominaAdam) {
            try
            {
                ReciboNominaAdamFacade fac = new ReciboNominaAdamFacade();
                fac.TimbrarRecibo(SessionID, idReciboNominaAdam);
                return true;
            }
            catch (Exception ex) {
                HandleException(ex);
            }

            return false;
        }
        /// <summary>
        /// Unlike timbrar and cancelar, sending also needs the branch id, and it is mapped to GET.
        /// </summary>
        [HttpGet("enviar-recibo")]
        public Boolean EnviarRecibo(String idReciboNominaAdam, Int32 idBranch)
        {
            try
            {
                ReciboNominaAdamFacade fac = new ReciboNominaAdamFacade();
                fac.EnviarRecibo(SessionID, idReciboNominaAdam, idBranch);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return false;
        }
        [HttpPost("cancelar-recibo")]
        public Boolean CancelarRecibo(String idReciboNominaAdam)
        {
            try
            {
                ReciboNominaAdamFacade fac = new ReciboNominaAdamFacade();
                fac.CancelarRecibo(SessionID, idReciboNominaAdam);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }
        /// <summary>
        /// Looks the comprobante up by employee number as a string plus a date, not by receipt id.
        /// </summary>
        [HttpGet("get-comprobante-empleado")]
        public DataTable LoadComprobanteEmpleado(String numEmpleado,DateTime fecha)
        {
            try
            {
                ReciboNominaAdamFacade fac = new ReciboNominaAdamFacade();
                return fac.LoadComprobanteEmpleado(SessionID, numEmpleado,fecha);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Uses ConsultaAsistenciaEmpleadoFacade, not the receipt facade. It filters by codigo and
        /// the inclusive or exclusive bounds that facade applies to the two dates.
        /// </summary>
        [HttpGet("consultar-asistencias")]
        public DataTable consultarAsistencias (String codigo, DateTime fechaInicial, DateTime fechaFinal)
        {
            try
            {
                ConsultaAsistenciaEmpleadoFacade fac = new ConsultaAsistenciaEmpleadoFacade();
                return fac.LoadList(SessionID, codigo, fechaInicial, fechaFinal);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }
    }
}
