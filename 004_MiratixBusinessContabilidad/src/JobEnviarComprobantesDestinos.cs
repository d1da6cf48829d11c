/*
 * Sends one fiscal comprobante to one configured destination as a queued job. Execute keeps the
 * job's connection, transaction and session in fields, and every later step uses them.
 * ExecuteEnviar reads the job's JSON parameters and loads the comprobante. It then finds the
 * destination row in a table of destinations cached for 12 hours. Based on the row's MetodoEnvio,
 * it writes an XML file, uploads by FTP, posts to a SOAP service or sends an e-mail. Any failure
 * surfaces as a BusinessException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IO.Compression;

namespace Miratix.Business.Contabilidad
{
    using Miratix.Business.Contabilidad.ServicioDalvolio;
    using Miratix.Kernel;
    using Miratix.Kernel.Security;
    using Miratix.Kernel.Business;
    using Miratix.Data;
    using Miratix.Kernel.Queue;
    using Miratix.Kernel.General;

    /// <summary>
    /// Queue job that is only executed, never scheduled through Enqueue, which throws.
    /// </summary>
    public class JobEnviarComprobantesDestinos : IQueueable
    {
        /// <summary>
        /// Set by Execute, so Execute must run before any method that reads these fields.
        /// </summary>
        private SessionInfo Session;
        IDbConnection Connection;
        IDbTransaction Transaction;
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            Connection = connection;
            Transaction = transaction;
            Session = job.Session;
            ExecuteEnviar(job);
        }

        private DataTable CargarDestinos()
        {
            string CacheKey = "COMPROBANTES_DESTINOS";
            DataTable dtDestinos = null;
            if (Server.Cache.Contains(CacheKey))
            {
                dtDestinos = (DataTable)Server.Cache[CacheKey];
            }
            else
            {                
                FunctionSQL fn = new FunctionSQL("Accounting", "ComprobantesDestinosList", Connection, Transaction);
                fn.Parameters.Add("@IdEmpresa", DbType.Int32).Value = 0;
                dtDestinos = fn.GetTable();
                // The entry lives 12 hours; until then every job reuses this same DataTable
                // instance.
                Server.Cache.Add(CacheKey, dtDestinos, TimeSpan.FromHours(12));
            }

            return dtDestinos;
        }

        /// <summary>
        /// Unknown destination ids and unknown MetodoEnvio codes end the job without sending
        /// anything and without an error.
        /// </summary>
        private void ExecuteEnviar(Job job)
        {
            JobService jobSrv = new JobService(Session.SessionID, Connection, Transaction);
            // job.Parameters must be JSON with IdComprobanteDestino (number) and IdComprobante
            // (string), as declared in the nested Parameters class.
            Parameters param = Newtonsoft.Json.JsonConvert.DeserializeObject<Parameters>(job.Parameters);

            ComprobanteFiscalService comSrv = new ComprobanteFiscalService(Session.SessionID, Connection, Transaction);
            ComprobanteFiscalInfo comInfo = comSrv.GetDetail(param.IdComprobante);

            DataTable dtDestinos = CargarDestinos();

            // The row filter is built by concatenation. For example, IdComprobanteDestino 7 gives
            // "IdComprobanteDestino=7", which keeps only that destination's rows.
            DataView dv = new DataView(dtDestinos, "IdComprobanteDestino=" + param.IdComprobanteDestino,
                string.Empty, DataViewRowState.CurrentRows);

            if (dv.Count > 0)
            {
                // A is a file, F is FTP, W is a web service and M is e-mail. Only the first
                // matching row is used.
                switch (dv[0]["MetodoEnvio"].ToString())
                {
                    case "A": //ARCHIVO                        
                        try
                        {
                            XmlDocument DocDest = new XmlDocument();
                            
                            // With an addenda, the XML is loaded here only when the addenda's Code
                            // equals the literal below, after making sure it starts with an XML
                            // declaration. Comprobantes without an addenda are loaded as stored.
                            if (comInfo.IdAddenda > 0)
                            {
                                AddendaService serAdenda = new AddendaService(job.Session.SessionID, Connection, Transaction);
                                AddendaInfo Adenda = serAdenda.GetDetailFromCache(comInfo.IdAddenda);
                                if (Adenda.Code == "WALMART")
                                {
                                    string xmlText = string.Empty;
                                    // Puts a UTF-8 XML declaration in front when the stored text
                                    // does not already start with an XML declaration.
                                    if(!comInfo.ContenidoXML.StartsWith("<?xml", StringComparison.Ordinal))
                                        xmlText = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + comInfo.ContenidoXML;
                                    else
                                        xmlText = comInfo.ContenidoXML;
                                    DocDest.LoadXml(xmlText);
                                }
                            }
                            else
                            {
                                DocDest.LoadXml(comInfo.ContenidoXML);
                            }

                            // The file name joins Address, a backslash, Serie and Folio. For
                            // example, Address D:\out, Serie A and Folio 15 give D:\out\A15.xml.
                            DocDest.Save(dv[0]["Address"].ToString() + "\\" + comInfo.Serie + comInfo.Folio + ".xml");
                        }
                        catch (Exception x)
                        {
                            // Wraps any load or save error with the full target path and the
                            // original message.
                            throw new BusinessException("Error al crear archivo " + dv[0]["Address"].ToString() + "\\" + comInfo.Serie + comInfo.Folio + ".xml\r\n" + x.Message);
                        }
                        break;
                    case "F": //FTP
                        EnviarFTP(comInfo.Serie, comInfo.Folio, comInfo.ContenidoXML, dv[0]["Address"].ToString(), 
                            dv[0]["Folder"].ToString(), dv[0]["UserName"].ToString(), dv[0]["Password"].ToString());
                        break;
                    case "W": //WEB  webservice
                        // The endpoint address comes from the destination row, and the binding is
                        // a plain BasicHttpBinding.
                        wseDocReciboSoapClient client = new wseDocReciboSoapClient(new BasicHttpBinding(), new EndpointAddress(dv[0]["Address"].ToString()));

                        string recibir = client.RecibeCFD(comInfo.ContenidoXML);

                        XmlDocument xmlRecibir = new XmlDocument(); ;
                        xmlRecibir.LoadXml(recibir);

                        XmlNode rechazo = xmlRecibir.SelectSingleNode("/AckErrorApplication");
                        // The reply is expected to have a root AckErrorApplication element. A
                        // documentStatus of REJECT becomes a BusinessException carrying the
                        // service's errorDescription text; any other status counts as success.
                        if (rechazo.Attributes["documentStatus"].Value == "REJECT")
                        {
                            XmlNode msgError = xmlRecibir.SelectSingleNode("/AckErrorApplication/messageError/errorDescription/text");

                            throw new BusinessException("Error al enviar la factura " + comInfo.Serie + comInfo.Folio
                                + " a través del web service de " + comInfo.Contribuyente.CodigoNombre + ". ERROR: "
                                + msgError.InnerText);
                        }
                        break;
                    case "M": //E-Mail
                        // The destination Address serves as the mail recipient.
                        EnviarMail(dv[0]["Address"].ToString(), comInfo);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the SMTP settings through a chain of lookups: the comprobante's company gives the
        /// sender id (IdRemitenteComprobantes), the sender gives the SMTP server id, and that
        /// server gives host, user, password and port.
        /// </summary>
        public string EnviarMail(string Correo, ComprobanteFiscalInfo comprobante)
        {
            
            EmpresaService empSrv = new EmpresaService(Session.SessionID, Connection, Transaction);
            EmpresaInfo empInfo = new EmpresaInfo();
            empSrv.GetDetail(comprobante.IdEmpresa, empInfo, false);

            RemitenteMailService remitenteSrv = new RemitenteMailService(Session.SessionID, Connection, Transaction);
            RemitenteMailInfo remitenteInfo = new RemitenteMailInfo();
            remitenteSrv.GetDetail(empInfo.IdRemitenteComprobantes, remitenteInfo, false);

            ServidorSMTPService servidorSMTPSrv = new ServidorSMTPService(Session.SessionID, Connection, Transaction);
            ServidorSMTPInfo servidorInfo = new ServidorSMTPInfo();
            servidorSMTPSrv.GetDetail(remitenteInfo.IdServidorSMTP, servidorInfo, false);


            Chilkat.MailMan chilkat = new Chilkat.MailMan();
            bool success = true;

            success = chilkat.UnlockComponent("CHILKAT_MAIL_UNLOCK_CODE");
            chilkat.SmtpHost = servidorInfo.HostName;
            chilkat.SmtpUsername = servidorInfo.UserName;
            chilkat.SmtpPassword = servidorInfo.Password;
            chilkat.SmtpPort = servidorInfo.Port;

            Chilkat.Email email = new Chilkat.Email();
            email.Subject = "Factura electronica: " + comprobante.Serie + comprobante.Folio;
            email.Body = "Envio de factura electronica";
            // Both From and To are set to the destination address passed in as Correo.
            email.From = Correo;

            // The attachment name trims Serie and Folio. For example, " A " and 15 give "A15.xml",
            // with the XML text as content.
            email.AddStringAttachment(comprobante.Serie.Trim() + comprobante.Folio.ToString().Trim() + ".xml", comprobante.ContenidoXML);
            email.AddTo("", Correo);

            // A failed send throws with Chilkat's LastErrorText. The SMTP connection is closed
            // only on success.
            success = chilkat.SendEmail(email);
            if (success != true)
            {
                throw new BusinessException("Error al enviar el mail de envio de Factura electronica. ERROR: " + chilkat.LastErrorText);
            }
            else
            {
                chilkat.CloseSmtpConnection();
                return "La factura " + comprobante.Serie + comprobante.Folio + " ha sido enviada exitosamente a través de Mail.";
            }
        }


        /// <summary>
        /// Uploads the invoice text as Serie+Folio.xml. Connected FTP clients are cached for 2
        /// hours per host address, user and folder.
        /// </summary>
        private string EnviarFTP(string Serie, long Folio, string Factura, string Direccion, string folder, string userName, string Password)
        {
            // A new client is created on each call, but it is used only when no cached client
            // exists for this destination.
            Chilkat.Ftp2 ftp = new Chilkat.Ftp2();
            bool success = true;

            // The cache key holds the host, user and folder, so each destination keeps its own
            // login and remote folder.
            string CacheKey = "FTPService" + Direccion + "|" + userName + "|" + folder;
            if (!Server.Cache.Contains(CacheKey))
            {
                success = ftp.UnlockComponent("CHILKAT_FTP_UNLOCK_CODE");

                // Conectarse a FTP en Chilkat
                ftp.Hostname = Direccion;
                ftp.Username = userName;
                ftp.Password = Password;

                // Passive mode is on and EPSV is off for the data connection.
                ftp.Passive = true;
                ftp.UseEpsv = false;

                //  Connect to the FTP server.
                success = ftp.Connect();
                if (success != true) throw new BusinessException("Error al conectarse al servidor ftp " + Direccion + " con el usuario: " + userName + "\r\n" + ftp.LastErrorText);

                //  Change to the remote directory where the file will be uploaded.
                if (folder.Trim() != string.Empty)
                {
                    success = ftp.ChangeRemoteDir(folder);
                    if (success != true) throw new BusinessException("Error al abrir el directirio " + folder);
                }

                // Cached only after connecting and changing folder have succeeded, so a failed
                // setup is retried from scratch on the next call. The password is not part of the
                // key, so a cached client keeps the login it was created with.
                Server.Cache.Add(CacheKey, ftp, TimeSpan.FromHours(2));
            }
            else
            {
                // A cached client that has dropped is reconnected and re-enters the remote folder.
                ftp = (Chilkat.Ftp2)Server.Cache[CacheKey];
                if (!ftp.IsConnected)
                {
                    success = ftp.Connect();
                    if (success != true) throw new BusinessException("Error al conectarse al servidor ftp " + Direccion + " con el usuario: " + userName + "\r\n" + ftp.LastErrorText);
                    if (folder.Trim() != string.Empty)
                    {
                        success = ftp.ChangeRemoteDir(folder);
                        if (success != true) throw new BusinessException("Error al abrir el directirio " + folder);
                    }
                }
            }

            // The remote name is Serie followed by Folio, untrimmed. For example, "A" and 15 give
            // A15.xml, uploaded as UTF-8 text.
            success = ftp.PutFileFromTextData(Serie + Folio + ".xml", Factura, "utf-8");
            if (success)
                return "La factura " + Serie + Folio + " ha sido enviada exitosamente a través de FTP.";
            else
                throw new BusinessException("Error al escribir archivo " + Serie + Folio + ".xml en sel servidor ftp. " + ftp.LastErrorText);
        }

        /// <summary>
        /// Scheduling this job through Enqueue is not implemented and always throws.
        /// </summary>
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new Exception("Method not implemented");
        }

        /// <summary>
        /// Target type for the job's JSON parameters; the property names must match the JSON keys.
        /// </summary>
        public class Parameters
        {
            public int IdComprobanteDestino { get; set; }
            public string IdComprobante { get; set; }
        }
    }
}
