/*
 * Snapshot of one lot: id, dates, available quantities in several forms, unit flags and factor,
 * valuation method, reserved, in-transit and cost amounts, and location. The empty constructor
 * leaves dates at DateTimeOffset.MinValue and strings null.
 */
using System;

namespace Miratix.Business.Inventario
{
    public class LoteInfo
    {
        public int ID { get; set; }
        public DateTimeOffset Fecha { get; set; }
        public DateTimeOffset FechaIngreso { get; set; }
        public DateTimeOffset FechaCaducidad { get; set; }
        public decimal Disponible { get; set; }
        public decimal CantidadDisponible { get; set; }
        /// <summary>
        /// Unlike the other quantities this one is an int, so it holds whole units only.
        /// </summary>
        public int UnidadesDisponible { get; set; }
        public decimal CantidadesBase { get; set; }
        public decimal UnidadesBase { get; set; }
        public bool Base { get; set; }
        public bool Paquete { get; set; }
        public bool Fraccionable { get; set; }
        public decimal Factor { get; set; }
        public string MetodoValuacion { get; set; }
        public decimal Apartado { get; set; }
        public decimal Transito { get; set; }
        public decimal Costo { get; set; }
        public int IdUbicacion { get; set; }
        public string NombreUbicacion { get; set; }

        public LoteInfo()
        {
        }
    }
}
