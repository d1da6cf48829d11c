/*
 * Data shapes for a crew document. TripulacionInfo is the header, holding the route, crew type,
 * capture device, vehicle, and departure and arrival times, and it carries TripulacionDetail
 * lines. Each line names one employee with a crew member type and a Base flag, plus name and code
 * strings.
 */
using System;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Data;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    public class TripulacionDetail : Miratix.Kernel.Business.DocumentDetail
    {
        public int IdEmpleado { get; set; }
        public int IdTripulanteTipo { get; set; }
        public bool Base { get; set; }

        public string NombreTripulanteTipo { get; set; }
        public string CodigoEmpleado { get; set; }
        public string NombreEmpleado { get; set; }
        public string CodigoPuesto { get; set; }

        /// <summary>
        /// The strings start empty so they are not null before being filled. CodigoPuesto is not
        /// set here and stays null.
        /// </summary>
        public TripulacionDetail()
        {
            NombreTripulanteTipo = string.Empty;
            CodigoEmpleado = string.Empty;
            NombreEmpleado = string.Empty;
            Base = false;
        }
    }

    /// <summary>
    /// OptOut makes Json.NET serialize every public member unless it is marked JsonIgnore.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class TripulacionInfo : Miratix.Kernel.Business.DocumentInfo<TripulacionDetail>
    {
        public int IdRuta { get; set; }
        public string TipoTripulacion { get; set; }
        public int IdDispositivoCaptura { get; set; }
        public int IdVehiculo { get; set; }
        public DateTimeOffset HoraSalida { get; set; }
        public DateTimeOffset HoraLlegada { get; set; }

        public TripulacionInfo()
        {
            TipoTripulacion = string.Empty;
        }
    }
}
