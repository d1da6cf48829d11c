/*
 * Holds a service requisition's equipment, priority and description on both the header and each
 * detail line. The header also carries the equipment record loaded with it.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
    public class RequisicionServicioDetail : DocumentDetail
    {
        public int IdEquipo { get; set; }
        public int Prioridad { get; set; }
        public string Descripcion { get; set; }

        public RequisicionServicioDetail() 
            : base() 
        {
            Descripcion = String.Empty;
        }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class RequisicionServicioInfo : DocumentInfo<RequisicionServicioDetail>
    {
        #region Propiedades

        public int IdEquipo { get; set; }
        public int Prioridad { get; set; }
        public string Descripcion { get; set; }

        /// <summary>
        /// [JsonProperty] lets Json.NET set Equipo through its internal setter.
        /// </summary>
        [JsonProperty]
        public EquipoInfo Equipo { get; internal set; }

        #endregion

        public RequisicionServicioInfo()
            : base()
        {
            Descripcion = String.Empty;
            // Starts non-null, so RequisicionServicioService.GetDetail can pass it to
            // EquipoService as the target.
            Equipo = new EquipoInfo();
        }
    }

}
