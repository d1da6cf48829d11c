/*
 * A tracked dataset parameter with a name, a label and an expression; the constructor sets all
 * three to empty strings, so none is null on a new instance.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class DatasetParametro : TrackableItem
    {
        public string Nombre { get; set; }
        public string Etiqueta { get; set; }
        public string Expression { get; set; }

        public DatasetParametro() : base()
        {
            Nombre = string.Empty;
            Etiqueta = string.Empty;
            Expression = string.Empty;
        }
    }
}
