/*
 * Session-checked entry points for fiscal vouchers: listing, cancelling, stamping, addendas, PDF
 * and XML files, sending, batch download and export, and SAT validation. Most methods follow one
 * pattern. They call ValidateSession, open a connection into the inherited Connection member and
 * build a ComprobanteFiscalService on it. Then they delegate, pass any exception to HandlException
 * and close the connection in finally. Methods that write several rows begin a Transaction on that
 * connection and commit or roll back around the service call. Connection, Transaction and Service
 * are instance members that every method shares, so one facade instance should serve one call at a
 * time.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Printing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Miratix.Business.Contabilidad
{
    public class ComprobanteFiscalFacade : DocumentFacade<ComprobanteFiscalInfo, ComprobanteFiscalDetail, ComprobanteFiscalService>
    {
        /// <summary>
        /// The base receives a default-constructed service, but each method below builds its own
        /// ComprobanteFiscalService bound to the session and to the connection it opens.
        /// </summary>
        public ComprobanteFiscalFacade() : base(new ComprobanteFiscalService()) { }

        /// <summary>
        /// Returns the service's list for one company, taxpayer and voucher type between FechaIni
        /// and FechaFin. If HandlException returns instead of throwing, the caller gets null.
        /// </summary>
        public virtual DataTable LoadList(Guid sessionID, Int32 IdEmpresa, Int32 IdContribuyente, Int32 IdComprobanteTipo, DateTime FechaIni, DateTime FechaFin)
        {
            // The check sits outside the try, so anything it throws never reaches HandlException,
            // and no connection has been opened yet.
            base.ValidateSession(sessionID);

            DataTable resultado = null;

            try
            {
                // Connection is the inherited member and is overwritten on every call; the finally
                // block closes this same member.
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                resultado = ComprobanteFiscalService.LoadList(IdEmpresa, IdContribuyente, IdComprobanteTipo, FechaIni, FechaFin);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                // Runs on success and on failure alike, so the connection is released even when
                // HandlException throws.
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Chooses the cancellation route from EsCancelableSinAceptacion. When that returns false,
        /// a ComprobanteCancelacionService cancellation runs in its own transaction and mensaje
        /// stays empty. When it returns true, the fiscal service's Cancelar supplies the returned
        /// message.
        /// </summary>
        public virtual string Cancelar(Guid sessionID, string idDocumento)
        {
            base.ValidateSession(sessionID);
            string mensaje = String.Empty;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                
                if (!ComprobanteFiscalService.EsCancelableSinAceptacion(idDocumento, false, null, null))
                {
                    try
                    {
                        // A transaction is begun only on this branch; the other branch calls the
                        // fiscal service without one.
                        Transaction = Connection.BeginTransaction();
                        // The cancellation service gets both the connection and the transaction,
                        // so its writes commit or roll back as one unit.
                        ComprobanteCancelacionService CancelacionService = new ComprobanteCancelacionService(sessionID, Connection, Transaction);

                        // The document id is passed as both of the first two arguments, with
                        // default(DateTime) as the date.
                        ComprobanteCancelacionInfo Cancelacion = CancelacionService.CancelarComprobante(idDocumento, idDocumento, default(DateTime));

                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rolls back before rethrowing, so the outer catch sees the failure with
                        // no transaction left open.
                        Transaction.Rollback();
                        throw ex;
                    }
                }
                else
                {
                    mensaje = ComprobanteFiscalService.Cancelar(idDocumento, true);
                }
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return mensaje;
        }

        /// <summary>
        /// Cancels by branch and UUID together with the QR string, passing validaCancelacion
        /// straight to the service. Unlike the id-based overload, this one is not virtual, so
        /// subclasses cannot replace it.
        /// </summary>
        public String Cancelar(Guid sessionID, int idSucursal, string uuid, string qrString, bool validaCancelacion = true)
        {
            base.ValidateSession(sessionID);
            string mensaje = String.Empty;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                mensaje = ComprobanteFiscalService.Cancelar(idSucursal, uuid, qrString, validaCancelacion);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return mensaje;
        }

        /// <summary>
        /// Loads the stored voucher with GetDetail and hands it to the service's Timbrar. Nothing
        /// is returned, so the caller receives no stamped data from this method.
        /// </summary>
        public virtual void Timbrar(Guid sessionID, string idComprobante)
        {
            base.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                ComprobanteFiscalInfo Comprobante = ComprobanteFiscalService.GetDetail(idComprobante);

                // Timbramos el documento a través del CFDI.
                Comprobante = ComprobanteFiscalService.Timbrar(Comprobante);
                }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Lists the addendas for one company; the result is null when a failure is handled without
        /// a throw.
        /// </summary>
        public DataTable LoadListAddendas(Guid sessionID, Int32 IdEmpresa)
        {
            base.ValidateSession(sessionID);

            DataTable resultado = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                resultado = ComprobanteFiscalService.LoadListAddendas(IdEmpresa);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Passes the addenda text for one document to the service's ReemplazarAdenda. No
        /// transaction is begun here, so grouping of writes is left to the service.
        /// </summary>
        public void ReemplazarAddenda(Guid sessionID, string documentId, string addenda)
        {
            base.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                ComprobanteFiscalService.ReemplazarAdenda(documentId, addenda);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public string GetAddenda (Guid sessionID, string documentId)
        {
            // This empty string is what the caller gets if HandlException returns instead of
            // throwing.
            string resultado = string.Empty;
            base.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                resultado = ComprobanteFiscalService.GetAddenda(documentId);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Keyword search within one branch and taxpayer; the result is null on a handled failure.
        /// </summary>
        public List<ComprobanteFiscalItem> BuscarComprobantes(Guid sessionID, int idBranch, string keyword, int idContribuyente)
        {
            base.ValidateSession(sessionID);
            List<ComprobanteFiscalItem> resultado = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                resultado = ComprobanteFiscalService.BuscarComprobantes(idBranch, keyword, idContribuyente);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Builds a temporary PDF for one voucher and returns a FileLink to it.
        /// </summary>
        public FileLink GenerarPdfTemporal(Guid sessionID, string idComprobanteFiscal)
        {
            base.ValidateSession(sessionID);
            FileLink resultado = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                resultado = ComprobanteFiscalService.GenerarPdfTemporal(idComprobanteFiscal);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        public FileLink ReGenerarPdfTemporal(Guid sessionID, string idComprobanteFiscal)
        {
            base.ValidateSession(sessionID);
            FileLink resultado = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                // The extra true argument is the only difference from GenerarPdfTemporal.
                resultado = ComprobanteFiscalService.GenerarPdfTemporal(idComprobanteFiscal,true);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Batch overload: a list of voucher ids goes in and the service's list of strings comes
        /// out.
        /// </summary>
        public List<string> GenerarPdfTemporal(Guid sessionID, List<string> comprobantes)
        {
            base.ValidateSession(sessionID);
            List<string> resultado = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                resultado = ComprobanteFiscalService.GenerarPdfTemporal(comprobantes);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Returns the PDF bytes. Unlike the other methods, failures do not go to HandlException.
        /// Every exception is wrapped in a BusinessException whose message names the voucher id,
        /// with the original kept as the inner exception, so a failure always reaches the caller as
        /// an exception.
        /// </summary>
        public byte[] GenerarPrintPdf(Guid sessionID, string idComprobanteFiscal)
        {
            base.ValidateSession(sessionID);
            byte[] resultado = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                resultado = ComprobanteFiscalService.GenerarPrintPdf(idComprobanteFiscal);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar el archivo PDF del comprobante: " + idComprobanteFiscal, ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Returns the voucher XML as a string, or an empty string when a failure is handled.
        /// </summary>
        public string GetXml(Guid sessionID, string idComprobante)
        {
            base.ValidateSession(sessionID);

            String xml = string.Empty;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                xml = ComprobanteFiscalService.GetXml(idComprobante);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return xml;
        }

        /// <summary>
        /// Same lookup as GetXml, but the result is returned as a FileLink.
        /// </summary>
        public FileLink GetXmlFile(Guid sessionID, string idComprobante)
        {
            base.ValidateSession(sessionID);
            FileLink resultado = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                resultado = ComprobanteFiscalService.GetXmlFile(idComprobante);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Sends the voucher through the service to the address in correo, together with the given
        /// message text.
        /// </summary>
        public void Enviar(Guid sessionID, String idComprobanteFiscal, String correo, String mensaje)
        {
            base.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                ComprobanteFiscalService.Enviar(idComprobanteFiscal, correo, mensaje);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Sends the voucher to the destination identified by idDestino.
        /// </summary>
        public void EnviarDestino(Guid sessionID, String idComprobanteFiscal, Int32 idDestino)
        {
            base.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                ComprobanteFiscalService.EnviarDestino(idComprobanteFiscal, idDestino);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Unlike most methods, this one stores the service in the inherited Service member. The
        /// result starts as an empty DataTable, so a handled failure yields an empty table rather
        /// than null.
        /// </summary>
        public DataTable EnvioFacturasLST(Guid sessionID, String IdEmpresa, DateTimeOffset FechaIni, DateTimeOffset FechaFin)
        {
            base.ValidateSession(sessionID);
            DataTable jobs = new DataTable();

            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Service = new ComprobanteFiscalService(sessionID, this.Connection);
                jobs = Service.EnvioFacturasLST(IdEmpresa, FechaIni, FechaFin);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
 
            return jobs;
        }

        /// <summary>
        /// Same pattern as EnvioFacturasLST: the service goes into the inherited Service member and
        /// the result is an empty table on a handled failure.
        /// </summary>
        public DataTable ComprobantesDestinosList(Guid sessionID)
        {
            base.ValidateSession(sessionID);
            DataTable jobs = new DataTable();

            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Service = new ComprobanteFiscalService(sessionID, this.Connection);
                jobs = Service.ComprobantesDestinosList();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return jobs;
        }

        /// <summary>
        /// Processes every item inside one transaction. An idJob of 0 sends the voucher to its
        /// destination through EnviarDestino, and any other id resets that job through JobService.
        /// An exception on any item stops the loop, and the inner catch calls HandlException and
        /// then Rollback.
        /// </summary>
        public void ResetEnvioFacturas(Guid sessionID, List<ResetComprobantesItem> jobs)
        {
            base.ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();

                    // Both services share the connection and the transaction, so job resets and
                    // new sends commit together.
                    JobService jobService = new JobService(sessionID, Connection, Transaction);
                    Service = new ComprobanteFiscalService(sessionID, Connection,Transaction);
                    jobs.ForEach(x =>
                    {
                        if (x.idJob == 0)
                            Service.EnviarDestino(x.idComprobante, x.idComprobanteDestino);
                        else
                            jobService.Reset(x.idJob);
                    });
                    // Reached only after every item in the list has succeeded.
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Voucher data for one customer over the given date range; null on a handled failure.
        /// </summary>
        public DataTable PortalClientes(Guid sessionID,Int32 idCliente, DateTimeOffset fechaIni, DateTimeOffset fechaFin)
        {
            base.ValidateSession(sessionID);
            DataTable resultado = null;
            try
            {
                Connection = DataServices.OpenConnection();
                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection);
                resultado = ComprobanteFiscalService.PortalClientes(idCliente,fechaIni,fechaFin);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return resultado;
        }

        /// <summary>
        /// Creates a download batch for the listed vouchers inside a transaction and returns its
        /// LoteImpresionInfo. On failure the transaction is rolled back before HandlException runs,
        /// and null is returned if that handler does not throw.
        /// </summary>
        public LoteImpresionInfo LoteDescargaGenerar(Guid sessionID, List<string> IdComprobantes)
        {
            base.ValidateSession(sessionID);
            LoteImpresionInfo Resultado = null;

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    // This local Service hides the inherited Service member, which stays unchanged
                    // here.
                    ComprobanteFiscalService Service = new ComprobanteFiscalService(sessionID, Connection, Transaction);
                    Resultado = Service.LoteDescargaGenerar(IdComprobantes);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    base.HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return Resultado;
        }

        /// <summary>
        /// Several voucher ids go in and one FileLink comes out of the service's
        /// GenerarPdfTemporalArr.
        /// </summary>
        public FileLink GenerarPdfTemporalArr(Guid sessionID, List<string> idComprobanteFiscal)
        {
            base.ValidateSession(sessionID);
            FileLink resultado = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService service = new ComprobanteFiscalService(sessionID, Connection);
                resultado = service.GenerarPdfTemporalArr(idComprobanteFiscal);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// XML counterpart of GenerarPdfTemporalArr: several voucher ids go in and one FileLink
        /// comes out.
        /// </summary>
        public FileLink GetXmlFileArr(Guid sessionID, List<string> idComprobanteFiscal)
        {
            base.ValidateSession(sessionID);
            FileLink resultado = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService service = new ComprobanteFiscalService(sessionID, Connection);
                resultado = service.GetXmlFileArr(idComprobanteFiscal);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Creates an export batch inside a transaction and returns the service's integer. The
        /// result is 0 when a failure is handled without a throw.
        /// </summary>
        public int LoteExportarGenerar(Guid sessionID, List<string> IdComprobantes)
        {
            int resultado = 0;

            base.ValidateSession(sessionID);


            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    ComprobanteFiscalService Service = new ComprobanteFiscalService(sessionID, Connection, Transaction);
                    resultado = Service.LoteExportarGenerar(IdComprobantes);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    base.HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Reads the Job whose id is IdLote. The result starts as a new Job, so a handled failure
        /// returns that empty job rather than null.
        /// </summary>
        public Job LoteExportarStatus(Guid sessionID, int IdLote)
        {
            base.ValidateSession(sessionID);
            Job job = new Job(); 

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    // No transaction is begun here; JobService receives whatever the inherited
                    // Transaction member currently holds.
                    JobService jobService = new JobService(sessionID, Connection,Transaction);
                    job = jobService.GetDetail(IdLote);
                }
                catch (Exception ex)
                {
                    base.HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return job;
        }

        /// <summary>
        /// Finds a voucher by series and folio within one company; the inherited Transaction is
        /// passed without beginning one.
        /// </summary>
        public ComprobanteFiscalInfo GetComprobanteBySerieFolio(Guid sessionID, string serie, long folio, int idEmpresa)
        {
            base.ValidateSession(sessionID);
            ComprobanteFiscalInfo resultado = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, Connection, Transaction);
                resultado = ComprobanteFiscalService.GetDetailBySerieFolio(serie,folio,idEmpresa);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Runs the service's SAT validation for a single voucher; nothing is returned to the
        /// caller.
        /// </summary>
        public void ValidarComprobatenSAT(Guid sessionID, string idComprobante)
        {
            base.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService comprobanteFService = new ComprobanteFiscalService(sessionID, Connection, Transaction);
                comprobanteFService.ValidarComprobatenSAT(idComprobante);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Returns the service's validation result for the voucher, or false when a failure is
        /// handled.
        /// </summary>
        public bool ValidarComprobanteByIdComprobante(Guid sessionID, string idComprobante)
        {
            bool res = false;

            base.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService comprobanteFService = new ComprobanteFiscalService(sessionID, Connection, Transaction);
                res = comprobanteFService.ValidarComprobanteByIdComprobante(idComprobante);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return res;
        }

        /// <summary>
        /// Loads the vouchers that LoadComprobantesByFechaSys selects for the date and validates
        /// each one by its IdComprobante column, all on one connection. The first exception ends
        /// the loop, so later rows are not validated in that run.
        /// </summary>
        public void  ValidarComprobanteSAT(Guid sessionID, DateTime fecha)
        {
            base.ValidateSession(sessionID);
    
            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteFiscalService comprobanteFService = new ComprobanteFiscalService(sessionID, Connection, Transaction);
                DataTable dt = comprobanteFService.LoadComprobantesByFechaSys(fecha);

                foreach (DataRow dr in dt.Rows)
                {
                    comprobanteFService.ValidarComprobatenSAT(dr["IdComprobante"].ToString());
                }
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
    }
}
