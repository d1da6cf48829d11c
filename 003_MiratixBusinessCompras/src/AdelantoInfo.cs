/*
 * Holds an advance document with AdelantoDetail lines, linking it to a purchase order (IdOrden,
 * FechaOrden) and to a payable (IdCuentaPorPagar, FechaCuentaPorPagar), along with a Porcentaje.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Compras
{
    public class AdelantoDetail : DocumentDetail
    {
        public AdelantoDetail()
        {
        }
    }

    [JsonObject]
    public class AdelantoInfo : DocumentInfo<AdelantoDetail>
    {
        public AdelantoInfo()
        {
            // Both link ids start as empty strings, not null, while the two dates keep DateTime's
            // default value.
            IdOrden = string.Empty;
            IdCuentaPorPagar = string.Empty;
        }

        #region Properties
        /// <summary>
        /// Propiedades de la orden de compra relacionada
        /// </summary>
        public string IdOrden { get; set; }
        public DateTime FechaOrden { get; set; }

        public decimal Porcentaje { get; set; }

        public string IdCuentaPorPagar { get; set; }
        public DateTime FechaCuentaPorPagar { get; set; }

        #endregion
    }
}
