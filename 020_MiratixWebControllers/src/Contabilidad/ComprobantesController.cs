/*
 * Exposes fiscal receipt (comprobante) operations as HTTP endpoints under
 * api/contabilidad/comprobantes. Each action forwards the current SessionID and the request
 * parameters to a ComprobanteFiscalFacade call and returns that call's result. Most actions use
 * the inherited Facade, while a few build a fresh ComprobanteFiscalFacade for each request. Every
 * action wraps its call in try/catch and passes any exception to HandleException. It then returns
 * a fallback for its return type (null, an empty string, zero or false), so callers must read
 * those values as possible failures. The endpoints cover cancellation, stamping, PDF and XML
 * generation, batch download and export jobs, email delivery, validation and addenda.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Miratix.Web.Controllers.Contabilidad {
    /// <summary>
    /// The generic arguments bind the inherited DocumentController actions to the receipt's info,
    /// detail, service and facade types, and the class route prefixes every relative route below.
    /// </summary>
    [Route("api/contabilidad/comprobantes")]
    public class ComprobantesController: DocumentController<ComprobanteFiscalInfo, ComprobanteFiscalDetail, ComprobanteFiscalService, ComprobanteFiscalFacade> {
        /// <summary>
        /// The facade built here is handed to the base class, and the actions that read Facade
        /// instead of creating their own facade rely on it.
        /// </summary>
        public ComprobantesController() : base(new ComprobanteFiscalFacade()) {
        }
        /// <summary>
        /// Lista addendas
        /// </summary>
        [HttpGet()]
        [Route("load-list-addendas")]
        public DataTable LoadListAddendas(int IdEmpresa) {
            try {
                return Facade.LoadListAddendas(SessionID, IdEmpresa);
            } catch (Exception ex) {
                // Unlike the actions that pass only the exception, this one gives HandleException
                // a message, and the caller then receives null instead of a table.
                HandleException("Error al obtener el listado de addendas.", ex);
                return null;
            }
        }

        [HttpGet()]
        [Route("search-comprobantes")]
        public List<ComprobanteFiscalItem> SearchKeyword(int idBranch, string keyword, int idContribuyente) {
            // Starts as null, so a failed search reaches the return as null rather than as an
            // empty list.
            List<ComprobanteFiscalItem> list = null;
            try {
                // A new facade is created for this call instead of using the inherited Facade.
                ComprobanteFiscalFacade facade = new ComprobanteFiscalFacade();
                list = facade.BuscarComprobantes(SessionID, idBranch, keyword, idContribuyente);
            } catch (Exception ex) {
                HandleException("Error al obtener comprobantes", ex);
            }
            return list;
        }
        /// <summary>
        /// Solicitud de cancelacion de Comprobante
        /// </summary>
        /// <param name="idComprobanteFiscal">Id de Comprobante</param>
        /// <returns>XML a timbrar el documento</returns>
        [HttpGet()]
        [Route("cancelar")]
        public string Cancelar(string idComprobanteFiscal) {
            try {
                // This is the Cancelar overload that takes only the receipt id, while
                // cancelar-folio below uses another overload that identifies the receipt by branch
                // and UUID.
                string xmlString = Facade.Cancelar(SessionID, idComprobanteFiscal);
                return xmlString;
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }
        [HttpPost()]
        [Route("cancelar-folio")]
        public string CancelarFolio(int idSucursal, string uuid, string qrString, bool validaCancelacion) {
            try {
                // qrString arrives Base64-encoded and is decoded to UTF-8 text before it reaches
                // the facade. Input that is not valid Base64 makes FromBase64String throw a
                // FormatException, which goes to HandleException, and the action returns null.
                byte[] data = Convert.FromBase64String(qrString);
                qrString = Encoding.UTF8.GetString(data);

                // The facade receives the decoded QR text, not its Base64 form, while
                // validaCancelacion is forwarded unchanged.
                string xmlString = Facade.Cancelar(SessionID, idSucursal, uuid, qrString, validaCancelacion);
                return xmlString;
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Generar PDF temporal para el comprobante
        /// </summary>
        /// <param name="idComprobanteFiscal">Id de Comprobante</param>
        /// <returns>Reference de Archivo</returns>
        [HttpGet()]
        [Route("pdf-temporal")]
        public FileLink GenerarPdfTemporal(string idComprobanteFiscal) {
            try {
                FileLink fileLink = Facade.GenerarPdfTemporal(SessionID, idComprobanteFiscal);
                return fileLink;
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Generar PDF temporal para el comprobante
        /// </summary>
        /// <param name="idComprobanteFiscal">Id de Comprobante</param>
        /// <returns>Reference de Archivo</returns>
        [HttpGet()]
        [Route("regenerar-pdf-temporal")]
        public FileLink ReGenerarPdfTemporal(string idComprobanteFiscal) {
            try {
                // Same shape as pdf-temporal but routed to ReGenerarPdfTemporal; both return a
                // FileLink, or null when the facade throws.
                FileLink fileLink = Facade.ReGenerarPdfTemporal(SessionID, idComprobanteFiscal);
                return fileLink;
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Generar PDF temporal para el comprobante-lista
        /// </summary>
        /// <param name="comprobantes">Lista de Comprobantes</param>
        /// <returns>Reference de Archivo</returns>
        [HttpPost()]
        [Route("pdf-temporal-multiple")]
        public List<string> GenerarPdfTemporalList([FromBody()] List<string> comprobantes) {
            try {
                // This GenerarPdfTemporal overload takes the whole id list and returns a list of
                // strings rather than one FileLink. An exception anywhere in the call yields null
                // for the whole request.
                List<string> salida = Facade.GenerarPdfTemporal(SessionID, comprobantes);
                return salida;
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }
        [HttpGet()]
        [Route("pdf-print")]
        public byte[] GenerarPrintPdf(string idComprobanteFiscal) {
            try {
                // Returns the PDF bytes directly in the response body instead of a FileLink, or
                // null on failure.
                byte[] file = Facade.GenerarPrintPdf(SessionID, idComprobanteFiscal);
                return file;
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }
        [HttpPost()]
        [Route("pdf-temporal-arr")]
        public FileLink GenerarPdfTemporalArr([FromBody()] List<string> idComprobanteFiscal) {
            try {
                // Takes the ids from the request body and gets back a single FileLink, unlike
                // pdf-temporal-multiple, which returns a list of strings.
                FileLink fileLink = Facade.GenerarPdfTemporalArr(SessionID, idComprobanteFiscal);
                return fileLink;
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Obtiene el codigo XML del Comprobante
        /// </summary>
        /// <param name="idComprobanteFiscal">Id de Comprobante</param>
        /// <returns>Codigo XML</returns>
        [HttpGet()]
        [Route("xml")]
        public string GetXml(string idComprobanteFiscal) {
            try {
                string xml = Facade.GetXml(SessionID, idComprobanteFiscal);
                return xml;
            } catch (Exception ex) {
                HandleException(ex);
                // On failure this action returns string.Empty rather than null, so an empty
                // response is the failure result here.
                return string.Empty;
            }
        }

        /// <summary>
        /// Obtiene el archivo XML del Comprobante
        /// </summary>
        /// <param name="idComprobanteFiscal">Id de Comprobante</param>
        /// <returns>Archivo</returns>
        [HttpGet()]
        [Route("xml-file")]
        public FileLink GetXmlFile(string idComprobanteFiscal) {
            try {
                FileLink fileLink = Facade.GetXmlFile(SessionID, idComprobanteFiscal);
                return fileLink;
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }
        [HttpPost()]
        [Route("xml-file-arr")]
        public FileLink GetXmlFileArr([FromBody()] List<string> idComprobanteFiscal) {
            try {
                // Batch counterpart of xml-file: the ids come from the request body and the facade
                // returns one FileLink for all of them.
                FileLink fileLink = Facade.GetXmlFileArr(SessionID, idComprobanteFiscal);
                return fileLink;
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns batch info from the Miratix.Kernel.Printing namespace; null if generation
        /// fails.
        /// </summary>
        [HttpPost()]
        [Route("descargar-lote")]
        public Miratix.Kernel.Printing.LoteImpresionInfo LoteDescargaGenerar([FromBody()] List<string> idComprobantes) {
            try {
                var info = Facade.LoteDescargaGenerar(SessionID, idComprobantes);
                return info;
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Genera Job para exportar lote de comprobantes
        /// </summary>
        /// <param name="idComprobantes">Ids de Comprobantes</param>
        [HttpPost()]
        [Route("exportar-lote")]
        public int LoteExportarGenerar([FromBody()] List<string> idComprobantes) {
            // Defaults to 0, so when job creation throws the caller gets 0 instead of a batch id.
            var lote = 0;
            try {
                lote = Facade.LoteExportarGenerar(SessionID, idComprobantes);
            } catch (Exception ex) {
                HandleException(ex);
            }
            return lote;
        }

        /// <summary>
        /// Consulta el job de exportacion que corresponde a un lote de exportacion
        /// </summary>
        /// <param name="IdLote">Id_Lote a consultar</param>
        /// <returns>Job de exportación</returns>
        [HttpPost()]
        [Route("exportar-lote-status")]
        public Miratix.Kernel.Queue.Job LoteExportarStatus(int IdLote) {
            try {
                // Looks up the queue Job for a batch id such as the one exportar-lote returns.
                return Facade.LoteExportarStatus(SessionID, IdLote);
            } catch (Exception ex) {
                HandleException(ex);
            }
            // Reached only when the facade throws, because the try block returns directly.
            return null;
        }

        /// <summary>
        /// Genera Timbrado
        /// </summary>
        /// <param name="idComprobanteFiscal">Id de Comprobante</param>
        [HttpGet()]
        [Route("timbrar")]
        public void Timbrar(string idComprobanteFiscal) {
            try {
                // A void action: the response carries no success value, so a failure is visible
                // only through HandleException.
                Facade.Timbrar(SessionID, idComprobanteFiscal);
            } catch (Exception ex) {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Envia el comprobante por correo electronico
        /// </summary>
        /// <param name="idComprobanteFiscal">Id de Comprobante</param>
        /// <param name="correo">Email del destinatario</param>
        /// <returns>Respuesta de envio de mensaje</returns>
        [HttpGet()]
        [Route("send")]
        public bool Enviar(string idComprobanteFiscal, string correo, string mensaje) {
            try {
                Facade.Enviar(SessionID, idComprobanteFiscal, correo, mensaje);
                // The boolean reflects only whether Enviar threw: it is true once the call returns
                // and false after HandleException.
                return true;
            } catch (Exception ex) {
                HandleException(ex);
                return false;
            }
        }

        [HttpGet()]
        [Route("envio-facturas-list")]
        public DataTable GetEnvioFacturas(string idEmpresa, DateTimeOffset fechaIni, DateTimeOffset fechaFin) {
            try {
                // The company id is a string here while other actions take an int, and the date
                // range is passed as DateTimeOffset values.
                return Facade.EnvioFacturasLST(SessionID, idEmpresa, fechaIni, fechaFin);
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet()]
        [Route("comprobantes-destino-list")]
        public DataTable ComprobantesDestinosList() {
            try {
                return Facade.ComprobantesDestinosList(SessionID);
            } catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost()]
        [Route("reset-envio-facturas")]
        public void ResetEnvioFacturas([FromBody()] List<ResetComprobantesItem> jobs) {
            try {
                // Hands the whole list of ResetComprobantesItem from the body to the facade in one
                // call and returns nothing.
                Facade.ResetEnvioFacturas(SessionID, jobs);
            } catch (Exception ex) {
                HandleException(ex);
            }
        }

        [HttpGet()]
        [Route("portal-clientes")]
        public DataTable PortalClientes(int idCliente, DateTimeOffset fechaIni, DateTimeOffset fechaFin) {
            // Starts as null, so a failed query returns null; the query uses a new facade keyed by
            // client id and a date range.
            DataTable jobs = null;
            try {
                ComprobanteFiscalFacade comprobanteFiscalFacade = new ComprobanteFiscalFacade();
                jobs = comprobanteFiscalFacade.PortalClientes(SessionID, idCliente, fechaIni, fechaFin);
            } catch (Exception ex) {
                HandleException("Error al obtener comprobantes", ex);
            }
            return jobs;
        }

        [HttpGet()]
        [Route("validar-comprobante-sat")]
        public bool ValidarComprobanteSAT(string idComprobanteFiscal) {
            try {
                var facade = new ComprobanteFiscalFacade();
                facade.ValidarComprobatenSAT(SessionID, idComprobanteFiscal);
                // Returns true whenever ValidarComprobatenSAT completes without throwing, and any
                // value that call may produce is not consulted.
                return true;
            } catch (Exception ex) {
                HandleException("Error al obtener comprobantes", ex);
            }
            return false;
        }

        [HttpGet()]
        [Route("validar-comprobante-sat-by-idComprobante")]
        public bool ValidarComprobanteByIdComprobante(string idComprobanteFiscal) {
            // Unlike validar-comprobante-sat, the result here is the facade's own boolean, and
            // false also stands for a failed call.
            bool jobs = false;
            try {
                ComprobanteFiscalFacade comprobanteFiscalFacade = new ComprobanteFiscalFacade();
                jobs = comprobanteFiscalFacade.ValidarComprobanteByIdComprobante(SessionID, idComprobanteFiscal);
            } catch (Exception ex) {
                HandleException("Error al obtener comprobantes", ex);
            }
            return jobs;
        }

        [HttpGet()]
        [Route("get-comprobante-serie-folio")]
        public ComprobanteFiscalInfo GetComprobanteBySerieFolio(string serie, long folio, int idEmpresa) {
            try {
                var facade = new ComprobanteFiscalFacade();
                // Looks up the receipt by serie and folio within the given company, and the return
                // null after the catch is reached only on failure.
                return facade.GetComprobanteBySerieFolio(SessionID, serie, folio, idEmpresa);
            } catch (Exception ex) {
                HandleException("Error al consultar el comprobante fiscal", ex);
            }
            return null;
        }

        [HttpGet()]
        [Route("get-addenda")]
        public string GetAddenda(string idComprobanteFiscal) {
            // Starts as string.Empty, so a failed lookup returns an empty string.
            string result = string.Empty;
            try {
                var facade = new ComprobanteFiscalFacade();
                result = facade.GetAddenda(SessionID, idComprobanteFiscal);
            } catch (Exception ex) {
                HandleException("Error al obtener addenda", ex);
            }
            return result;
        }

        [HttpPost()]
        [Route("reemplazar-addenda")]
        public void ReemplazarAddenda(string idComprobanteFiscal, [FromBody()] List<string> addenda) {
            try {
                var facade = new ComprobanteFiscalFacade();
                // Only the first element of the body list is used as the addenda text. An empty
                // list makes addenda[0] throw an ArgumentOutOfRangeException, and a null body
                // throws a NullReferenceException; both go to HandleException.
                facade.ReemplazarAddenda(SessionID, idComprobanteFiscal, addenda[0]);
            } catch (Exception ex) {
                HandleException("Error al reemplazar addenda", ex);
            }
        }
    }
}
