using Miratix.Kernel.Business;
using Newtonsoft.Json;
namespace Miratix.Business.RH
{
    /// <summary>
    /// Incident catalog record; Estatus stays null until it is set.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class IncidenciaInfo : CatalogInfo
    {
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string Estatus { get; set; }
       
        public IncidenciaInfo()
        {
            Nombre = string.Empty;
            Descripcion = string.Empty;
        }
    }

}
