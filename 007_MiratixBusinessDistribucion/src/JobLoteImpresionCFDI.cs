/*
 * Builds a print batch of fiscal voucher PDFs as a queued job. Execute keeps the job's connection,
 * transaction and session, and GenerarLote uses them for all its work. It lists the vouchers that
 * match the job's date, RFC, credit flag and branch, makes a temporary PDF for each one, and
 * stores the joined file links and the count on the batch. It then notifies the user. All of this
 * shares the caller's transaction, so commit or rollback is up to the code that runs the job.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Newtonsoft.Json;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using Miratix.Business;
using Miratix.Business.Distribucion;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Notification;
using Miratix.Kernel.Tracing;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Clase basada en la interfaz IQueueable para realizar consultas asincronas
    /// </summary>
    public partial class JobLoteImpresionCFDI : IQueueable
    {
        #region Parametros
        /// <summary>
        /// Deserialized from the job's JSON. IdLoteImpresion names the batch row updated at the end
        /// and is the reference in the notification, and IdUsuario is its recipient.
        /// </summary>
        public class Parameters
        {
            public Int32 IdLoteImpresion { get; set; }
            public DateTimeOffset Fecha { get; set; }
            public String Rfc { get; set; }
            public Boolean Credito { get; set; }
            public int IdUsuario { get; set; }
            public int IdSucursal { get; set; }
        }
        #endregion

        #region Metodos
        #region Privados

        private SessionInfo Session;
        private IDbConnection Connection;
        private IDbTransaction Transaction;

        #endregion

        #region Implementacion de IQueueable
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            this.Connection = connection;
            this.Transaction = transaction;

            this.Session = job.Session;

            this.GenerarLote(job);
        }

        #endregion
        private void GenerarLote(Job job)
        {
            var jService = new JobService(Session.SessionID, this.Connection, this.Transaction);
            // Deserialized before the try, so malformed parameters raise the JSON error itself
            // rather than the batch error below.
            var jobParams = JsonConvert.DeserializeObject<Parameters>(job.Parameters);

            try
            {
                StringBuilder sbArchivos = new StringBuilder();

                FunctionSQL funSql = new FunctionSQL("Distribution", "fxComprobantesLote", Connection, Transaction);
                // Rows, and so the links in the stored list, follow the Referencia order.
                funSql.SortExpression = "Referencia";
                funSql.Parameters.Add("@FechaCreacion", DbType.DateTimeOffset).Value = jobParams.Fecha;
                funSql.Parameters.Add("@RFC", DbType.String).Value = jobParams.Rfc;
                funSql.Parameters.Add("@Credito", DbType.Boolean).Value = jobParams.Credito;
                funSql.Parameters.Add("@IdSucursal", DbType.Int32).Value = jobParams.IdSucursal;

                DataTable dt = funSql.GetTable();

                foreach (DataRow row in dt.Rows)
                {
                    // A voucher whose PDF fails is logged and skipped, so one bad voucher does not
                    // stop the batch.
                    try
                    {
                        string idComprobante = row["IdComprobante"].ToString();
                        DateTime fecha = (DateTime)row["FechaSys"];

                        var comprobanteService = new ComprobanteFiscalService(Session.SessionID, Connection, Transaction);

                        FileLink fileLink = comprobanteService.GenerarPdfTemporal(idComprobante, false);

                        // Each link is followed by "|", so three vouchers give "a|b|c|" with a
                        // trailing separator.
                        sbArchivos.Append(fileLink.Uri + "|");

                    }
                    catch (Exception ex)
                    {
                        EventLog.LogException(ex);
                    }
                }

                string strArchivos = sbArchivos.ToString();

                StoredProcedure sp = new StoredProcedure("Distribution", "LoteImpresionCfdiArchivos", Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.Int32).Value = jobParams.IdLoteImpresion;
                sp.Parameters.Add("@Archivos", DbType.String).Value = sbArchivos.ToString();
                // Counts every row returned, including vouchers whose PDF failed, so it can exceed
                // the number of links in @Archivos.
                sp.Parameters.Add("@Cantidad", DbType.Int32).Value = dt.Rows.Count;

                sp.Execute();

                var message = new MessageInfo
                {
                    Asunto = "Lote de impresión generado",
                    Mensaje = "La generación del lote " + jobParams.IdLoteImpresion.ToString() +" he terminado.",
                    LinkReferencia = "/distribution/impresion-cfdi",
                    IdReferencia = jobParams.IdLoteImpresion,
                    Tipo = "I",
                    Remitente = "Impresión CFDI",
                    ReferenciaRemitente = string.Empty
                };

                var mService = new MessageService(Session.SessionID, Connection, Transaction);
                // The notification goes out only after the batch row is updated, and both writes
                // belong to the job's transaction.
                mService.Send("DIST_LOTE_CFDI_GEN", message, jobParams.IdUsuario);

            }
            catch (Exception ex)
            {
                // Wraps failures of the listing, the update or the notification with the batch id;
                // per-voucher PDF errors never reach this point.
                throw new BusinessException("Error al generar el lote de impresión " + jobParams.IdLoteImpresion.ToString(), ex);
            }
        }

#endregion
    }
}
