/*
 * Service catalog record with name, structure, flow, account, tax-category and unit ids, flags for
 * free use and taxes included, and per-zone tax assignments. The constructor sets the name, tax
 * list and nested fiscal category so none starts null, and JsonProperty lets Json.NET fill that
 * category through its internal setter.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miratix.Business.Ventas
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ServicioInfo : CatalogInfo
    {

        public ServicioInfo()
        {
            Nombre = string.Empty;
            Impuestos = new List<ImpuestoAsignacionZonaInfo>();
            CategoriaFiscal = new CategoriaArticulosInfo();
        }
        
        public string Nombre { get; set; }
        public int IdEstructuraComercial { get; set; }
        public int IdFlujo { get; set; }
        public int IdCuenta { get; set; }
        public bool ImpuestoIncluido { get; set; }
        public bool Libre { get; set; }
        public int IdCategoriaFiscal { get; set; }
        public int IdUnidadMedida { get; set; }
        [JsonProperty]
        public CategoriaArticulosInfo CategoriaFiscal { get; internal set; }
        public List<ImpuestoAsignacionZonaInfo> Impuestos { get; set; }
    }
}
