/*
 * Holds the data for a purchase requisition, which names a single article or service, its quantity
 * and its received and delivered amounts, the order it links to, and its budget and cost-centre
 * keys. The requisition's detail type adds nothing to DocumentDetail. RequisicionItem is a flat
 * row that carries names as text and keeps only the article and service ids.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;

namespace Miratix.Business.Compras
{

	public class RequisicionDetail : DocumentDetail 
	{
		public RequisicionDetail() { }
	}

	[JsonObject(MemberSerialization.OptOut)]
	public class RequisicionInfo : DocumentInfo<RequisicionDetail>
	{

		public string IdGrupoRequisiciones { get; set; }

		public int IdTipoRequisicion { get; set; }

		public int IdCentral { get; set; }

		public int IdDepartamento { get; set; }

		public int IdCentroRecepcion { get; set; }

		public int IdCentroCosto { get; set; }

		public string IdPresupuesto { get; set; }

		public int IdCategoriaPresupuestal { get; set; }

		public int IdArticulo { get; set; }

		public int IdServicio { get; set; }

		public decimal Cantidad { get; set; }

		public decimal Recibido { get; set; }

		public decimal Entregado { get; set; }

		public int IdUnidadMedida { get; set; }

		public string IdOrden { get; set; }

		public DateTime FechaOrden { get; set; }

		public string Observaciones { get; set; }

		/// <summary>
		/// The string keys are set to empty so a new requisition has no null IdOrden, Observaciones
		/// or IdGrupoRequisiciones.
		/// </summary>
		public RequisicionInfo()
			: base()
		{
			this.IdOrden = string.Empty;
			this.Observaciones = string.Empty;
			this.IdGrupoRequisiciones = string.Empty;
		}

	}

    [JsonObject(MemberSerialization.OptOut)]
	public class RequisicionItem
	{

		public string Id { get; set; }

		public DateTime FechaCreacion { get; set; }

		public DateTime FechaAfectacion { get; set; }

		public string CentroRecepcion { get; set; }

		public string Departamento { get; set; }

		public int IdArticulo { get; set; }

		public int IdServicio { get; set; }

		public string Codigo { get; set; }

		public string ArticuloServicio { get; set; }

		public decimal Cantidad { get; set; }

		public string Presupuesto { get; set; }

		public string CategoriaPresupuestal { get; set; }

		public RequisicionItem() { }

	}

}
