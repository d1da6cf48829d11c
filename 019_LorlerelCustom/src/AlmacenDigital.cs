/*
 * Client for a remote digital store web application: it logs in, selects a company, uploads
 * emitted and received XML vouchers, and polls upload progress and results. Every call goes
 * through one Conector, whose shared cookie container sends any cookies set by the Login response
 * with later requests, so Login and SetCompania are expected to run before uploads and queries.
 * JSON calls post to /App/AjaxServices.aspx plus a method path and read the reply's "d" property.
 * Uploads post multipart forms to .ashx handlers and read ObError and Result. Every failure,
 * including server-reported errors, reaches the caller as a BusinessException naming the host.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Lorlerel.Custom
{
    /// <summary>
    /// Implements IAlmacen. PolizaComprobanteFacade loads this class by assembly and class name
    /// when no other is given.
    /// </summary>
    public class AlmacenDigital : IAlmacen
    {
        #region Propiedades
        /// <summary>
        /// Stays null until a host is supplied through the host constructor or LoadHost. Every
        /// method dereferences it, including inside its catch block.
        /// </summary>
        public Conector Connector { get; internal set; }
        public CompaniaInfo Compania{ get; set; }
        #endregion Propiedades

        #region Constructores
        /// <summary>
        /// Leaves Connector null, so LoadHost must run before any other method.
        /// </summary>
        public AlmacenDigital()
        {

        }
        public AlmacenDigital(string host)
        {
            Connector = new Conector(host);
        }
        #endregion Constructores

        #region Metodos

        /// <summary>
        /// Replacing the connector also replaces its cookie container, so cookies from an earlier
        /// Login are no longer sent.
        /// </summary>
        public void LoadHost(string host)
        {
            Connector = new Conector(host);
        }
        public void Login(string userName, string passwd)
        {
            try
            {
                // Both fields are URL-encoded so that '&' or '=' in a value cannot split the form
                // body; for example, 'a&b' is sent as 'a%26b'.
                string data = "txtUsername=" + WebUtility.UrlEncode(userName) + "&txtPassword=" + WebUtility.UrlEncode(passwd);
                // No method path is appended and the response body is ignored, so success only
                // means that the HTTP call did not fail.
                Connector.Request("/App/Login.aspx", string.Empty, data, "POST", "application/x-www-form-urlencoded");

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar login al host " + Connector.Host, ex);
            }
        }
        public List<CompaniaInfo> GetCompanias()
        {
            try
            {
                // Posts an empty JSON body to host + '/App/AjaxServices.aspx/GetCompanies'.
                string response = Connector.Request("/App/AjaxServices.aspx", "/GetCompanies", string.Empty, "POST", "application/json; charset=utf-8");
                JObject data = JObject.Parse(response);
                // The company list sits inside the reply's "d" property. A reply without "d" makes
                // the indexer return null, and the resulting exception surfaces as the
                // BusinessException below.
                return JsonConvert.DeserializeObject<List<CompaniaInfo>>(data["d"].ToString());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar las companias " + Connector.Host, ex);
            }
        }
        public void SetCompania(string companiaGuid)
        {
            try
            {
                JObject requestSetCompany = new JObject();
                // The GUID is sent as the companyGuid property of a JSON object, e.g.
                // {"companyGuid": "..."}.
                requestSetCompany["companyGuid"] = companiaGuid;
                string serializado = requestSetCompany.ToString();

                Connector.Request("/App/AjaxServices.aspx", "/SetCompany", serializado, "POST", "application/json; charset=utf-8");
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al seleccionar la compania " + Connector.Host, ex);
            }
        }
        public string CargarEmitido(string fileName, byte[] fileContent)
        {
            try
            {
                // The '.xml' extension is appended here, so callers pass the bare name: 'F123' is
                // uploaded as 'F123.xml'.
                string response = Connector.SendFormFile("/App/FileHandlerIssued.ashx", fileName + ".xml", fileContent);
                JObject data = JObject.Parse(response);
                
                    // A non-empty ObError is a rejection reported by the server. The exception
                    // thrown here is caught by the catch below and wrapped again, so callers see
                    // the host message with this one as InnerException.
                    if (data["ObError"] != null && data["ObError"].ToString() != string.Empty)
                {
                    throw new BusinessException("Error al cargar el documento emitido " + data["ObError"].ToString());
                }

                // Result is returned as text. A reply without Result throws and is wrapped in the
                // same way.
                return data["Result"].ToString();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el comprobante emitido " + Connector.Host, ex);
            }
        }
        public string CargarRecibido(string fileName, byte[] fileContent)
        {
            // Sends the four form fields as empty strings, so the form always carries all of them.
            return CargarRecibido(fileName,fileContent,  string.Empty, string.Empty, string.Empty, string.Empty);
        }
        public string CargarRecibido(string fileName, byte[] fileContent, string responsable, string proceso, string referencia, string observaciones)
        {
            try
            {
                // These four fields follow the file part in the multipart body.
                Dictionary<string, string> formData = new Dictionary<string, string>();
                formData.Add("Responsable", responsable);
                formData.Add("Proceso", proceso);
                formData.Add("Referencia", referencia);
                formData.Add("Observaciones", observaciones);

                // Unlike CargarEmitido, this call targets FileHandler.ashx and adds the form
                // fields.
                string response = Connector.SendFormFile("/App/FileHandler.ashx", fileName + ".xml", fileContent, formData);
                JObject data = JObject.Parse(response);

                if (data["ObError"] != null && data["ObError"].ToString() != string.Empty)
                {
                    throw new BusinessException("Error al cargar el documento recibido " + data["ObError"].ToString());
                }

                return data["Result"].ToString();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el comprobante emitido " + Connector.Host, ex);
            }
        }
        public decimal ProgesoCarga(string guidQueue)
        {
            try
            {
                JObject requestFileUploadProgress = new JObject();
                requestFileUploadProgress["guidQueue"] = guidQueue;
                string serializado = requestFileUploadProgress.ToString();

                // guidQueue identifies the upload being polled and is sent as {"guidQueue": ...}.
                string response = Connector.Request("/App/AjaxServices.aspx", "/FileUploadProgress", serializado, "POST", "application/json; charset=utf-8");
                JObject respuesta = JObject.Parse(response);

                if (respuesta["d"] != null)
                {
                    // "d" holds a JSON string, not an object, so it is parsed a second time to
                    // reach ObError and Result.
                    JObject data = JObject.Parse(respuesta["d"].ToString());
                    if (data["ObError"].ToString() != string.Empty)
                    {
                        throw new BusinessException(data["ObError"].ToString());
                    }
                    else
                    {
                        // Percentage is parsed with the current culture's number format; for
                        // example, '42.5' gives 42.5 where '.' is the decimal separator.
                        return decimal.Parse(data["Result"]["Percentage"].ToString());
                    }
                }
                // Reached only when "d" is missing. The raw reply is kept in the message, and the
                // catch below wraps it.
                throw new Exception("Error al consultar el progreso de carga.\r\n" + response);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el progreso de carga " + Connector.Host, ex);
            }
        }
        public ResultadoInfo ResultadoCarga(string guidQueue)
        {
            try
            {
                JObject requestFileUploadProgress = new JObject();
                requestFileUploadProgress["guidQueue"] = guidQueue;
                string serializado = requestFileUploadProgress.ToString();

                // Same request shape as ProgesoCarga, sent to GetResponseMessageQueue.
                string respuesta = Connector.Request("/App/AjaxServices.aspx", "/GetResponseMessageQueue", serializado, "POST", "application/json; charset=utf-8");
                JObject rsJSON = JObject.Parse(respuesta);

                if (rsJSON["d"] != null)
                {
                    JObject data = JObject.Parse(rsJSON["d"].ToString());
                    // Only the first entry of the Result array is read, and that entry's own
                    // Result property is another JSON string.
                    string data_result = data["Result"][0]["Result"].ToString();

                    return JsonConvert.DeserializeObject<ResultadoInfo>(data_result);
                }

                throw new Exception("Error al consultar el resultado de carga.\r\n" + respuesta);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el resultado de carga " + Connector.Host, ex);
            }
        }
        #endregion Metodos

    }
}
