/*
 * Holds one Beneficiario catalog record: name, TipoBeneficiario, CLABE, bank, group and reference
 * ids, balance, credit limit and days, a cheque-legend flag and an account id.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    /// <summary>
    /// OptOut makes Newtonsoft.Json include every public property unless one is marked to be
    /// ignored, so any property added here also appears in the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class BeneficiarioInfo : CatalogInfo
    {
        /// <summary>
        /// The three strings start empty rather than null; the numbers start at zero and the flag
        /// at false.
        /// </summary>
        public BeneficiarioInfo()
        {
            Nombre = string.Empty;
            TipoBeneficiario = string.Empty;
            CLABE = string.Empty;
        }

        public string Nombre
        {
            get;
            set;
        }

        public int IdGrupoBeneficiario
        {
            get;
            set;
        }

        public string TipoBeneficiario
        {
            get;
            set;
        }

        public int IdReferencia
        {
            get;
            set;
        }

        public int IdBanco
        {
            get;
            set;
        }

        public string CLABE
        {
            get;
            set;
        }

        public bool LeyendaCheque
        {
            get;
            set;
        }

        public decimal Saldo
        {
            get;
            set;
        }

        public decimal LimiteCredito
        {
            get;
            set;
        }

        public int DiasCredito
        {
            get;
            set;
        }

        public int IdCuenta
        {
            get;
            set;
        }
    }
}
