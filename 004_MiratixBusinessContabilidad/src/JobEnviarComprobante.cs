/*
 * Emails a stored fiscal voucher as XML and PDF attachments to the address given in a queued job's
 * parameters, then records a follow-up task through a stored procedure. Execute copies the
 * connection, transaction and session into fields before ExecuteEnviar runs, because every service
 * that ExecuteEnviar creates is built from them. The mail goes through the sender configured on
 * the voucher's company. When the company has no sender, nothing is sent and only a warning is
 * logged. Enqueue is not supported for this job.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using Miratix.Kernel.Tracing;
using Miratix.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using Chilkat;

namespace Miratix.Business.Contabilidad
{
    public class JobEnviarComprobante : IQueueable
    {
        /// <summary>
        /// Assigned only in Execute, so ExecuteEnviar must never run before it; all services then
        /// share this session ID, connection and transaction.
        /// </summary>
        SessionInfo Session;
        IDbConnection Connection;
        IDbTransaction Transaction;

        /// <summary>
        /// Always throws; this job can only be run through Execute.
        /// </summary>
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            Connection = connection;
            Transaction = transaction;
            Session = job.Session;

            ExecuteEnviar(job);
        }

        void ExecuteEnviar(Job job)
        {
            var jservice = new JobService(Session.SessionID, Connection, Transaction);

            // job.Parameters is a JSON string whose Correo, IdComprobanteFiscal and Mensaje keys
            // map onto the nested Parameters class.
            Parameters parameters = JsonConvert.DeserializeObject<Parameters>(job.Parameters);

            var cbfService = new ComprobanteFiscalService(Session.SessionID, Connection, Transaction);

            ComprobanteFiscalInfo cbf = cbfService.GetDetail(parameters.IdComprobanteFiscal);

            var empService = new EmpresaService(Session.SessionID, Connection, Transaction);
            EmpresaInfo empresa = empService.GetDetailFromCache(cbf.IdEmpresa);

            // A sender id of zero or less means none is configured, so the else branch only logs a
            // warning and the job ends without error.
            if (empresa.IdRemitenteComprobantes > 0)
            {
                var rService = new RemitenteMailService(Session.SessionID, Connection, Transaction);
                var rMail = new RemitenteMailInfo();
                // GetDetail fills rMail in place instead of returning a value, so rMail must be
                // created first.
                rService.GetDetail(empresa.IdRemitenteComprobantes, rMail);

                Email message = new Email();

                // The Chilkat AddTo call takes an empty display name and returns false on failure,
                // with the reason in LastErrorText.
                bool result = message.AddTo(string.Empty, parameters.Correo);

                if (!result)
                    throw new BusinessException("Error al establecer el destinatario de correo. " + message.LastErrorText);

                // Serie is trimmed and Folio appended directly, so Serie " A " with Folio 123
                // gives "Comprobante Fiscal A123".
                message.Subject = "Comprobante Fiscal " + cbf.Serie.Trim() + cbf.Folio;
                message.Body = parameters.Mensaje;

                string xml = cbf.ContenidoXML;
                // The stored XML may lack a declaration; one is prepended only when none is
                // present, so an existing declaration is kept as it is.
                if (!xml.StartsWith("<?xml", StringComparison.Ordinal))
                    xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml;

                // The PDF is generated from the voucher id each time a mail is sent.
                byte[] buffer = cbfService.GenerarPdf(parameters.IdComprobanteFiscal);

                // Both attachments share the base name, e.g. A123.xml and A123.pdf for Serie "A"
                // and Folio 123.
                message.AddStringAttachment(cbf.Serie.Trim() + cbf.Folio + ".xml", xml);
                message.AddDataAttachment2(cbf.Serie.Trim() + cbf.Folio + ".pdf", buffer, "PDF");

                // A send failure propagates as a BusinessException, so the follow-up task below
                // is only inserted once the mail went out.
                try
                {
                    rService.SendMail(rMail, message);
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al enviar el correo", ex);
                }

                // Like the send, a failure here propagates as a BusinessException, failing the
                // job.
                try
                {
                    //Guardar la informacion en una tarea
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    // Serie is stored untrimmed here and in @Reference, unlike in the subject and
                    // file names.
                    data.Add("Serie", cbf.Serie);
                    data.Add("Folio", cbf.Folio);
                    data.Add("IdServidorSMTP", rMail.IdServidorSMTP);
                    data.Add("Correo", parameters.Correo);

                    StoredProcedure sp = new StoredProcedure("dbo", "JobClientsServiceINS", Connection, Transaction);
                    // For Serie A and Folio 123 the reference is "A_123_" followed by the
                    // recipient address.
                    sp.Parameters.Add("@Reference", DbType.String).Value = cbf.Serie + "_" + cbf.Folio + "_" + parameters.Correo;
                    // These two strings name the assembly and class that the inserted task
                    // targets; @Parameters carries the data dictionary serialized as JSON.
                    sp.Parameters.Add("@Assembly", DbType.String).Value = "FensaLin.Custom";
                    sp.Parameters.Add("@ClassName", DbType.String).Value = "FensaLin.Custom.Contabilidad.IntermediarioService";
                    sp.Parameters.Add("@Parameters", DbType.String).Value = JsonConvert.SerializeObject(data);

                    sp.Execute();
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al guardar la tarea", ex);
                }
            }
            else
            {
                // The warning names the company through its EmpresaBase record.
                EventLog.WriteEntry("La empresa [" + empresa.EmpresaBase.Nombre + "] no tiene configurado un remitente de correo para el envío de comprobantes.", EventLogType.Warning);
            }
        } 

        /// <summary>
        /// Target type for deserializing job.Parameters; the voucher id is a string, not a number.
        /// </summary>
        public class Parameters
        {
            public string Correo { get; set; }
            public string IdComprobanteFiscal { get; set; }
            public string Mensaje { get; set; }
        }
    }
}
