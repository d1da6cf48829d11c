/*
 * Holds one serializable address record: street and number strings, two cross streets, a postal
 * code and a Colonia, plus integer ids and nested objects for an AsentamientoHumano and a
 * Poblacion. Readers can dereference any member right after construction.
 */
using System;

namespace Miratix.Kernel.General
{
    [Serializable]
    public class DomicilioInfo
    {
        public string Calle { get; set; }
        
        public string NumeroExterior { get; set; }
        
        public string NumeroInterior { get; set; }

        public int IdAsentamientoHumano { get; set; }

        public AsentamientoHumanoInfo AsentamientoHumano { get; set; }
        

        public string Colonia { get; set; }
        
        public string CodigoPostal { get; set; }
        
        public string Cruce1 { get; set; }
        
        public string Cruce2 { get; set; }

        public int IdPoblacion { get; set; }

        public PoblacionInfo Poblacion { get; set; }



        
        /// <summary>
        /// Every string starts as empty and both nested objects are created here, so nothing is
        /// null. The two Id fields stay 0, and nothing in this class keeps them in step with the
        /// nested objects.
        /// </summary>
        public DomicilioInfo()
        {
            this.Calle = string.Empty;
            this.NumeroExterior = string.Empty;
            this.NumeroInterior = string.Empty;

            this.Colonia = string.Empty;
            this.CodigoPostal = string.Empty;
            this.Cruce1 = string.Empty;
            this.Cruce2 = string.Empty;

            this.Poblacion = new PoblacionInfo();
            this.AsentamientoHumano = new AsentamientoHumanoInfo();
        }
    }
}
