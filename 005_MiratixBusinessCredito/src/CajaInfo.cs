using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto CajaInfo
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CajaInfo : CatalogInfo
    {
        /// <summary>
        /// IdCorteActual starts as fixed text, never null. The class does not give that text any
        /// meaning.
        /// </summary>
        public CajaInfo()
        {
            this.Nombre = String.Empty;
            // Held as a string, not a Guid, so every comparison against it is textual and must
            // match this exact format.
            this.IdCorteActual = "00000000-0000-0000-0000-000000000000";
        }

        #region  Propiedades
        #region Nombre
        public string Nombre { get; set; }
        #endregion Nombre

        #region IdImpresora

        /// <summary>
        /// Id de la impresora
        /// </summary>
        public int IdImpresora { get; set; }

        #endregion IdImpresora

        #region GenFactGlobal

        /// <summary>
        /// General Factura Global
        /// </summary>
        public bool GenFactGlobal { get; set; }

        #endregion

        #region IdCFDSerie

        /// <summary>
        /// Zero until assigned; nothing here checks that the series exists.
        /// </summary>
        public int IdCFDSerie { get; set; }

        #endregion

        #region IdCorteActual

        /// <summary>
        /// Id del corte asociado a esta caja.
        /// </summary>
        public string IdCorteActual { get; set; }
        #endregion

        #region IdCuenta

        /// <summary>
        /// Id de la cuenta contable
        /// </summary>
        public int IdCuenta { get; set; }
        #endregion
        #endregion
    }
}
