/*
 * Header of a requisition group document whose lines are GrupoRequisicionesDetail, carrying
 * department, budget reference and free text; the constructor starts strings empty and Presupuesto
 * as an empty object instead of null.
 */
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class GrupoRequisicionesInfo : DocumentInfo<GrupoRequisicionesDetail>
    {
        public int IdDepartamento { get; set; }
        public string IdPresupuesto { get; set; }
        public System.DateTime FechaPresupuesto { get; set; }
        public string Descripcion { get; set; }
        public string Notas { get; set; }
        /// <summary>
        /// The attribute lets Json.NET assign through the internal setter when deserializing.
        /// </summary>
        [JsonProperty]
        public PresupuestosInfo Presupuesto { get; internal set; }

        public GrupoRequisicionesInfo()
        {
            IdPresupuesto = string.Empty;
            Descripcion = string.Empty;
            Notas = string.Empty;
            Presupuesto = new PresupuestosInfo();
        }

    }

}
