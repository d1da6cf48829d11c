/*
 * A flat row that holds the vale identifier, dates, route, client and status as plain strings,
 * with totals stored as assigned values instead of being computed from detail lines.
 */
using System;

namespace Miratix.Business.Distribucion {
    public class ValePagoPendiente {
        public string IdVale { get; set; }
        public DateTime FechaCaptura { get; set; }
        public DateTime FechaCarga { get; set; }
        public DateTime FechaVencimiento { get; set; }
        public string RutaReparto { get; set; }
        public string Cliente { get; set; }
        public string Estatus { get; set; }
        public decimal TotalCantidad { get; set; }
        public decimal Total { get; set; }
    }
}
