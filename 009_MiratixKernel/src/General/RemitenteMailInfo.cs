namespace Miratix.Kernel.General
{
    using System;

    using Miratix.Kernel.Business;

    using Newtonsoft.Json;

    /// <summary>
    /// Remitente de correo: la dirección con la que se envían los correos y el servidor SMTP por el que salen.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class RemitenteMailInfo : CatalogInfo
    {
        #region Constructor's

        public RemitenteMailInfo()
            : base()
        {
            this.Nombre = String.Empty;
            this.Correo = String.Empty;
        }

        #endregion

        #region Propiedades

        public String Nombre { get; set; }

        public String Correo { get; set; }

        public Int32 IdServidorSMTP { get; set; }

        #endregion
    }
}
