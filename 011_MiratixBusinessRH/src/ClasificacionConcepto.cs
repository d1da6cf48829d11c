/*
 * Classification of a settlement concept, with an id, Descripcion and Tipo. Only Descripcion is
 * preset to empty, so Tipo can serialize as null.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ClasificacionConcepto
    {
        public int IdClasificacionConcepto
        {
            get; set;
        }
        public string Descripcion
        { get; set; }
        public string Tipo
        { get; set; }

        public ClasificacionConcepto()
        {
            Descripcion = string.Empty;
        }
        
    }
}
