/*
 * Holds one movement line of a Rac as a serializable trackable item. RacService fills it from
 * database rows or from JSON and saves it through its detail procedures, and it keeps the session
 * it was created under.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Detail of Document
    /// </summary>
    [Serializable()]
    public class MovimientoItem : TrackableItem
    {
        protected internal Guid SessionID;

        public int IdCuenta { get; set; }
        public int IdEntidad { get; set; }

        public string TipoRenglon { get; set; }
        public string Afectador { get; set; }
        public int IdImporte { get; set; }
        public int Orden { get; set; }
        public bool Rojo { get; set; }

        public MovimientoItem(Guid sessionID)
        {
            this.SessionID = sessionID;
        }
    }
}
