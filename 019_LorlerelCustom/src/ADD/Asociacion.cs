/*
 * Holds a date, a TipoPol value and a folio together with a list of Movimiento rows, each carrying
 * an account, a reference, an amount, a concept and a UUID.
 */
using System;
using System.Collections.Generic;

namespace Lorlerel.Custom.ADD
{
    public class Asociacion
    {
        public DateTime Fecha { get; set; }
        public int TipoPol { get; set; }
        public string Folio { get; set; }
        public List<Movimiento> Movimientos { get; set; }

        public Asociacion()
        {
            // Starts with an empty list, so callers can add movements without a null check.
            Movimientos = new List<Movimiento>();
        }
    }

    public class Movimiento
    {
        public string Cuenta { get; set; }
        public string Referencia { get; set; }
        public decimal Importe { get; set; }
        public string Concepto { get; set; }
        public string UUID { get; set; }
    }
}
