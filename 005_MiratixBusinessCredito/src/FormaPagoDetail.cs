/*
 * Trackable line of a payment. It records which payment method was used, the amount paid and the
 * change returned. It also holds a reference, a bank, ordering and beneficiary accounts and RFCs,
 * an operation number, a payment chain type, a timestamp, the owning Cobranza id and a list of
 * receivables. The constructor gives every string member an empty default and creates the nested
 * FormaPagoInfo and the receivable list, so none of these is null after construction.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto Detail de CobranzaFormaPagoInfo
    /// </summary>
    public class FormaPagoDetail : TrackableItem
    {
        #region IdFormaPago
        public int IdFormaPago { get; set; }
        #endregion IdFormaPago

        #region FormaPago
        public FormaPagoInfo FormaPago { get; set; }
        #endregion FormaPago

        #region Monto
        /// <summary>
        /// Monto pagado con la forma de pago.
        /// </summary>
        public decimal Monto { get; set; }
        #endregion Monto

        #region Cambio
        /// <summary>
        /// Cambio que se le entrega después de un pago.
        /// </summary>
        public decimal Cambio { get; set; }
        #endregion Cambio

        #region Referencia
        public string Referencia { get; set; }
        #endregion Referencia

        #region IdBanco
        public int IdBanco { get; set; }
        #endregion IdBanco

        #region CuentaOrdenante
        public string CuentaOrdenante { get; set; }
        #endregion CuentaOrdenante

        #region IdCuentaBeneficiario
        /// <summary>
        /// The Entity attribute links this id to a CuentaBeneficiario entity handled by
        /// CuentaBancariaService and CuentaBancariaInfo from the accounting module. The
        /// CuentaBeneficiario string below is a separate value kept alongside it.
        /// </summary>
        [Entity("CuentaBeneficiario",
            typeof(Miratix.Business.Contabilidad.CuentaBancariaService),
            typeof(Miratix.Business.Contabilidad.CuentaBancariaInfo))]
        public int IdCuentaBeneficiario { get; set; }
        #endregion IdCuentaBeneficiario

        #region CuentaBeneficiario
        public string CuentaBeneficiario { get; set; }
        #endregion CuentaBeneficiario

        #region RfcOrdenante
        public string RfcOrdenante { get; set; }
        #endregion RfcOrdenante

        #region RfcBeneficiario
        public string RfcBeneficiario { get; set; }
        #endregion RfcBeneficiario

        #region NumeroOperacion
        public string NumeroOperacion { get; set; }
        #endregion NumeroOperacion

        #region TipoCadenaPago
        public string TipoCadenaPago { get; set; }
        #endregion TipoCadenaPago

        #region Fecha
        /// <summary>
        /// DateTimeOffset keeps the UTC offset together with the time.
        /// </summary>
        public DateTimeOffset Fecha { get; set; }
        #endregion 

        #region IdCobranza
        /// <summary>
        /// Linked the same way to CobranzaService and CobranzaInfo. Unlike the other ids, this one
        /// is a string, and it is empty after construction.
        /// </summary>
        [Entity("Cobranza",
            typeof(CobranzaService),
            typeof(CobranzaInfo))]
        public string IdCobranza { get; set; }
        #endregion

        /// <summary>
        /// Receivables associated with this line, each carrying its own Importe.
        /// </summary>
        public System.Collections.Generic.List<FormaPagoCxC> cuentasPorCobrar { get; set; }

        public FormaPagoDetail()
        {
            this.Referencia = string.Empty;
            this.CuentaOrdenante = string.Empty;
            this.CuentaBeneficiario = string.Empty;
            this.RfcOrdenante = string.Empty;
            this.RfcBeneficiario = string.Empty;
            this.NumeroOperacion = string.Empty;
            this.TipoCadenaPago = string.Empty;
            // The nested FormaPagoInfo starts as an empty catalog entry. IdFormaPago stays at 0
            // and is not kept in step with it.
            this.FormaPago = new FormaPagoInfo();
            this.IdCobranza = string.Empty;
            this.cuentasPorCobrar = new System.Collections.Generic.List<FormaPagoCxC>();
        }
    }
}
