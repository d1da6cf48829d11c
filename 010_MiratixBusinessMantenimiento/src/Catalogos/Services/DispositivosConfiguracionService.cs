/*
 * Reads classification rows for an application through the database function
 * fxObtenerClasificacionesPorIdGrupoSEL and, for notification, turns those rows into device
 * entries that it posts as JSON to a push endpoint. Both methods run their queries on the caller's
 * connection and transaction and never open or close it themselves. Errors in either method are
 * rethrown as BusinessException with the original exception kept as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using Miratix.Kernel.Business;
using Miratix.Data;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento.Catalogos.Services
{
    public class DispositivosConfiguracionService
    {
        public DataTable DispositivosConfiguracionGET(string aplicacion, IDbConnection Connection, IDbTransaction Transaction)
        {
            DataTable Result;

            try
            {
                FunctionSQL spSelect = new FunctionSQL("dbo", "fxObtenerClasificacionesPorIdGrupoSEL", Connection, Transaction);

                spSelect.Parameters.Add("@aplicacion", DbType.String).Value = aplicacion;

                Result = spSelect.GetTable();
            }
            catch (Exception Ex)
            {
                // Any failure in building or running the query surfaces as this one exception
                // type, with the cause kept inside.
                throw new BusinessException("Error al obtener las configuraciones.", Ex);
            }

            return Result;
        }

        public bool EnviaNotificacion(string aplicacion, IDbConnection Connection, IDbTransaction Transaction)
        {
            var serverKey = string.Empty;
            var senderId = string.Empty;
            var firebasesv = "<FCM_TARGET_TOKEN>";

            try
            {

                // String == is ordinal and case-sensitive, so "Preventa" falls through to the last
                // branch.
                if (aplicacion == "preventa")
                {
                    serverKey = "<FCM_SERVER_KEY_PREVENTA>";
                    senderId = "<FCM_SENDER_ID_PREVENTA>";
                }

                else if (aplicacion == "reparto")
                {
                    serverKey = "<FCM_SERVER_KEY_REPARTO>";
                    senderId = "<FCM_SENDER_ID_REPARTO>";
                }
                else
                {
                    serverKey = "<FCM_SERVER_KEY_DEFAULT>";
                    senderId = "<FCM_SENDER_ID_DEFAULT>";
                }

                serverKey = "<FCM_SERVER_KEY>";
                senderId = "<FCM_SENDER_ID>";

                DataTable Result, TBuser;
                FunctionSQL spSelect = new FunctionSQL("dbo", "fxObtenerClasificacionesPorIdGrupoSEL", Connection, Transaction);
                spSelect.Parameters.Add("@aplicacion", DbType.String).Value = aplicacion;
                // Same function and parameter as DispositivosConfiguracionGET; these rows supply
                // the devices to notify.
                Result = spSelect.GetTable();

                FunctionSQL spselectU = new FunctionSQL("Maintenance", "fxObtenerTokensDispositivosSEL", Connection, Transaction);
                spselectU.Parameters.Add("@aplicacion", DbType.String).Value = aplicacion;
                TBuser = spselectU.GetTable();

                Byte[] byteArray;

                var lstDispositivos = new List<string>();

                foreach (DataRow row in Result.Rows)
                {
                    // Column 3 is used unless its text is empty, then column 4; a DBNull in column
                    // 3 also gives empty text and falls back.
                    string token = row[3].ToString() != "" ? row[3].ToString() : row[4].ToString();

                    // Column 2 and the chosen token are joined by a hyphen, e.g. 12 and abc give
                    // "12-abc"; an empty table yields an empty registration_ids array.
                    lstDispositivos.Add(row[2].ToString() + "-" + token);

                }

                string urlNotificaciones = Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Matenimiento", "UrlNotificaciones");
                // The configured URL wins; only when the setting comes back as an empty string is
                // the FCM send endpoint used.
                var URL = WebRequest.Create(urlNotificaciones != string.Empty ? urlNotificaciones : "https://fcm.googleapis.com/fcm/send");

                URL.Method = "post";
                URL.Headers.Add(string.Format("Authorization: key={0}", serverKey));
                URL.Headers.Add(string.Format("Sender: id={0}", senderId));
                URL.ContentType = "application/json";

                // Property names become the JSON field names. registration_ids is the list itself,
                // so it serializes as a JSON array [...].
                var notification = new
                {
                    to = firebasesv, //App Origen
                    priority = "high", //Forzar la notificacion
                    notification = true,
                    data = new
                    {
                        message = "Cambio de Configuración",
                        title = aplicacion.ToUpper(),
                        activity = 1
                    },
                    registration_ids = lstDispositivos
                };

                string jsonNotification = JsonConvert.SerializeObject(notification).ToString();

                byteArray = Encoding.UTF8.GetBytes(jsonNotification);

                // This is the UTF-8 byte count, not the string length: "Configuración" has 13
                // characters but 14 bytes, because "ó" takes two.
                URL.ContentLength = byteArray.Length;

                using (var dataStream = URL.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);

                    // GetResponse sends the request and throws WebException on error status codes,
                    // which the catch below turns into BusinessException.
                    using (WebResponse tResponse = URL.GetResponse())
                    {
                        using (var responseStream = tResponse.GetResponseStream())
                        {
                            if (responseStream != null)
                                using (StreamReader tReader = new StreamReader(responseStream))
                                {
                                    String sResponseFromServer = tReader.ReadToEnd();
                                }
                        }
                    }
                }
                // Reached only once a response has arrived; the reply's content does not affect
                // the result.
                return true;
            }
            catch (Exception Ex)
            {
                throw new BusinessException("Error al enviar las notificaciones.", Ex);
            }
        }
    }
}
