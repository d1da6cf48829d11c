/*
 * A named process attached to a settlement concept through ConceptoFiniquito.Procesos. The
 * constructor sets all three strings to empty, so none of them serializes as null.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class FiniquitoProceso
    {
        public int IdProceso
        {
            get; set;
        }
        public string Nombre
        { get; set; }
        public string Descripcion
        { get; set; }
        public string Proceso
        { get; set; }
       
        public FiniquitoProceso()
        {
            Nombre = string.Empty;
            Descripcion = string.Empty;
            Proceso = string.Empty;
        }
    }
}
