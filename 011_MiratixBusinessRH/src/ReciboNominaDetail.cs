/*
 * One line of a payroll receipt. Whichever Id field is above zero decides whether ReciboNominaInfo
 * totals it as a perception (Gravado plus Exento), a deduction or an other payment (Importe). The
 * line also carries incapacity, severance, retirement and overtime data.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    public class ReciboNominaDetail : DocumentDetail
    {

        public int IdPercepcion { get; set; }
        public int IdDeducccion { get; set; }
        public int IdOtroPago { get; set; }
        public int IdIncapacidad { get; set; }
        public bool Jubilazion { get; set; }
        public bool Indemnizacion { get; set; }
        public string Tipo { get; set; }
        public string Clave { get; set; }
        public string Concepto { get; set; }
        /// <summary>
        /// For perception lines the totals read Gravado and Exento, not Importe.
        /// </summary>
        public decimal Gravado { get; set; }
        public decimal Exento { get; set; }
        public decimal Importe { get; set; }
        public decimal SubsidioCausado { get; set; }
        public int DiasIncapacidad { get; set; }
        public decimal SaldoAFavor { get; set; }
        public int Anio { get; set; }
        public decimal RemanenteSalFav { get; set; }
        public int NumAniosServicio { get; set; }
        public decimal UltimoSueldoMensOrd { get; set; }
        public decimal IngresoAcumulable { get; set; }
        public decimal IngresoNoAcumulable { get; set; }
        public decimal TotalUnaExhibicion { get; set; }
        public decimal TotalParcialidad { get; set; }
        public decimal MontoDiario { get; set; }

        /// <summary>
        /// Overtime entries use the collection type nested in ReciboNominaInfo. The constructor
        /// creates it empty, so Add can be called right away.
        /// </summary>
        public ReciboNominaInfo.HorasExtraCollection HorasExtra { get; set; }

        public ReciboNominaDetail()
        {
            Tipo = string.Empty;
            Clave = string.Empty;
            Concepto = string.Empty;

            HorasExtra = new ReciboNominaInfo.HorasExtraCollection();
        }
    }
}
