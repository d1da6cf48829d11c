/*
 * Holds a service order's fields for Json.NET serialization, together with the full parent order
 * it belongs to. Its detail line type adds nothing to DocumentDetail.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	public class OrdenServicioDetail: DocumentDetail
	{
        public OrdenServicioDetail() : base() { }
    }

    [JsonObject(MemberSerialization.OptOut)] 
	public class OrdenServicioInfo: DocumentInfo<OrdenServicioDetail>
	{
        #region Propiedades

        public string IdOrden { get; set; }
        public DateTime FechaOrden { get; set; }
        public int IdServicio { get; set; }
        public string Diagnostico { get; set; }
        public string Observaciones { get; set; }
        public DateTime HoraIni { get; set; }
        public DateTime HoraFin { get; set; }
        public int IdResponsable { get; set; }
        public decimal CostoTotal { get; set; }
        public decimal CostoRefacciones { get; set; }
        public decimal CostoManoObra { get; set; }
        public decimal TiempoTrabajado { get; set; }

        /// <summary>
        /// [JsonProperty] lets Json.NET set Orden through its internal setter.
        /// </summary>
        [JsonProperty]
        public OrdenInfo Orden { get; internal set; }

        #endregion

        public OrdenServicioInfo() : base()
		{
            IdOrden = String.Empty;
            Diagnostico = String.Empty;
            Observaciones = String.Empty;
            // All three dates start at the value parsed from this fixed text rather than
            // DateTime.MinValue.
            FechaOrden = DateTime.Parse("1900 - 01 - 01");
            HoraIni = DateTime.Parse("1900 - 01 - 01");
            HoraFin = DateTime.Parse("1900 - 01 - 01");
            // Starts as an empty order; OrdenServicioService.GetDetail replaces it with the loaded
            // one.
            Orden = new OrdenInfo();
        }
	}
}
