/*
 * Adds to the generic ReciboNomina document endpoints: reading one receipt's XML, its timbrado
 * error text, and its PDF either as raw bytes or as Base64 text. Each action uses a fresh
 * ReciboNominaFacade with SessionID. After HandleException returns, the XML action answers an
 * empty string and the others answer null.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/recibos-nominas")]
    public class RecibosNominasController : DocumentController<ReciboNominaInfo, ReciboNominaDetail, 
        ReciboNominaService, ReciboNominaFacade>
    {
        public RecibosNominasController() : base(new ReciboNominaFacade())
        {
        }

        [HttpGet("get-xml-recibo")]
        public String GetXmlRecibo(String idReciboNomina)
        {
            try
            {
                var fac = new ReciboNominaFacade();
                return fac.GetXmlRecibo(SessionID, idReciboNomina);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            // A failure answers String.Empty, not null, so by value alone a client can't tell it
            // from an empty XML string.
            return String.Empty;
        }

        [HttpGet("print-recibo-pdf")]
        public Byte[] GenerarPDF(String idReciboNomina)
        {
            try
            {
                var fac = new ReciboNominaFacade();
                return fac.GenerarPDF(SessionID, idReciboNomina);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /**
         * Obtiene los bytes del archivo PDF del recibo codificados en Base64.
        **/
        [HttpGet("print-recibo-pdf-base64")]
        public String GenerarPDF_Base64(String idReciboNominaAdam)
        {
            try
            {
                var fac = new ReciboNominaFacade();
                Byte[] PDFBytes = fac.GenerarPDF(SessionID, idReciboNominaAdam);
                // If GenerarPDF returns null, Convert.ToBase64String throws ArgumentNullException,
                // which the catch below handles like any other failure.
                return Convert.ToBase64String(PDFBytes);

            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        [HttpGet("get-error-timbrado")]
        public String GetErrorTimbrado(String idReciboNomina)
        {
            try
            {
                var fac = new ReciboNominaFacade();
                return fac.GetErrorTimbrado(SessionID, idReciboNomina);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            // Null means a caught failure; whatever the facade returns for a receipt without an
            // error passes through unchanged.
            return null;
        }

    }
}
