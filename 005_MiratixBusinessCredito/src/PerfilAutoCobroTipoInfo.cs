/*
 * Auto-charge profile type entry: a name, a reference given by id and by code, an amount, a
 * Porcentaje flag, an Afectador text and a ledger account id.
 */
using Miratix.Kernel.Business;
using System;
using Newtonsoft.Json;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto PerfilAutoCobroTipoInfo
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class PerfilAutoCobroTipoInfo : CatalogInfo
    {
        public PerfilAutoCobroTipoInfo()
        {
            // All three strings start empty, so a new entry has no null text fields.
            this.Nombre = String.Empty;
            this.CodigoReferencia = String.Empty;
            this.Afectador = String.Empty;
        }

        #region  Properties

        #region Nombre

        public string Nombre { get; set; }

        #endregion

        #region IdReferencia

        public int IdReferencia { get; set; }

        #endregion

        #region CodigoReferencia

        public string CodigoReferencia { get; set; }

        #endregion

        #region Cantidad

        public decimal Cantidad { get; set; }

        #endregion

        #region Porcentaje

        /// <summary>
        /// Porcentaje is a flag, not a rate. This class performs no calculation with it or with
        /// Cantidad.
        /// </summary>
        public bool Porcentaje { get; set; }

        #endregion

        #region Afectador

        public string Afectador { get; set; }

        #endregion

        #region IdCuenta

        public int IdCuenta { get; set; }
        
        #endregion

        #endregion
    }
}
