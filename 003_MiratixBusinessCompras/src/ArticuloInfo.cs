/*
 * Catalog record for an article used in purchasing, linking its name to a flow, a stock record, an
 * account and its tax assignments. The constructor fills the name, the stock object and the tax
 * list, so a new instance has none of them null when it is serialized or read.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ArticuloInfo : CatalogInfo
    {
        public ArticuloInfo()
        {
            Nombre = string.Empty;

            ArticuloStock = new ArticuloStockInfo();

            Impuestos = new List<ImpuestoAsignacionInfo>();
        }

        public string Nombre { get; set; }

        public int IdFlujo { get; set; }

        public int IdArticuloStock { get; set; }

        public int IdCuenta { get; set; }

        public ArticuloStockInfo ArticuloStock { get; set; }

        public List<ImpuestoAsignacionInfo> Impuestos { get; set; }
    }
}
