/*
 * Plain record of an id, a Codigo and a Nombre with Fisica and Moral flags, like RegimenFiscal
 * plus a code; its strings start null.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class UsoCFDI
    {
        public UsoCFDI()
        {
        }

        public int ID { get; set; }
        
        public string Codigo { get; set; }
        
        public string Nombre { get; set; }

        public bool Fisica { get; set; }

        public bool Moral { get; set; }
    }
}
