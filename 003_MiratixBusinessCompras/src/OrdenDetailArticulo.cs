/*
 * Order line for an inventory article, adding the article and its unit of measure as objects; both
 * start non-null, and Json.NET can set both despite their internal setters.
 */
using Miratix.Business.Inventario;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    public class OrdenDetailArticulo : OrdenDetail
    {
        [JsonProperty]
        public ArticuloInfo Articulo { get; internal set; }
        [JsonProperty]
        public UnidadMedidaInfo UnidadMedida { get; internal set; }
        public OrdenDetailArticulo()
        {
            this.Articulo         = new ArticuloInfo();
            UnidadMedida          = new UnidadMedidaInfo();
        }
    }
}
