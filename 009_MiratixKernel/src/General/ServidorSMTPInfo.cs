/*
 * Holds an SMTP server's connection settings, including host, port, credentials, auth method and
 * login domain, SSL and close flags, along with classification values through the IClasificable
 * contract.
 */
namespace Miratix.Kernel.General
{
    using System;

    using Miratix.Kernel.Business;
    using Miratix.Kernel.Geolocation;
    using System.Collections.Generic;

    using Newtonsoft.Json;


    /// <summary>
    /// IClasificable ties this type to classification handling, using the Clasificaciones list
    /// below.
    /// </summary>
    public class ServidorSMTPInfo : CatalogInfo, IClasificable
    {

        #region Constructor's

        /// <summary>
        /// All text settings start empty rather than null. Port starts at 0, and SSL and
        /// CloseConnection start false, so callers must set them explicitly.
        /// </summary>
        public ServidorSMTPInfo()
            : base()
        {
            this.Nombre = String.Empty;
            this.HostName = String.Empty;
            this.UserName = String.Empty;
            this.Password = String.Empty;
            this.AuthMethod = String.Empty;
            this.LoginDomain = String.Empty;

            // Starts as an empty list, so an unclassified server has no entries rather than a null
            // list.
            this.Clasificaciones = new List<ClasificacionValor>();
        }

        #endregion

        #region Propiedades

        public String Nombre { get; set; }

        public String HostName { get; set; }

        public Int32 Port { get; set; }

        public String UserName { get; set; }

        public String Password { get; set; }

        public String AuthMethod { get; set; }

        public String LoginDomain { get; set; }

        public Boolean SSL { get; set; }

        public Boolean CloseConnection { get; set; }

        public List<ClasificacionValor> Clasificaciones { get; set; }

        #endregion
    }
}
