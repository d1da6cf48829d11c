/*
 * One client row of a restructuring. It holds the new branch, zone, route and frequency codes, the
 * previous IDs, an error flag with its text, and a destination client. The row inherits from
 * TrackableItem, whose State lets ReestructuraInsert keep only ADDED or UNCHANGED rows. The stored
 * procedures read these values as parameters, and the job sends them to
 * ActualizaReestructuraOniliDorrivan.
 */
using Miratix.Kernel.Business;

using System;

namespace FensaLin.Custom.Distribucion
{
    public class ReestructuraDistribucionDetail : TrackableItem
    {
        public int IdReestructuraDet { get; set; }
        public int IdCliente { get; set; }
        public int IdReestructuraTit { get; set; }
        public string Referencia { get; set; }
        public string CodigoSucursal { get; set; }
        public string CodigoZona { get; set; }
        public string CodigoRuta { get; set; }
        public string CodigoFrecuencia { get; set; }
        public int IdSucursalAnt { get; set; }
        public int IdZonaAnt { get; set; }
        public int IdRutaAnt { get; set; }
        public int IdFrecuenciaAnt { get; set; }
        public bool Error { get; set; }
        public string ErrorText { get; set; }
        public int IdClienteDestino { get; set; }
        public string CodigoClienteDorrivan { get; set; }
        public DateTime fechaIni { get; set; }
        public DateTime fechaFin { get; set; }

        /// <summary>
        /// Numbers default to 0, strings to empty and dates to 1900-01-01. IdClienteDestino is left
        /// at 0 and CodigoClienteDorrivan at null, because neither is set here.
        /// </summary>
        public ReestructuraDistribucionDetail()
        {
            IdReestructuraDet = 0;
            IdCliente = 0;
            IdReestructuraTit = 0;
            Referencia = String.Empty;
            CodigoSucursal = String.Empty;
            CodigoZona = String.Empty;
            CodigoRuta = String.Empty;
            CodigoFrecuencia = String.Empty;
            IdSucursalAnt = 0;
            IdZonaAnt = 0;
            IdRutaAnt = 0;
            IdFrecuenciaAnt = 0;
            Error = false;
            ErrorText = "";
            fechaIni = new DateTime(1900, 1, 1);
            fechaFin = new DateTime(1900, 1, 1);
        }
    }
}
