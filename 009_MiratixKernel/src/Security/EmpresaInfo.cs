using System;
using Miratix.Kernel.General;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Kernel.Security
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EmpresaInfo : CatalogInfo
    {
        #region  Public Members

        /// Gets the company name.
        public String Nombre { get; set; }

        /// Gets the full company name.
        public String NombreLargo { get; set; }

        /// Gets the company logo.
        public Business.FileInfo Logo { get; set; }

        /// Gets the complete address of the company.
        [JsonProperty]
        public DomicilioInfo Domicilio { get; internal set; } 

        #endregion

        #region Constructors
        /// <summary>
        /// Every member is initialized so serialization and binding never see null. Logo points at
        /// the "images" folder and the "dbo-Empresas" source.
        /// </summary>
        public EmpresaInfo()
        {
            this.Nombre = String.Empty;
            this.NombreLargo = String.Empty;
            this.Logo = new Business.FileInfo("images", "dbo-Empresas");
            this.Domicilio = new DomicilioInfo();
        }
        #endregion
    }
}
