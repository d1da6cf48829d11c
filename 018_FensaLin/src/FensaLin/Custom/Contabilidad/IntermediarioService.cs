/*
 * Carries out the queued job that emails a fiscal document. ExecuteTask parses the JSON written by
 * ClientService.EnqueueComprobante and calls getComprobante. That method logs in to the server's
 * own HTTP API, finds the document by serie and folio, downloads its XML and a base64 PDF, reads
 * the settings of an SMTP server, and sends both files through System.Net.Mail. The requests must
 * run in this order, because each one needs the sessionID header or the identity returned by an
 * earlier response, and every call blocks on .Result. EnviarMail is a separate sender built on
 * Chilkat, and ComprobantePackInfo carries the serie, folio, XML text and PDF bytes between these
 * steps.
 */
using System;
using System.Text;

using Chilkat;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Miratix.Kernel.Business;
using Miratix.Data;

using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;

namespace FensaLin.Custom.Contabilidad
{
    public class IntermediarioService
    {
        public void ExecuteTask(string parameters)
        {
            JObject jParameters = JObject.Parse(parameters);
            string Serie = jParameters["Serie"].ToString();
            int Folio = 0;
            // TryParse leaves 0 when parsing fails: "15" gives 15, while "abc" gives 0.
            int.TryParse(jParameters["Folio"].ToString(), out Folio);
            int IdServidorSMTP = 0;
            int.TryParse(jParameters["IdServidorSMTP"].ToString(), out IdServidorSMTP);
            string Correo = jParameters["Correo"].ToString();

            // The returned pack is discarded; the job's effect is the email that gets sent.
            getComprobante(Serie, Folio, IdServidorSMTP, Correo);
        }
        

        public ComprobantePackInfo getComprobante(string Serie, int Folio, int IdServidorSMTP, string Correo)
        {
            // ********* OBTENER COMPROBANTE DESDE API ************
            ComprobantePackInfo respuesta = new ComprobantePackInfo();
            respuesta.Serie = Serie;
            respuesta.Folio = Folio;

            var cliente = new HttpClient();
            // La API de Miratix es este mismo servidor: su dirección sale de la configuración (Server:HostingUrl)
            cliente.BaseAddress = new Uri(Miratix.Kernel.Server.HostingUrl.TrimEnd('/') + "/");
            cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            HttpResponseMessage response = cliente.GetAsync("api/kernel/security/usuarios/login?userName=admin&password=PASSWORD_PLACEHOLDER&workstation=").Result;
                
            if (response.IsSuccessStatusCode)
            {
                string resultado = response.Content.ReadAsStringAsync().Result.ToString();
                JObject jresultado = JObject.Parse(resultado);
                // The session id from the login response is added below as the Miratix-sessionID
                // header, so every later request is authenticated with it.
                string sessionID = jresultado["sessionID"].ToString();

                cliente.DefaultRequestHeaders.Add("Miratix-sessionID", sessionID);
                JObject jParametrosSearchJson = new JObject();

                var content = new StringContent(jParametrosSearchJson.ToString(), Encoding.UTF8, "application/json");
                // The serie is appended to the query string exactly as it is received.
                HttpResponseMessage responseSearchSD = cliente.GetAsync("api/contabilidad/comprobantes/get-comprobante-serie-folio?serie="+Serie+"&folio="+Folio.ToString()).Result;
                if (!responseSearchSD.IsSuccessStatusCode)
                {
                    throw new Exception("Problemas al iniciar session: " + String.Format("{0} ({1})", (int)responseSearchSD.StatusCode, responseSearchSD.ReasonPhrase));
                }
                string resultadoSearchSD = responseSearchSD.Content.ReadAsStringAsync().Result.ToString();
                JObject jresultadoSearchSD = JObject.Parse(resultadoSearchSD);
                string identity = jresultadoSearchSD["identity"].ToString();
                // An empty identity means no document matched. In that case no email is sent, and
                // the pack is returned holding only Serie and Folio.
                if (identity != string.Empty)
                {
                    HttpResponseMessage responseXml = cliente.GetAsync("api/contabilidad/comprobantes/xml?idComprobanteFiscal=" + identity).Result;
                    {
                        if (!responseXml.IsSuccessStatusCode)
                        {
                            throw new Exception("Problemas al obtener el XML: " + String.Format("{0} ({1})", (int)responseXml.StatusCode, responseXml.ReasonPhrase));
                        }
                        respuesta.xml = responseXml.Content.ReadAsStringAsync().Result.ToString();
                        // The PDF endpoint takes the same identity, under the parameter name
                        // idComprobanteTit.
                        HttpResponseMessage responsePdf = cliente.GetAsync("api/custom/zalteza/credito/cuentasPorCobrar/generar-impresion?idComprobanteTit=" + identity).Result;
                        if (!responsePdf.IsSuccessStatusCode)
                        {
                            throw new Exception("Problemas al generar el PDF: " + String.Format("{0} ({1})", (int)responsePdf.StatusCode, responsePdf.ReasonPhrase));
                        }
                        if (responsePdf.IsSuccessStatusCode)
                        {
                            // Double quotes are stripped so that a body returned as a JSON string
                            // decodes as plain base64.
                            string resultadoPdfBase64 = responsePdf.Content.ReadAsStringAsync().Result.ToString().Replace("\"", string.Empty);
                            respuesta.pdf = Convert.FromBase64String(resultadoPdfBase64);

                            HttpResponseMessage responseServidorSMTP = cliente.GetAsync("api/kernel/notification/servidores-smtp/get-detail-id?itemID="+IdServidorSMTP).Result;
                            if (!responseServidorSMTP.IsSuccessStatusCode)
                            {
                                throw new Exception("Problemas al obtener los datos del servidor SMTP: " + String.Format("{0} ({1})", (int)responseServidorSMTP.StatusCode, responseServidorSMTP.ReasonPhrase));
                            }
                            string resultadoResponseServidorSMTP = responseServidorSMTP.Content.ReadAsStringAsync().Result.ToString();
                            JObject jresultadoResponseServidorSMTP = JObject.Parse(resultadoResponseServidorSMTP);
                            ServidorSMTPInfo dataServidorSMTP = new ServidorSMTPInfo();
                            dataServidorSMTP.HostName = jresultadoResponseServidorSMTP["hostName"].ToString();
                            dataServidorSMTP.Username = jresultadoResponseServidorSMTP["userName"].ToString();
                            dataServidorSMTP.Password = jresultadoResponseServidorSMTP["password"].ToString();
                            dataServidorSMTP.Port = (int)jresultadoResponseServidorSMTP["port"];
                            dataServidorSMTP.SSL = (bool)jresultadoResponseServidorSMTP["ssl"];

                            string smtpServer = dataServidorSMTP.HostName;
                            int port = dataServidorSMTP.Port;
                            bool ssl = dataServidorSMTP.SSL;
                            // The SMTP user name serves both as the sender address and as the
                            // login credential.
                            string fromAddress = dataServidorSMTP.Username;
                            string fromAddressPassword = dataServidorSMTP.Password;
                            string toAddress = Correo;
                            string subject = "Comprobante CFDI " + respuesta.Serie + " " + respuesta.Folio;
                            string body = "Comprobante CFDI " + respuesta.Serie + " " + respuesta.Folio;
                            
                            using (MailMessage mail = new MailMessage())
                            {
                                mail.From = new MailAddress(fromAddress);
                                mail.To.Add(toAddress);
                                mail.Subject = subject;
                                mail.Body = body;
                                mail.IsBodyHtml = true;
                                // For serie "A" and folio 15, the attachments are named "A 15.pdf"
                                // and "A 15.xml". The XML is attached as UTF-8 bytes.
                                mail.Attachments.Add(new Attachment(new MemoryStream(respuesta.pdf), Serie + " " + Folio.ToString()+".pdf"));
                                mail.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(respuesta.xml)), Serie + " " + Folio.ToString() + ".xml"));
                                // Disposing the MailMessage afterwards also disposes its
                                // attachments and their memory streams.
                                using (SmtpClient client = new SmtpClient(smtpServer, port))
                                {
                                    client.Credentials = new NetworkCredential(fromAddress, fromAddressPassword);
                                    client.EnableSsl = ssl;
                                    client.Send(mail);
                                }
                            }                         
                        }
                        
                    }

                }
            }
            else
            {
                // A failed login throws the status code and reason, for example "401
                // (Unauthorized)".
                throw new Exception(String.Format("{0} ({1})", (int)response.StatusCode, response.ReasonPhrase));
            }
            

            return respuesta;
        }

        /// <summary>
        /// The Chilkat path builds the subject and file names with no space: serie "A" and folio 15
        /// give "A15.xml" and "A15.pdf", with the serie trimmed. The same address is set as both
        /// sender and recipient. The method returns a confirmation text on success and throws with
        /// LastErrorText on failure.
        /// </summary>
        public string EnviarMail(ServidorSMTPInfo ServidorSMTP, string Correo, ComprobantePackInfo ComprobantePack)
        {
            Chilkat.MailMan mailman = new Chilkat.MailMan();
            bool success = true;
            success = mailman.UnlockComponent("CHILKAT_UNLOCK_CODE");
            mailman.SmtpHost = ServidorSMTP.HostName;
            mailman.SmtpUsername = ServidorSMTP.Username;
            mailman.SmtpPassword = ServidorSMTP.Password;
            mailman.SmtpPort = ServidorSMTP.Port;

            Chilkat.Email email = new Email();

            email.Subject = "Factura electronica: "+ComprobantePack.Serie + ComprobantePack.Folio.ToString();
            email.Body = "Envio de factura electronica";
            email.From = Correo;

            email.AddStringAttachment(ComprobantePack.Serie.Trim() + ComprobantePack.Folio.ToString() + ".xml", ComprobantePack.xml);
            email.AddDataAttachment2(ComprobantePack.Serie.Trim() + ComprobantePack.Folio.ToString() + ".pdf", ComprobantePack.pdf,"PDF");

            email.AddTo("", Correo);
            
            success = mailman.SendEmail(email);
            if (success) 
            {
                mailman.CloseSmtpConnection();
                return "La factura "+ComprobantePack.Serie + ComprobantePack.Folio.ToString()+" ha sido enviada exitosamente a través de Mail.";
            } 
            else 
                throw new Exception("Error al enviar el mail de envio de Factura electronica. ERROR: " + mailman.LastErrorText);
        }
    }


    /// <summary>
    /// The JsonProperty attributes let Newtonsoft serialize and set Serie and Folio despite their
    /// internal setters. pdf stays null until it is assigned.
    /// </summary>
    public class ComprobantePackInfo
    {
        [JsonProperty]
        public string Serie { get; internal set; }
        [JsonProperty]
        public int Folio { get; internal set; }
        public string xml { get; set; }
        public byte[] pdf { get; set; }

        public ComprobantePackInfo()
        {
            this.Serie = string.Empty;
            this.xml = string.Empty;
        }
    }
}
