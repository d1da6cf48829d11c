/*
 * Low-level HTTP helper that sends requests to one host and returns the response body as text.
 * Request sends a string body with HttpWebRequest, and SendFormFile sends a multipart form
 * carrying a file through HttpClient. Both attach the same CookieContainer, so cookies received by
 * either method are sent with the next call. Overloads without a host fall back to Host, and the
 * shorter Request overloads also take Method and ContentType from the properties. Transport
 * failures are rethrown as BusinessException.
 */
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lorlerel.Custom
{
    public class Conector
    {
        #region Propiedades
        /// <summary>
        /// Base address that is prepended verbatim to each path, with no separator added.
        /// </summary>
        public string Host { get; set; }
        public string ContentType { get; set; }
        public string Method { get; set; }
        /// <summary>
        /// Created once per connector and shared by every request it sends.
        /// </summary>
        internal CookieContainer Cookies { get; set; }
        #endregion Propiedades

        #region Constructores
        public Conector(string host)
        {
            Host = host;
            Method = "POST";
            ContentType = "application/json; charset=utf-8";
            Cookies = new CookieContainer();
        }
        #endregion Constructores

        #region Metodos
        public string Request(string path, string methodPath, string data)
        {
            return Request(Host, path, methodPath, data, Method, ContentType);
        }
        public string Request(string path, string methodPath, string data, string method)
        {
            return Request(Host, path, methodPath, data, method, ContentType);
        }
        public string Request(string path, string methodPath, string data, string method, string contentType)
        {
            return Request(Host, path, methodPath, data, method, contentType);
        }
        public string Request(string host, string path, string methodPath, string data, string method, string contenType)
        {
            try
            {
                // The body is encoded as UTF-8. Callers pass
                // string.Empty, not null, when there is no body, since null throws.
                byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(data);

                // Plain concatenation: host H, path '/App/AjaxServices.aspx' and methodPath
                // '/SetCompany' give 'H/App/AjaxServices.aspx/SetCompany'. An empty methodPath
                // adds nothing.
                string requestUrl = host + path + methodPath;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
                request.Method = method;
                request.ContentType = contenType;
                request.CookieContainer = Cookies;
                // Set from the byte count, not the string length, because UTF-8 can use several
                // bytes per character: 'ñ' is one char but two bytes.
                request.ContentLength = dataBytes.Length;

                // The request stream is always opened, even for an empty body. HttpWebRequest
                // refuses this for GET, so the method must be one that allows a body.
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(dataBytes, 0, dataBytes.Length);
                }

                // GetResponse throws WebException for error statuses such as 404 or 500, so those
                // end in the catch below and return no body.
                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                {
                    string res = reader.ReadToEnd();
                    return res;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including non-network ones such as a malformed URL, gets this
                // message, with the cause kept as InnerException.
                throw new BusinessException("Connection refused to server", ex);
            }
        }
        public string SendFormFile(string path, string fileName, byte[] fileContent)
        {
            return SendFormFile(Host, path, fileName, fileContent, null);
        }
        public string SendFormFile(string path, string fileName, byte[] fileContent, Dictionary<string, string> formData)
        {
            return SendFormFile(Host, path, fileName, fileContent, formData);
        }
        public string SendFormFile(string host, string path, string fileName, byte[] fileContent, Dictionary<string, string> formData)
        {
            // A GUID without dashes is 32 hex digits. Padding it to 65 puts 33 dashes in front of
            // the hex.
            string boundary = Guid.NewGuid().ToString().Replace("-", string.Empty).PadLeft(65, '-');

            string requestUrl = host + path;
            // Built outside the try, so a malformed host + path throws UriFormatException directly
            // instead of a BusinessException.
            Uri requestUri = new Uri(requestUrl);

            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, requestUri);
            // Keeps the client from sending an Expect: 100-continue header and waiting for the
            // server's interim reply before the body.
            requestMessage.Headers.ExpectContinue = false;

            MultipartFormDataContent multiPartContent = new MultipartFormDataContent(boundary);
            ByteArrayContent byteArrayContent = new ByteArrayContent(fileContent);

            // The file part gets a Content-Type header that names the same multipart boundary.
            byteArrayContent.Headers.Add("Content-Type", "multipart/form-data; boundary=" + boundary);
            // The part's form name and its file name are both fileName.
            multiPartContent.Add(byteArrayContent, fileName, fileName);

            if (formData != null)
            {
                // Each pair becomes a text part named by its key, added after the file part in the
                // dictionary's enumeration order.
                foreach (var item in formData)
                {
                    StringContent sc = new StringContent(item.Value);
                    multiPartContent.Add(sc, item.Key);
                }
            }
            requestMessage.Content = multiPartContent;

            // Using the connector's cookie container sends cookies gathered by Request, such as
            // those from the login call, with the upload.
            HttpClientHandler handler = new HttpClientHandler { CookieContainer = Cookies };
            HttpClient client = new HttpClient(handler) { BaseAddress = requestUri };

            try
            {
                Task<HttpResponseMessage> tsk = client.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, CancellationToken.None);
                // Blocks on the task. A failure surfaces as AggregateException and is wrapped
                // below.
                HttpResponseMessage responseMessage = tsk.Result;
                System.Net.HttpStatusCode statusCode = responseMessage.StatusCode;
                HttpContent responseContent = responseMessage.Content;

                // The HTTP status is not checked: a body is returned for error responses too, so
                // callers must inspect its JSON.
                if (responseContent != null)
                {
                    Task<string> tsk2 = responseContent.ReadAsStringAsync();
                    return tsk2.Result;
                }
                else
                {
                    throw new BusinessException("Request not successful");
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Connection refused to server", ex);

            }

        }


        #endregion Metodos
    }
}
