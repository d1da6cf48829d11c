/*
 * Holds one employee attendance record as a catalog entry with a code and an incidence. Opt-out
 * JSON serialization includes every public property.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH.Catalogos.Models
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ConsultaAsistenciaEmpleadoInfo : CatalogInfo
    {
        /// <summary>
        /// Starts both strings empty rather than null, so an unset record still serializes them as
        /// empty text.
        /// </summary>
        public ConsultaAsistenciaEmpleadoInfo()
        : base()
        {
            codigo = string.Empty;
            Incidencia = string.Empty;
        }

        public string codigo
        {
            get;
            set;
        }



        public string Incidencia
        {
            get;
            set;
        }
    }
}
