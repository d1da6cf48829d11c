using System;

namespace Miratix.Kernel.Notification
{
    /// <summary>
    /// Summary row of a new message, built from the fxMensajesNuevos table through
    /// DataTableUtils.ToList.
    /// </summary>
    public class MessageItem
    {
        public int ID { get; set; }

        /// <summary>
        /// Tipo de mensaje
        /// I:Info, W: Warning, E:Error
        /// </summary>
        public string Tipo { get; set; }

        public DateTimeOffset FechaEnvio { get; set; }

        public int IdOrigen { get; set; }

        public string Origen { get; set; }

        public string Asunto { get; set; }

        public int IdUsuarioRemitente { get; set; }

        /// <summary>
        /// Nombre del Usuario, persona o sistema que envía. El texto vacío es que el envió fue del sistema.
        /// </summary>
        public string Remitente { get; set; }





    }
}
