using System;

namespace Miratix.Kernel.General
{
    /// <summary>
    /// Elemento de la lista de impresoras (dbo.fxImpresorasCBO), escrito desde ImpresorasController de 017.
    /// </summary>
    public class ImpresoraItem
    {
        public Int32 ID { get; set; }

        public String Codigo { get; set; }

        public String Nombre { get; set; }
    }
}
