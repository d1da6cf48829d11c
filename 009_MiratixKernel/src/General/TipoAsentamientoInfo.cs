/*
 * Catalog record for a TipoAsentamiento carrying only a Nombre, which starts empty;
 * JsonObjectAttribute tells Newtonsoft.Json to serialize it as a JSON object.
 */
using Miratix.Kernel.Business;
using System.ServiceModel;
using Newtonsoft.Json;

namespace Miratix.Kernel.General
{
    [JsonObjectAttribute]
    public class TipoAsentamientoInfo : CatalogInfo
    {
        #region Attributes

        #endregion //Attributes

        #region Contructors

        public TipoAsentamientoInfo() : base()
        {
            Nombre = string.Empty;
        }

        #endregion //Contructors

        #region Properties

        public string Nombre { get; set; }

        #endregion Properties

    }
}
