/*
 * Holds a RutasPreventa catalog record, with ID fields for related catalogs and a RepartoDiario
 * list of RepartoDiarioItem entries. With OptOut, Json.NET writes every public member.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Business.Inventario;
using Miratix.Business.RH;
using System.Collections.Generic;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Geolocation;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class RutasPreventaInfo : CatalogInfo
    {
        /// <summary>
        /// Nombre, TipoReparto and RepartoDiario start non-null, so a new record serializes with
        /// empty values instead of nulls and the list can be appended to directly.
        /// </summary>
        public RutasPreventaInfo()
        {
            this.Nombre = String.Empty;
            this.TipoReparto = String.Empty;
            this.RepartoDiario = new List<Distribucion.RepartoDiarioItem>();
        }

        public string Nombre { get; set; }
        public int IdEstVen { get; set; }
        public int IdGama { get; set; }
        public int IdSegmento { get; set; }
        public int IdClienteGenerico { get; set; }
        public string TipoReparto { get; set; }
        public int IdRutaReparto { get; set; }
        public int IdVehiculo { get; set; }

        public int IdDispositivoCaptura { get; set; }

        public int IdCuenta { get; set; }

        public List<Distribucion.RepartoDiarioItem> RepartoDiario { get; set;}
    }
}
