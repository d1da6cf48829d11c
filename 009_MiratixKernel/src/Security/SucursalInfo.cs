/*
 * Full branch record: contact strings, an address and a company record, all created non-null by
 * the constructor.
 */
using System;
using Miratix.Kernel.General;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Kernel.Security
{
    [JsonObject(MemberSerialization.OptOut)]
    public class SucursalInfo : CatalogInfo
    {
        #region Public Members
        public String Nombre { get; set; }
        public String NombreLargo { get; set; }
        public String Telefono1 { get; set; }
        public String Telefono2 { get; set; }
        public String Fax { get; set; }
        public String PaginaWeb { get; set; }
        public String Correo { get; set; }

        /// Gets the complete address of the branch.
        [JsonProperty]
        public DomicilioInfo Domicilio { get; internal set; }

        /// <summary>
        /// Internal setter with the attribute: outside code can't replace the company object, but
        /// Json.NET can set it when deserializing.
        /// </summary>
        [JsonProperty]
        public EmpresaInfo Empresa { get; internal set; }
        #endregion
        #region Constructors
        /// <summary>
        /// Building a branch also builds an EmpresaInfo, which creates its own Logo file entry and
        /// address, so one new branch yields two address objects.
        /// </summary>
        public SucursalInfo()
        {
            this.Nombre = String.Empty;
            this.NombreLargo = String.Empty;
            this.Telefono1 = String.Empty;
            this.Telefono2 = String.Empty;
            this.Fax = String.Empty;
            this.PaginaWeb = String.Empty;
            this.Correo = String.Empty;
            this.Domicilio = new DomicilioInfo();
            this.Empresa = new EmpresaInfo();
        }
        #endregion
    }
}
