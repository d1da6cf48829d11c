/*
 * Person record with name parts, phone numbers, email and a home address that nests a locality.
 */
using System;
using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    [Serializable()]
    public class PersonaInfo : CatalogInfo
    {
        public string Nombre { get; set; }
        public string ApellidoPaterno { get; set; }
        public string ApellidoMaterno { get; set; }
        public string TelefonoCasa { get; set; }
        public string TelefonoOficina { get; set; }
        public string Celular { get; set; }
        public string Correo { get; set; }

        [JsonProperty]
        public DomicilioInfo Domicilio { get; internal set; }

        /// <summary>
        /// Domicilio and its Poblacion are built up front, so PersonaService.GetDetail can write
        /// address fields without null checks. Every text field starts empty, which keeps the
        /// Nombre.Trim() check in ValidateInfo from meeting null on a fresh object.
        /// </summary>
        public PersonaInfo()
        {
            this.Domicilio = new DomicilioInfo();
            this.Domicilio.Poblacion = new PoblacionInfo();

            this.Nombre = string.Empty;
            this.ApellidoPaterno = string.Empty;
            this.ApellidoMaterno = string.Empty;
            this.TelefonoCasa = string.Empty;
            this.TelefonoOficina = string.Empty;
            this.Celular = string.Empty;
            this.Correo = string.Empty;

        }
    }

}
