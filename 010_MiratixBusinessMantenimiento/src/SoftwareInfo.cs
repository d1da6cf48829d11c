using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
    #region SoftwareInfo

    /// <summary>
    /// Represents the business entity with the information of the catalog Software.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class SoftwareInfo : CatalogInfo
    {
        #region Constructors

        /// <summary>
        /// The strings, Licencia and Activaciones are initialized. Requerimientos is not, so it is
        /// null on a new instance, and code that reads it must check for null.
        /// </summary>
        public SoftwareInfo()
        {
            this.Plataforma = string.Empty;
            this.NoVersion = string.Empty;
            this.LinkDescarga = string.Empty;
            this.LinkSoporte = string.Empty;
            this.Licencia = new LicenciaInfo();
            this.Activaciones = new List<Activacion>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Obtiene y establece la Licencia del Software
        /// </summary>
        public int IdLicencia { get; set; }

        /// <summary>
        /// Obtiene y establece la Plataforma del Software
        /// </summary>
        public string Plataforma { get; set; }

        /// <summary>
        /// Obtiene y establece el numero de version para el software.
        /// </summary>
        public string NoVersion { get; set; }

        /// <summary>
        /// Obtiene y establece el link para descargar el software.
        /// </summary>
        public string LinkDescarga { get; set; }

        /// <summary>
        /// Obtiene y establece el link de soporte para el software.
        /// </summary>
        public string LinkSoporte { get; set; }

        /// <summary>
        /// Obtiene y establece la version de software que antecede a este en la evolucion.
        /// </summary>
        public int IdSoftwarePrececesor { get; set; }

        /// <summary>
        /// JsonProperty lets Newtonsoft.Json set Licencia through its internal setter.
        /// </summary>
        [JsonProperty]
        public LicenciaInfo Licencia { get; internal set; }

        /// <summary>
        /// Activaciones starts as an empty list. Requerimientos gets no initial value.
        /// </summary>
        public List<Activacion> Activaciones { get; set; }
        public List<Requerimiento> Requerimientos { get; set; }
        #endregion
    }

    /// <summary>
    /// Its change state comes from TrackableItem. TipoDestino is a single char, and
    /// NombreTipoDestino carries its display name.
    /// </summary>
    public class Activacion : TrackableItem
    {
        public int IdDestinatario { get; set; }
        public char TipoDestino { get; set; }
        public string NombreDestinatario { get; set; }
        public string NombreTipoDestino { get; set; }
    }

    /// <summary>
    /// Requerimiento de un software; se guarda por IdRequerimiento según su estado de cambio.
    /// </summary>
    public class Requerimiento : TrackableItem
    {
        public int IdRequerimiento { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public int Orden { get; set; }
    }

    #endregion
}
