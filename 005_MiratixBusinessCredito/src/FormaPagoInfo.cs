/*
 * Payment-method catalog entry for the credit module that wraps a base payment method from the
 * accounting module.
 */
using Miratix.Kernel.Business;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto FormaPagoInfo
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class FormaPagoInfo : CatalogInfo
    {
        #region Nombre
        public string Nombre { get; set; }
        #endregion

        #region IdFormaPagoBase
        /// <summary>
        /// The setter is internal, so outside this assembly the property is read-only. JsonProperty
        /// lets Json.NET still fill it when deserializing.
        /// </summary>
        [JsonProperty]
        public int IdFormaPagoBase { get; internal set; }
        #endregion IdFormaPagoBase

        #region FormaPagoBase
        [JsonProperty]
        public Miratix.Business.Contabilidad.FormaPagoInfo FormaPagoBase { get; internal set; }
        #endregion FormaPagoBase
        
        #region IdCuenta
        public int IdCuenta { get; set; }
        #endregion IdCuenta



        public FormaPagoInfo()
        {
            this.Nombre = string.Empty;
            // FormaPagoBase starts as an empty accounting FormaPagoInfo so it is not null after
            // construction. IdFormaPagoBase is not derived from it.
            this.FormaPagoBase = new Miratix.Business.Contabilidad.FormaPagoInfo();
        }
    }
}
