/*
 * FichaInfo is a document carrying an amount, a type id, an account id, an affectation type string
 * and free-text observations. Its constructor sets both strings empty so they start non-null.
 * FichaDetail adds nothing to the DocumentDetail base.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [System.Serializable]
    [Newtonsoft.Json.JsonObject(memberSerialization: Newtonsoft.Json.MemberSerialization.OptOut)]
    public partial class FichaInfo : DocumentInfo<FichaDetail>
    {
        public int IdTipoFicha { get; set; }
        public string TipoAfectacion { get; set; }
        public int IdCuentaAfectacion { get; set; }
        public decimal Importe { get; set; }
        public string Observaciones { get; set; }

        public FichaInfo() : base()
        {
            this.TipoAfectacion = string.Empty;
            this.Observaciones = string.Empty;
        }
    }

    [System.Serializable]
    public partial class FichaDetail : DocumentDetail
    {

        public FichaDetail() : base()
        {
        }
    }
}
