using System;
using System.Runtime.Serialization;

namespace Miratix.Business.Distribucion
{
	/// <summary>
	/// Contiene la información de los descuentos para el detalle de la entidad.
	/// </summary>
	[Serializable]
	public class DescuentosInfo
    {

        #region Variables Globales

        /// <summary>
        /// Porcentaje de descuento envio 1.
        /// </summary>
        [DataMember]
        public decimal PorcentajeDescuento1 { get; set; }

        /// <summary>
        /// Porcentaje de descuento envio 2.
        /// </summary>

        [DataMember]
        public decimal PorcentajeDescuento2 { get; set; }

        /// <summary>
        /// Porcentaje de descuento envio 3.
        /// </summary>

        [DataMember]
        public decimal PorcentajeDescuento3 { get; set; }

        /// <summary>
        /// Porcentaje de descuento envio 4.
        /// </summary>

        [DataMember]
        public decimal PorcentajeDescuento4 { get; set; }

        /// <summary>
        /// Porcentaje de descuento envio 5.
        /// </summary>

        [DataMember]
        public decimal PorcentajeDescuento5 { get; set; }

        /// <summary>
        /// Importe de descuento 1.
        /// </summary>

        [DataMember]
        public decimal Descuento1 { get; set; }

        /// <summary>
        /// Importe de descuento 2.
        /// </summary>
        [DataMember]
        public decimal Descuento2 { get; set; }

        /// <summary>
        /// Importe de descuento 3.
        /// </summary>
        [DataMember]
        public decimal Descuento3 { get; set; }

        /// <summary>
        /// Importe de descuento 4.
        /// </summary>
        [DataMember]
        public decimal Descuento4 { get; set; }

        /// <summary>
        /// Importe de descuento 5.
        /// </summary>
        [DataMember]
        public decimal Descuento5 { get; set; }

		/// <summary>
		/// The five discount amounts are summed and rounded to 2 places, away from zero. For
		/// example, 1.005 + 0 gives 1.01. The percentage fields do not enter the total.
		/// </summary>
		[DataMember]
		public decimal Total
		{
			get
			{
				return decimal.Round(this.Descuento1 + this.Descuento2 + this.Descuento3 + this.Descuento4 + this.Descuento5, 2, MidpointRounding.AwayFromZero);
			}
		}
		#endregion
    }
}
