using System;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Kernel.Notification
{
    /// <summary>
    /// Summary description for MessageInfo.
    /// </summary>
    public class MessageInfo
    {
        /// <summary>
        /// Members with internal setters carry JsonProperty so Json.NET can still assign them
        /// during deserialization.
        /// </summary>
        [JsonProperty]
        public int ID { get; internal set; }

        public string Tipo { get; set; }

        [JsonProperty]
        public MessageSourceInfo Origen { get; internal set; }

        [JsonProperty]
        public DateTimeOffset FechaEnvio { get; internal set; }

        public int IdUsuarioRemitente { get; set; }

        [JsonProperty]
        public UsuarioItem UsuarioRemitente { get; internal set; }

        public string Remitente { get; set; }

        public string ReferenciaRemitente { get; set; }

        public string Asunto { get; set; }

        public string Mensaje { get; set; }

        /// <summary>
        /// ID del registro de referencia en la DB. Del tipo de origen de notificaciones.
        /// Por ejemplo el ID de Compra
        /// </summary>
        public int IdReferencia { get; set; }

        /// <summary>
        /// Liga a registro de referencia.
        /// Por ejemplro : Compras[ID=60]
        /// </summary>
        public string LinkReferencia { get; set; }



        /// <summary>
        /// These strings and nested objects start non-null, so the insert parameters and the JSON
        /// never get null for them.
        /// </summary>
        public MessageInfo()
        {
            Origen = new MessageSourceInfo();
            Tipo = string.Empty;
            ReferenciaRemitente = string.Empty;
            LinkReferencia = string.Empty;
            UsuarioRemitente = new UsuarioItem();
            Remitente = string.Empty;
        }
    }
}
