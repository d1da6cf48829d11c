/*
 * Holds one Huella record as a string, along with a code, an identifier, a version number and an
 * active flag.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.RH
{
    public class HuellaItem : TrackableItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public int Identificador { get; set; }
        public string Huella { get; set; }
        public int Version { get; set; }
        public bool Activo { get; set; }


        /// <summary>
        /// Only Codigo gets a default, so Huella starts null.
        /// </summary>
        public HuellaItem() {
            Codigo = string.Empty;
        }

    }
}
