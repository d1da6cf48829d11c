/*
 * Holds a statement header. Account, date range, balances, interest and rate figures are plain
 * stored values. Counts and amounts of deposits and withdrawals are recomputed from Details on
 * every read. A line counts as a deposit or a withdrawal only when its ImporteDepositos or
 * ImporteRetiros is positive. Reconciled figures also require one of the detail's three Conciliado
 * flags. Unlike ContrareciboInfo, nothing is filtered by State, so every line in Details counts.
 * Newtonsoft.Json writes all public members, computed ones included.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Miratix.Business.Tesoreria
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EstadoCuentaBancarioInfo : Kernel.Business.DocumentInfo<EstadoCuentaBancarioDetail>
    {
        public DateTimeOffset FechaAfectacion { get; set; }
        public int IdCuentaBancaria { get; set; }
        public DateTime FechaPrimerMovimiento { get; set; }
        public DateTime FechaUltimoMovimiento { get; set; }
        public decimal SaldoInicial { get; set; }
        public decimal SaldoFinal { get; set; }

        /// <summary>
        /// A line with both amounts positive counts here and in TotalRetiros. Zero or negative
        /// amounts count in neither.
        /// </summary>
        public int TotalDepositos
        {
            get { return Details.Where(d => d.ImporteDepositos > 0).Count(); }
        }

        public decimal ImporteDepositos
        {
            // For example, deposits of 200, 0 and 300 give 500 here and 2 in TotalDepositos. Empty
            // Details gives 0.
            get { return Details.Where(d => d.ImporteDepositos > 0).Sum(d => d.ImporteDepositos); }
        }

        public int TotalRetiros
        {
            get { return Details.Where(d => d.ImporteRetiros > 0).Count(); }
        }

        public decimal ImporteRetiros
        {
            get { return Details.Where(d => d.ImporteRetiros > 0).Sum(d => d.ImporteRetiros); }
        }

        /// <summary>
        /// The following figures are not derived from Details; callers set them, and the
        /// constructor starts each at 0.
        /// </summary>
        public int ChequesGirados { get; set; }
        public int ChequesExentos { get; set; }

        public decimal SaldoPromedioPeriodo { get; set; }
        public decimal SaldoPromedioAnio { get; set; }

        public int DiasTranscurridosPeriodo { get; set; }
        public int DiasTranscurridosAnio { get; set; }

        public decimal TasaBrutaPeriodo { get; set; }
        public decimal TasaNetaPeriodo { get; set; }
        public decimal TasaNetaAnio { get; set; }

        public decimal ImpuestoRetenidoPeriodo { get; set; }
        public decimal InteresesPagadosPeriodo { get; set; }
        public decimal InteresesPagadosAnio { get; set; }

        /// <summary>
        /// These counts use Conciliado alone. The Dorrivan and Contpac variants below test their
        /// own flags, so one line can be counted in several groups.
        /// </summary>
        public int MovimientosConciliadosRetiros
        {
            get { return Details.Where(d => d.Conciliado && d.ImporteRetiros > 0).Count(); }
        }

        public int MovimientosConciliadosDepositos
        {
            get { return Details.Where(d => d.Conciliado && d.ImporteDepositos > 0).Count(); }
        }

        public int MovimientosConciliadosDorrivanRetiros
        {
            get { return Details.Where(d => d.ConciliadoDorrivan && d.ImporteRetiros > 0).Count(); }
        }

        public int MovimientosConciliadosDorrivanDepositos
        {
            get { return Details.Where(d => d.ConciliadoDorrivan && d.ImporteDepositos > 0).Count(); }
        }

        public int MovimientosConciliadosContpacRetiros
        {
            get { return Details.Where(d => d.ConciliadoContpac && d.ImporteRetiros > 0).Count(); }
        }

        public int MovimientosConciliadosContpacDepositos
        {
            get { return Details.Where(d => d.ConciliadoContpac && d.ImporteDepositos > 0).Count(); }
        }

        public decimal ImporteConciliadosRetiros
        {
            // For example, reconciled withdrawals of 80 and 20 plus an unreconciled 50 give 100
            // here and 2 in MovimientosConciliadosRetiros.
            get { return Details.Where(d => d.Conciliado && d.ImporteRetiros > 0).Sum(d => d.ImporteRetiros); }
        }

        public decimal ImporteConciliadosDepositos
        {
            get { return Details.Where(d => d.Conciliado && d.ImporteDepositos > 0).Sum(d => d.ImporteDepositos); }
        }

        public decimal ImporteConciliadosDorrivanRetiros
        {
            // The non-short-circuit & evaluates both conditions, but for these bools the result
            // matches &&.
            get { return Details.Where(d => d.ConciliadoDorrivan & d.ImporteRetiros > 0).Sum(d => d.ImporteRetiros); }
        }

        public decimal ImporteConciliadosDorrivanDepositos
        {
            get { return Details.Where(d => d.ConciliadoDorrivan & d.ImporteDepositos > 0).Sum(d => d.ImporteDepositos); }
        }

        public decimal ImporteConciliadosContpacRetiros
        {
            get { return Details.Where(d => d.ConciliadoContpac && d.ImporteRetiros > 0).Sum(d => d.ImporteRetiros); }
        }

        public decimal ImporteConciliadosContpacDepositos
        {
            get { return Details.Where(d => d.ConciliadoContpac && d.ImporteDepositos > 0).Sum(d => d.ImporteDepositos); }
        }

        public EstadoCuentaBancarioInfo()
        {
            this.FechaPrimerMovimiento = new DateTime(1900, 1, 1);
            this.FechaUltimoMovimiento = new DateTime(1900, 1, 1);
            // FechaAfectacion takes the local time with its offset at construction. The two
            // movement dates start at 1 January 1900 instead.
            this.FechaAfectacion = DateTimeOffset.Now;
            this.SaldoInicial = 0;
            this.SaldoFinal = 0;
            this.ChequesGirados = 0;
            this.ChequesExentos = 0;
            this.SaldoPromedioPeriodo = 0;
            this.SaldoPromedioAnio = 0;
            this.DiasTranscurridosPeriodo = 0;
            this.DiasTranscurridosAnio = 0;
            this.TasaBrutaPeriodo = 0;
            this.TasaNetaPeriodo = 0;
            this.TasaNetaAnio = 0;
            this.ImpuestoRetenidoPeriodo = 0;
            this.InteresesPagadosPeriodo = 0;
            this.InteresesPagadosAnio = 0;
        }
    }
}
