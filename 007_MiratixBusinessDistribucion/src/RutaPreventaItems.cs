/*
 * Two plain row types. RutasPreventaItem keys on IdRuta rather than ID and has no interface.
 * RepartoDiarioItem pairs a Dia number and its text with a RutaReparto.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    public class RutasPreventaItem
    {
        public int IdRuta { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string TipoPDA { get; set; }
        public int IdRutaAux { get; set; }
        public string CodigoReparto { get; set; }
    }

    public class RepartoDiarioItem
    {
        public int Dia { get; set; }
        public string DiaText { get; set; }
        public int IdRutaReparto { get; set; }
        public string RutaReparto { get; set; }
    }
}
