/*
 * Wraps a received fiscal voucher for purchasing. ComprobanteFiscalInfo pairs the accounting-side
 * voucher (ComprobanteBase) with its supplier and a reception reference, and its amount properties
 * read straight from the base's "Original" totals. CFDValidationResult carries one such voucher
 * plus a validity flag, a message and a file name, and takes its date, UUID, issuer and totals
 * from that voucher. ComprobanteFiscalItem is a flat row of the same figures, used for listings.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;


namespace Miratix.Business.Compras
{
    [JsonObject]
    public class ComprobanteFiscalInfo : DocumentInfo<Miratix.Business.Contabilidad.ComprobanteFiscalDetail>
    {

        #region ComprobanteFiscal

        [JsonProperty]
        public Miratix.Business.Contabilidad.ComprobanteFiscalInfo ComprobanteBase { get; internal set; }

        [JsonProperty]
        public ProveedorInfo Proveedor { get; internal set; }

        #endregion

        #region Propios

        [JsonProperty]
        public string IdRecepcionTit { get; internal set; }

        [JsonProperty]
        public DateTime FechaRecepcion { get; internal set; }


        #endregion

        #region Properties

        /// <summary>
        /// These getters read through to ComprobanteBase on every call with no caching, so they
        /// follow any change to the base voucher and require ComprobanteBase to be non-null.
        /// </summary>
        public decimal SubTotal { get { return this.ComprobanteBase.SubTotalOriginal; } }

        public decimal Descuentos { get { return this.ComprobanteBase.DescuentosOriginal; } }

        public decimal ImpuestosTrasladados { get { return this.ComprobanteBase.ImpuestosTrasladadosOriginal; } }

        public decimal ImpuestosRetenidos { get { return this.ComprobanteBase.ImpuestosRetenidosOriginal; } }

        public decimal Total { get { return this.ComprobanteBase.TotalOriginal; } }
        #endregion

        public ComprobanteFiscalInfo()
        {
            // Creating the base voucher and the supplier here lets the pass-through getters work
            // on a new instance; the base voucher is marked as not issued (Emitido false).
            this.ComprobanteBase = new Contabilidad.ComprobanteFiscalInfo();
            this.IdRecepcionTit = string.Empty;
            this.Proveedor = new ProveedorInfo();
            this.ComprobanteBase.Emitido = false;
        }
    }

    public class CFDValidationResult
    {
        public CFDValidationResult()
        {
            this.Comprobante = new ComprobanteFiscalInfo();
        }

        public ComprobanteFiscalInfo Comprobante { get; set; }

        public bool Valid { get; set; }

        public string ValidationMessage { get; set; }

        // Propiedades del comprobante
        public DateTimeOffset Fecha { get { return this.Comprobante.ComprobanteBase.Fecha; } }
        /// <summary>
        /// UUID falls back to "" when the voucher has no TimbreFiscal, while RFCEmisor and
        /// NombreEmisor assume Emisor is set.
        /// </summary>
        public string UUID { get { return this.Comprobante.ComprobanteBase.TimbreFiscal != null ? this.Comprobante.ComprobanteBase.TimbreFiscal.UUID : ""; } }
        public string RFCEmisor { get { return this.Comprobante.ComprobanteBase.Emisor.RFC; } }
        public string NombreEmisor { get { return this.Comprobante.ComprobanteBase.Emisor.Nombre; } }
        public decimal Total { get { return this.Comprobante.ComprobanteBase.TotalOriginal; } }
        public decimal SubTotal { get { return this.Comprobante.ComprobanteBase.SubTotalOriginal; } }
        public decimal Descuento { get { return this.Comprobante.ComprobanteBase.DescuentosOriginal; } }
        /// <summary>
        /// Unlike the amounts above, the two tax totals are plain settable properties that do not
        /// read from the voucher, so whoever builds the result must fill them.
        /// </summary>
        public decimal ImpuestosTrasladados { get; set; }
        public decimal ImpuestosRetenidos { get; set; }
        public string FileName { get; set; }
    }


    /// <summary>
    /// A plain data row with no link to a ComprobanteFiscalInfo; the caller fills each field, and
    /// strings stay null unless set.
    /// </summary>
    [JsonObject]
    public class ComprobanteFiscalItem
    {
        #region Properties
        public string ID { get; set; }
        public string Proveedor { get; set; }
        public string RfcEmisor { get; set; }
        public string NombreEmisor { get; set; }
        public string UUID { get; set; }
        public string Serie { get; set; }
        public string Folio { get; set; }
        public DateTime FechaComprobante { get; set; }
        public decimal Subtotal { get; set; }
        public decimal Descuentos { get; set; }
        public decimal ImpuestosTrasladados { get; set; }
        public decimal ImpuestosRetenidos { get; set; }
        public decimal Total { get; set; }
        public int IdProveedor { get; set; }
        #endregion
    }

}
