/*
 * Emails a client an invitation to confirm their registration on the client portal, and runs as a
 * queued job. Execute saves the job's connection, transaction and session in fields. ExecuteEnviar
 * then reads the job's JSON parameters and loads the client and the client's company. If the
 * company has a portal sender, it builds an HTML message with a registration link and passes it to
 * the sender service; otherwise it only writes an informational event log entry. Every service
 * shares the same session, connection and transaction.
 */
using System;
using System.Net.Mail;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Miratix.Kernel.Queue;
using Miratix.Kernel.General;
using Miratix.Kernel.Tracing;
using Chilkat;
using Miratix.Kernel;
using Newtonsoft.Json;

namespace Miratix.Business.Ventas
{
    public class JobEnviarRegistroPortal : IQueueable
    {
        #region Parameters

        /// <summary>
        /// The job's JSON Parameters string is deserialized into this shape, so its keys map onto
        /// these properties.
        /// </summary>
        public class Parameters
        {
            public int IdCliente { get; set; }

            public string Mensaje { get; set; }
        }

        #endregion

        #region Members

        private SessionInfo Session;

        private System.Data.IDbConnection Connection;
        private System.Data.IDbTransaction Transaction;

        #endregion

        #region IQueueable Members
        
        /// <summary>
        /// These fields must be set before ExecuteEnviar runs, because it reads them to build every
        /// service.
        /// </summary>
        public void Execute(Job job, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            Connection = connection;
            Transaction = transaction;

            Session = job.Session;

            ExecuteEnviar(job);
        }
        
        private void ExecuteEnviar(Job job)
        {
            JobService jobService = new JobService(Session.SessionID, Connection, Transaction);
            Parameters jobParameters = JsonConvert.DeserializeObject<Parameters>(job.Parameters);

			ClienteService clienteService = new ClienteService(Session.SessionID, Connection, Transaction);
			ClienteInfo cliente = clienteService.GetDetailFromCache(jobParameters.IdCliente);
			
			EmpresaService empresaService = new EmpresaService(Session.SessionID, Connection, Transaction);
			EmpresaInfo miEmpresa = empresaService.GetDetailFromCache(cliente.IdCompany);

			// A sender id of zero or less means no sender is configured, and the job then ends
			// without sending and without throwing.
			if(miEmpresa.IdRemitentePortal > 0){
				RemitenteMailService remitenteService = new RemitenteMailService(Session.SessionID, Connection, Transaction);
	            RemitenteMailInfo remitente = new RemitenteMailInfo();
	            remitenteService.GetDetail(miEmpresa.IdRemitentePortal, remitente, false);
	            
	            Chilkat.Email email = new Chilkat.Email();
	            email.Charset = "unicode";

	            // AddTo returns false on failure, and LastErrorText carries Chilkat's reason into
	            // the exception.
	            if (!email.AddTo(string.Empty, cliente.Correo))
	                throw new BusinessException("Error al establecer el destinatario de correo. " + email.LastErrorText);
	
                email.Subject = "Confirmar registro a portal de clientes de: " + miEmpresa.EmpresaBase.Nombre;

                var link = CreateRegisterLink(jobParameters.IdCliente);

				var cuerpo = "<html><body><p>" + jobParameters.Mensaje + "</p><br>" + link + "</body></html>";
                email.SetHtmlBody(cuerpo);

	            remitenteService.SendMail(remitente, email);
			}
			else{
				EventLog.WriteEntry("La empresa [" + miEmpresa.EmpresaBase.Nombre + "] no tiene configurado un remitente de correo para el envío de invitaciones de registro.", EventLogType.Information);
			}
        }

		private string CreateRegisterLink(int idCliente)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<a href=\"");
		
			// The path is /clientes/registro/{idCliente}/{expiry}, where expiry is the current
			// time plus seven days in Unix milliseconds, so client 42 gives /clientes/registro/42/
			// followed by that number.
			sb.Append(Kernel.Server.HostingUrl +  "/clientes/registro/" + idCliente + "/" + DateTimeOffset.Now.AddDays(7).ToUnixTimeMilliseconds());
		
			sb.Append("\">");
			
			sb.Append("Click aquí para confirmar su registro");
			
			sb.Append("</a>");

			return sb.ToString();
		}

        /// <summary>
        /// This always throws, so the job can run from the queue but cannot be scheduled through
        /// Enqueue.
        /// </summary>
        public void Enqueue(ScheduleInfo schedule, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction = null)
        {
            throw new System.NotSupportedException();
        }
        #endregion

    } //class

} //namespace
