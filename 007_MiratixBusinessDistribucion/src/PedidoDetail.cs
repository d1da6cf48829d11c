using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Miratix.Kernel.Business;
using Miratix.Business.Ventas;
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Contiene los renglones de la entidad.
    /// </summary>
    [Serializable]
    public class PedidoDetail : DocumentDetail
    {
		#region Properties
        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
		[DataMember]
		public DateTimeOffset Hora { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
		[DataMember]
		public DateTimeOffset FechaCaptura { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
		[DataMember]
		public DateTimeOffset HoraInicio { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
		[DataMember]
		public DateTimeOffset HoraFin { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
		[DataMember]
		public string IdVenta { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
		[DataMember]
		public DateTime FechaVenta { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
        [DataMember]
        public int IdProducto { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
        [DataMember]
        public int IdUnidadMedida { get; set; }

        /// <remarks>
        /// DATO DE PASO - READONLY
        /// </remarks>
        [DataMember]
        public ProductosInfo Producto { get; internal set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
        [DataMember]
        public decimal CantidadPTA { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
        [DataMember]
        public decimal CantidadCAR { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
        [DataMember]
        public decimal CantidadREC { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
        [DataMember]
        public decimal CantidadVTA { get; set; }

        /// <remarks>
        /// DATO DE SQL - PRECIO UNITARIO
        /// </remarks>
		[DataMember]
		[Measure("Precio unitario")]
		public decimal PrecioUnitario { get; set; }

        /// <remarks>
        /// DATO DE SQL - PRECIO NETO ==>[E] Precio unitario - descuento. [R] + Importe impuestos transferidos - Importe retenciones
        /// </remarks>
		[DataMember]
		[Measure("Precio neto")]
		public decimal PrecioNeto
		{
			// Unit price minus the discount total, plus taxes of type "T", minus taxes of type
			// "R". For example, 100 - 10 + 14.4 - 0 gives 104.4. Tax types other than these two
			// are ignored.
			get
			{
				return this.PrecioUnitario - Descuentos.Total + this.Impuestos.Where(x => x.TipoAplicacion == "T").Sum(x => x.Importe) - this.Impuestos.Where(x => x.TipoAplicacion == "R").Sum(x => x.Importe);
			}
		}

        /// <remarks>
        /// DATO DE SQL - IMPORTE DE LA VENTA
        /// </remarks>
		[DataMember]
		[Measure("Importe")]
		public decimal Importe
		{
			// The net price is multiplied by CantidadVTA only. The other quantity fields do not
			// affect the amount, and the result is not rounded.
			get { return PrecioNeto * CantidadVTA; }
		}

		/// <remarks>
		/// DATO DE SQL
		/// </remarks>
		[DataMember]
		public DescuentosInfo Descuentos { get; set; }

		/// <remarks>
		/// DATO DE SQL
		/// </remarks>
		[DataMember]
		public string Referencia { get; set; }

		/// <remarks>
		/// DATO DE SQL
		/// </remarks>
		[DataMember]
		public DateTime FechaReferencia { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
        [DataMember]
        public int IdLote { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
        [DataMember]
        public string NumSerie { get; set; }

        /// <remarks>
        /// DATO DE SQL
        /// </remarks>
        [DataMember]
        public DateTime FechaCaducidad { get; set; }

        /// <remarks>
        /// DATO SQL
        /// </remarks>
		[DataMember]
		public List<ImpuestoDetailInfo> Impuestos { get; set; }

        /// <remarks>
        /// DATO DE PASO
        /// </remarks>
        [DataMember]
        public UnidadMedidaInfo UnidadMedida { get; set; }
		#endregion

		#region DocumentDetail(s): Constructors

		/// <summary>
		/// Inicializa los componentes.
		/// </summary>
		public PedidoDetail()
			: base()
		{
			// Collections and references start non-null, so PrecioNeto can compute a value right
			// after construction. The dates use 1900-01-01 as the empty value.
			this.IdVenta = string.Empty;
			this.Referencia = string.Empty;
			this.NumSerie = string.Empty;
			this.Producto = new ProductosInfo();
			this.Impuestos = new List<ImpuestoDetailInfo>();
			this.Descuentos = new DescuentosInfo();
			this.UnidadMedida = new UnidadMedidaInfo();
			this.FechaVenta = new DateTime(1900, 1, 1);
			this.FechaReferencia = new DateTime(1900, 1, 1);
			this.FechaCaducidad = new DateTime(1900, 1, 1);
		}
		#endregion
	}
}
