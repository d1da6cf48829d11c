/*
 * Sales view of an article: name, model, stock, unit, brand and flow ids, a tax-included flag and
 * per-zone tax assignments, plus nested stock and unit objects. The constructor fills the strings,
 * the list and both nested objects, so none of them starts null.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miratix.Business.Ventas
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ArticuloInfo : EntidadContable
    {
        public ArticuloInfo()
        {
            Nombre = string.Empty;
            Modelo = string.Empty;
            ArticuloStock = new ArticuloStockInfo();
            Impuestos = new List<ImpuestoAsignacionZonaInfo>();
            UnidadMedida = new UnidadMedidaInfo();
        }
        
        public string Nombre { get; set; }
        public int IdArticuloStock { get; set; }
        /// <summary>
        /// JsonProperty lets Json.NET set this and UnidadMedida through their internal setters when
        /// deserializing.
        /// </summary>
        [JsonProperty]
        public ArticuloStockInfo ArticuloStock { get; internal set; }
        public int IdUnidadMedida { get; set; }
        public int IdMarca { get; set; }
        public string Modelo { get; set; }
        public int IdEstCom { get; set; }
        public int IdFlujo { get; set; }
        public bool ImpuestoIncluido { get; set; }
        public List<ImpuestoAsignacionZonaInfo> Impuestos { get; set; }
        [JsonProperty]
        public UnidadMedidaInfo UnidadMedida { get; internal set; }
    }
}
