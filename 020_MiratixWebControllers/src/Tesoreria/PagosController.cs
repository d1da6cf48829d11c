/*
 * Payment document endpoints under api/tesoreria/pagos, built on DocumentController with a new
 * PagoFacade. The class adds a lookup of payables by beneficiary, conversion of payments to
 * cheques, and generation of a cheque print batch. Actions pass SessionID to the facade and return
 * null when an exception has been given to HandleException.
 */
using Miratix.Business.Tesoreria;
using Miratix.Kernel.Business;
using Miratix.Kernel.Printing;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Web.Controllers.Tesoreria
{
    [Route("api/tesoreria/pagos")]
    public class PagosController : DocumentController<PagoInfo, PagoDetail, PagoService, PagoFacade>
    {

        public PagosController() : base(new PagoFacade()) { }

        [Route("load-cxp-by-beneficiario")]
        [HttpGet]
        public List<PagoDetail> LoadCxPbyIdBeneficiario(DateTime fechaIni, DateTime fechaFin, int idBeneficiario, string fechaFiltro, int idDivisa, int idSucursal)
        {
            try
            {
                // The facade returns a DataTable, which DataTableUtils maps to PagoDetail objects.
                // These are then sorted ascending by FechaCuentaPorPagar; for example, payables
                // dated the 10th and the 5th come back as 5th then 10th. OrderBy is stable, so
                // rows with equal dates keep the facade's order.
                var item = Miratix.Kernel.Common.DataTableUtils.ToList<PagoDetail>(Facade.LoadCxPbyIdBeneficiario(SessionID, fechaIni, fechaFin, idBeneficiario, fechaFiltro, idDivisa, idSucursal)).OrderBy(order => order.FechaCuentaPorPagar).ToList<PagoDetail>();

                return item;
            }
            catch (System.Exception e)
            {
                HandleException(e);
                return null;
            }
        }

        [Route("to-cheques")]
        [HttpPost]
        public List<string> toCheques([FromBody]List<string> idPagos)
        {
            // On success this empty list is replaced by the facade's result; the catch branch
            // returns null instead of it.
            List<string> item = new List<string>();
            try
            {
                item = Facade.toCheques(SessionID,idPagos);
                return item;
            }
            catch (System.Exception e)
            {
                HandleException(e);
                return null;
            }
        }

        [Route("lote-cheques")]
        [HttpPost]
        public LoteImpresionInfo LoteChequesGenerar([FromBody]List<string> idPagos)
        {
            try
            {
                // Builds one LoteImpresionInfo print batch from all the posted payment ids.
                LoteImpresionInfo item = Facade.LoteChequesGenerar(SessionID, idPagos);
                return item;
            }
            catch (System.Exception e)
            {
                HandleException(e);
                return null;
            }
        }

    }
}
