/*
 * Holds an area's name, account id, current corte id and turnos; AreaService.GetDetail fills it.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Inventario
{
	public class AreaInfo: CatalogInfo
	{
		public AreaInfo ()
		{
			Nombre = string.Empty;
            IdCuenta = 0;
            Turnos = new List<TurnoItem>();
		}
		public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        /// <summary>
        /// Written by AreaService; outside the assembly it is readable through IdCorteActual.
        /// </summary>
        internal Guid _IdCorteActual;
        public Guid IdCorteActual { get { return _IdCorteActual; } }
        [JsonProperty]
        public List<TurnoItem> Turnos { get; set; }
	}
}
