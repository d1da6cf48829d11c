/*
 * Service catalog record with a name, a free flag, the last recorded cost, an account and its tax
 * assignments. The constructor makes the name and the list non-null and sets UltimoCosto to zero.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ServicioInfo : CatalogInfo
    {
        public ServicioInfo()
        {
            Nombre = string.Empty;

            UltimoCosto = decimal.Zero;

            Impuestos = new List<ImpuestoAsignacionInfo>();
        }

        public string Nombre { get; set; }

        public bool Libre { get; set; }

        public decimal UltimoCosto { get; set; }

        public int IdCuenta { get; set; }
        
        public List<ImpuestoAsignacionInfo> Impuestos { get; set; }
    }
}
