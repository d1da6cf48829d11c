/*
 * Extends a budget line with its budget category object, which the attribute lets deserialization
 * set.
 */
using Miratix.Business.Contabilidad;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    class PresupuestoCategoriaDetail : PresupuestosDetail
    {
        [JsonProperty]
        public CategoriasPresupuestalesInfo CategoriaPresupuestal { get; internal set; }
    }
}
