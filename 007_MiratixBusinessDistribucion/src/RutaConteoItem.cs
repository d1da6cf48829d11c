/*
 * A plain row with a route id, code, name and status fields. IdConteo is typed as a string, while
 * the other ids are ints.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    public class RutaConteoItem
    {

        public int IdRutaReparto { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public int IdStatus { get; set; }
        public string Status { get; set; }
        public string IdConteo { get; set; }
        public int IdStatusCierre { get; set; }                

    }
}
