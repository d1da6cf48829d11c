/*
 * A plain record with an ID, two DateTimeOffset values that keep their UTC offsets, a Cantidad
 * count, a Completado flag and an Estatus string.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    public class LoteImpresionCfdiItem
    {
        public int ID { get; set; }
        public DateTimeOffset FechaLote { get; set; }
        public DateTimeOffset FechaComprobantes { get; set; }
        public int Cantidad { get; set; }
        public bool Completado { get; set; }       
        public string Estatus { get; set; }        
    }
}
