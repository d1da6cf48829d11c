/*
 * Holds one Chequera record: name, linked bank account, format id, cheque and transfer folio
 * numbers and an account id, with every public property serialized by Newtonsoft.Json.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    [JsonObject(MemberSerialization.OptOut)]

    public class ChequeraInfo : CatalogInfo
    {

        public ChequeraInfo()
        {
            Nombre = string.Empty;
        }

        public string Nombre
        {
            get;
            set;
        }
        /// <summary>
        /// The Entity attribute ties IdCuentaBancaria to CuentaBancariaService and
        /// CuentaBancariaInfo under the label Cuenta Bancaria.
        /// </summary>
        [Entity("Cuenta Bancaria", typeof(CuentaBancariaService), typeof(CuentaBancariaInfo))]
        public int IdCuentaBancaria
        {
            get;
            set;
        }
        public int IdFormato
        {
            get;
            set;
        }
        public int FolioCheque
        {
            get;
            set;
        }
        public int FolioTransferencia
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
