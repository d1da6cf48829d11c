/*
 * Plain tax-type record with an id, a code and a name plus Traslado, Retencion and Local flags;
 * ImpuestoInfo creates one for its TipoImpuesto.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class TipoImpuestoInfo
    {
        public TipoImpuestoInfo() 
        {
        }
        
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool Traslado { get; set; }
        public bool Retencion { get; set; }
        public bool Local { get; set; }

    }
}
