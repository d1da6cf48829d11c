/*
 * Business-unit settings: inventory behaviour, area and warehouse, invoicing series and last
 * invoice number, generic and billing customers, ticket formats, folio notification flags with a
 * percentage, default price list and discount group, and a branch record.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;
using System;

namespace Miratix.Business.Ventas
{
    public class UnidadNegocioInfo : CatalogInfo
    {
        /// <summary>
        /// Strings start empty and Sucursal starts as a new object, while the numeric ids stay 0
        /// and the flags false.
        /// </summary>
        public UnidadNegocioInfo()
        {
            Nombre = string.Empty;
            SerieFacturas = string.Empty;
            GLN = string.Empty;

            Sucursal = new Miratix.Kernel.Security.SucursalInfo();
        }
        
        public string Nombre { get; set; }
        public bool AfectarInventario { get; set; }
        public bool AfectarInvLinea { get; set; }
        public int IdArea { get; set; }
        public int IdAlmacen { get; set; }
        public bool EditarAlmacen { get; set; }
        public bool FactElectronica { get; set; }
        public string SerieFacturas { get; set; }
        public int UltimaFactura { get; set; }
        public int IdCFDSerie { get; set; }
        public int IdSerieDevoluciones { get; set; }
        public int IdClienteGenerico { get; set; }
        public int IdClienteFacturacion { get; set; }
        public int IdFormatoTicketComanda { get; set; }
        public int IdFormatoTicketPedimento { get; set; }
        public int IdFormatoTicketPOS { get; set; }
        public int IdFormatoTicketCortePOS { get; set; }
        public int IdFormatoTicketUbicacionPOS { get; set; }
        public string GLN { get; set; }
        public bool EnviarFacturas { get; set; }
        public bool NotificarFacturas { get; set; }
        public bool NotificarFoliosTerminar { get; set; }
        public Decimal PorcentajeFolios { get; set; }
        public int IdListaPreciosDefault { get; set; }
        public int IdGrupoDescuentosDefault { get; set; }
        public int IdCuenta { get; set; }
        /// <summary>
        /// Fully qualified because this namespace has its own SucursalInfo, which would win over
        /// the using directive; JsonProperty lets Json.NET assign the internal setter.
        /// </summary>
        [JsonProperty]
        public Miratix.Kernel.Security.SucursalInfo Sucursal { get; internal set; }
    }
}
