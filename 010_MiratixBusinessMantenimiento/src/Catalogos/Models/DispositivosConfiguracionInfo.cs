using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento.Catalogos.Models
{
    /// <summary>
    /// Información del modelo: DispositivosConfiguracionInfo
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DispositivosConfiguracionInfo : CatalogInfo
    {
    

        /// <summary>
        /// Nombre del DispositivosConfiguracion.
        /// </summary>
        public string Nombre { get; set; }

        /// <summary>
        /// Referencia del DispositivosConfiguracion.
        /// </summary>
        public string Referencia { get; set; }

        /// <summary>
        /// Identificador de la clasificación.
        /// </summary>
        public int IdClasificacion { get; set; }

        /// <summary>
        /// Identificador del grupo de clasificación.
        /// </summary>
        public int IdClasificacionGrupo { get; set; }

        /// <summary>
        /// Strings start empty rather than null, so serialized output and string comparisons never
        /// meet null for these fields.
        /// </summary>
        public DispositivosConfiguracionInfo()
        {
           
            Nombre = string.Empty;
            Referencia = string.Empty;
            IdClasificacion = 0;
            IdClasificacionGrupo = 0;
        }
    }
}
