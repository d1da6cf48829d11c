/*
 * Plain record of an id, a Nombre and Fisica and Moral flags; the constructor sets nothing, so
 * Nombre starts null.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class RegimenFiscal
    {
        public RegimenFiscal()
        {
        }

        public int ID { get; set; }
        
        public string Nombre { get; set; }

        public bool Fisica { get; set; }

        public bool Moral { get; set; }
    }
}
