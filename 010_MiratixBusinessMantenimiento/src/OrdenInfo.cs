/*
 * Holds a maintenance order's header fields for Json.NET serialization, plus the equipment record
 * loaded with the order. Its detail line type adds nothing to DocumentDetail.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	public class OrdenDetail: DocumentDetail
	{
        public OrdenDetail() : base() { }
    }

    [JsonObject(MemberSerialization.OptOut)] 
	public class OrdenInfo: DocumentInfo<OrdenDetail>
	{
        #region Propiedades

        public int IdTipoOrden { get; set; }
        public string IdRequisicionServicio { get; set; }
        public DateTime FechaRequisicionServicio { get; set; }
        public int IdEquipo { get; set; }
        public int IdSupervisor { get; set; }
        public DateTime FechaProgramada { get; set; }
        public decimal TiempoEstimado { get; set; }
        public decimal TiempoTrabajado { get; set; }
        public int Prioridad { get; set; }
        public int IdLocalizacion { get; set; }
        public int IdTaller { get; set; }
        public string Descripcion { get; set; }
        public decimal CostoTotal { get; set; }
        public decimal CostoRefacciones { get; set; }
        public decimal CostoManoObra { get; set; }

        /// <summary>
        /// [JsonProperty] lets Json.NET set Equipo through its internal setter when deserializing.
        /// </summary>
        [JsonProperty]
        public EquipoInfo Equipo { get; internal set; }

        #endregion

        public OrdenInfo() : base()
		{
            IdRequisicionServicio = String.Empty;
            Descripcion = String.Empty;
            // Both dates start at the value parsed from this fixed text rather than
            // DateTime.MinValue; DateTime.Parse uses the current culture.
            FechaProgramada = DateTime.Parse("1900 - 01 - 01");
            FechaRequisicionServicio = DateTime.Parse("1900 - 01 - 01");
            // Equipo starts non-null, so OrdenService.GetDetail can pass it to EquipoService as
            // the target to fill.
            Equipo = new EquipoInfo();
        }
	}
}
