/*
 * Catalog record with a Nombre, an account id, a ConceptoLibre flag, an article category and a
 * list of tax assignments. A new instance has an empty Nombre, an empty tax list and a created
 * CategoriaArticulosInfo whose setter is internal.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class NotaConceptoInfo : CatalogInfo
    {
        public NotaConceptoInfo()
        {
            Nombre = string.Empty;
            Impuestos = new List<ImpuestoAsignacionInfo>();
            CategoriaArticulo = new CategoriaArticulosInfo();
        }

        public string Nombre { get; set; }

        public int IdCuenta { get; set; }

        public bool ConceptoLibre { get; set; }

        public int IdCategoriaArticulo { get; set; }

        public CategoriaArticulosInfo CategoriaArticulo { get; internal set; }

        public List<ImpuestoAsignacionInfo> Impuestos { get; set; }

    }

}
