/*
 * Describes one EquipoInformatica record: processor name and speed, RAM, disk capacity, IP address
 * and account, with its EquipoInfo embedded. It meets IClasificable through the Clasificaciones
 * list of ClasificacionValor. The constructor sets both strings to empty and creates Equipo and
 * the list, so a new instance has no null members.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EquipoInformaticaInfo : CatalogInfo, IClasificable
    {
        #region Propiedades
        public int IdEquipo { get; set; }
        public string Procesador { get; set; }
        public decimal VelocidadProcesador { get; set; }
        public decimal MemoriaRAM { get; set; }
        public decimal CapacidadHD { get; set; }
        public string DireccionIP { get; set; }
        public int IdCuenta { get; set; }
        [JsonProperty()]
        public EquipoInfo Equipo { get; internal set; }
        public List<ClasificacionValor> Clasificaciones { get; set; }
        #endregion

        #region Constructor
        public EquipoInformaticaInfo()
        {
            Procesador = String.Empty;
            DireccionIP = String.Empty;
            Equipo = new EquipoInfo();
            Clasificaciones = new List<ClasificacionValor>();
        }
        #endregion
    }
}
