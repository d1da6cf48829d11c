using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto EmpresaInfo
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class EmpresaInfo : CatalogInfo
    {
        /// <summary>
        /// EmpresaBase is created here and is never null after construction. TipoBloqueoDeudores is
        /// not set here, so it starts null rather than as the empty option its comment lists.
        /// </summary>
        public EmpresaInfo()
        {
            // Fully qualified: inside this namespace the short name EmpresaInfo means this class,
            // not the kernel type.
            this.EmpresaBase = new Miratix.Kernel.Security.EmpresaInfo();
        }

        #region IdCuenta
        /// <summary>
        /// Id de la cuenta contable
        /// </summary>
        public int IdCuenta { get; set; }
        #endregion IdCuenta

        #region IdImpuestoAnticipos
        /// <summary>
        /// Id del Iva para calculo de Anticipos
        /// </summary>
        public int IdImpuestoAnticipos { get; set; }
        #endregion IdImpuestoAnticipos

        #region TasaOCuotaAnticipos
        /// <summary>
        /// Porcentaje de Iva para calculo de Anticipos
        /// </summary>
        public decimal TasaOCuotaAnticipos { get; set; }
        #endregion TasaOCuotaAnticipos

        #region IdCobroTipoRedondeo
        /// <summary>
        /// Id del tipo de nota que se va a afectar 
        /// </summary>
        public int IdCobroTipoRedondeo { get; set; }
        #endregion IdCobroTipoRedondeo

        #region CobranzaRedondeo
        public decimal CobranzaRedondeo { get; set; }
        #endregion

        #region IdCobroTipoRedondeoComprobante
        /// <summary>
        /// Id del tipo de nota que se va a afectar 
        /// </summary>
        public int IdCobroTipoRedondeoComprobante { get; set; }
        #endregion IdCobroTipoRedondeoComprobante

        #region IdConceptoItemRedondeoComprobante
        /// <summary>
        /// Id del Concepto para nota de redondeo
        /// </summary>
        public int IdConceptoItemRedondeoComprobante { get; set; }
        #endregion IdConceptoItemRedondeoComprobante

        #region TipoBloqueoDeudores
        /// <summary>
        /// Tipo de Bloqueo: T - Temporal, P - Permanente, "" - Nada
        /// </summary>
        public string TipoBloqueoDeudores { get; set; }
        #endregion

        #region DiasBloqueoPorPago
        /// <summary>
        /// Dias que se bloquearan los deudores automáticamente por pago calculado
        /// </summary>
        public int DiasBloqueoPorPago { get; set; }
        #endregion

        #region EmpresaBase
        /// <summary>
        /// Because of OptOut, the whole kernel company is serialized along with this object.
        /// </summary>
        public Miratix.Kernel.Security.EmpresaInfo EmpresaBase { get; set; }
        #endregion EmpresaBase
    }
}
