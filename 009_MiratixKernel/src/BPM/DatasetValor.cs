/*
 * A tracked fixed value of a dataset, pairing a label with a value string and an integer
 * Agrupador.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class DatasetValor : TrackableItem
    {
        public string Etiqueta { get; set; }
        public string Valor { get; set; }
        public int Agrupador { get; set; }
    }
}
