/*
 * Handles Orden documents. On top of the DocumentController endpoints, it saves an order from raw
 * JSON, produces a PDF link for an order, lists OrdenRequisicionDetail rows for an IdCentral
 * within a date range, generates orders from a posted set of those rows, and fetches the related
 * ComprobanteFiscalInfo. Each action passes SessionID to the facade and, on an exception, calls
 * HandleException and yields null or false.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/ordenes")]
    public class OrdenesController : DocumentController<OrdenInfo, OrdenDetail, OrdenService, OrdenFacade>
    {
        public OrdenesController() : base(new OrdenFacade())
        {

        }

        [HttpPost("save")]
        public OrdenInfo Save([FromBody]JObject ordenJson)
        {
            try
            {

                // The facade deserializes the untyped JObject, so the body shape is checked there.
                // The resulting OrdenInfo is then passed to Update, and Update's return value is
                // sent back.
                OrdenInfo orden = Facade.Deserialize(SessionID, ordenJson);

                OrdenInfo save = Facade.Update(SessionID, orden);
                return save;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet("pdf-orden")]
        public Miratix.Kernel.Business.FileLink GenerarPdfOrden(string idOrden)
        {
            try
            {
                Miratix.Kernel.Business.FileLink pdf = Facade.GenerarPdf(SessionID, idOrden);
                return pdf;
            }catch(Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        [HttpGet("requisiciones-pendientes")]
        public List<OrdenRequisicionDetail> RequisicionesPendientesList(int IdCentral, DateTime FechaIni, DateTime FechaFin)
        {
            try
            {
                List<OrdenRequisicionDetail> requisiciones = Facade.RequisicionesPendientesList(SessionID, IdCentral, FechaIni, FechaFin);
                return requisiciones;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost("generar-desde-requisiciones")]
        public bool GenerarDesdeRequisiciones(int IdCentral, int IdDepartamento, [FromBody]List<OrdenRequisicionDetail> Requisiciones, int IdSucursal, int IdEmpresa)
        {
            // Returns true only when the facade call completes without throwing; the response
            // carries no other data about the generated orders.
            try
            {
                Facade.GenerarDesdeRequisiciones(SessionID, IdCentral, IdDepartamento, Requisiciones, IdSucursal, IdEmpresa);
                return true;
            }
            catch (BusinessException ex)
            {
                HandleException(ex);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            // Reached only when an exception was handled and HandleException returned.
            return false;
        }


        [HttpGet("get-comprobante-relacionado")]
        public ComprobanteFiscalInfo GetComprobanteRelacionado(string IdOrden)
        {
            try
            {
                ComprobanteFiscalInfo comprobanteFiscal = Facade.GetComprobanteRelacionado(SessionID, IdOrden);
                return comprobanteFiscal;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
