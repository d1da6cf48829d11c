/*
 * Holds a requisition tied to a service order. The header has references with dates for a
 * transfer, a return transfer, an entry and an exit, plus quantity and cost. Each detail line
 * carries per-item quantities and cost.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	/// <summary>
	/// ServicioRequisicionService.UpdateDetail writes each line's fields one by one, together with
	/// the line's ID and the header's Identity.
	/// </summary>
	public class ServicioRequisicionDetail: DocumentDetail
	{
        #region Propiedades

        public int IdRefaccion { get; set; }
        public int IdArticuloStock { get; set; }
        public decimal CantidadSolicitada { get; set; }
        public decimal CantidadSurtida { get; set; }
        public decimal CantidadUtilizada { get; set; }
        public decimal CantidadDevuelta { get; set; }
        public decimal Costo { get; set; }

        #endregion
        public ServicioRequisicionDetail() : base() { }
    }

    [JsonObject(MemberSerialization.OptOut)] 
	public class ServicioRequisicionInfo: DocumentInfo<ServicioRequisicionDetail>
	{
        #region Propiedades

        public string IdOrdenServicio { get; set; }
        public DateTime FechaOrdenServicio { get; set; }
        public string IdTraspasoTit { get; set; }
        public DateTime FechaTraspasoTit { get; set; }
        public string TraspasoDevolucion { get; set; }
        public DateTime FechaTraspasoDevolucion { get; set; }
        public string EntradaUsado { get; set; }
        public DateTime FechaEntradaUsado { get; set; }
        public string SalidaUtilizado { get; set; }
        public DateTime FechaSalidaUtilizado { get; set; }
        public decimal Cantidad { get; set; }
        public decimal Costo { get; set; }

        #endregion

        /// <summary>
        /// Dates are left at DateTime.MinValue, unlike in OrdenInfo and OrdenServicioInfo.
        /// ServicioRequisicionService sends that value as null, and reads a null transfer, entry or
        /// exit date back as DateTime.MinValue.
        /// </summary>
        public ServicioRequisicionInfo() : base()
		{
            IdOrdenServicio = String.Empty;
            IdTraspasoTit = String.Empty;
            TraspasoDevolucion = String.Empty;
            EntradaUsado = String.Empty;
            SalidaUtilizado = String.Empty;
        }
	}
}
