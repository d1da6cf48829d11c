/*
 * Serial number record for a stock article: serial text, cost, location id and name, entry and
 * expiry dates, lot id and status, tracked through TrackableItem.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario
{
    public class SerieInfo : TrackableItem
    {
        #region Properties
        public int IdArticuloStock { get; set; }
        public String NumeroSerie { get; set; }
        public Decimal Costo { get; set; }
        public int IdUbicacion { get; set; }
        public string Ubicacion { get; set; }
        public DateTimeOffset FechaIngreso { get; set; }
        public DateTimeOffset FechaCaducidad { get; set; }
        public int IdLote { get; set; }
        public string Estatus { get; set; }
        #endregion
    }
}
