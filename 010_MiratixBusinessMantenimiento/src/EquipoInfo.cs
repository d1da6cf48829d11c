/*
 * Holds one maintenance equipment record as a catalog entry: identifiers, serial and economic
 * numbers, last service data and purchase date. Text fields start empty so readers never get null,
 * and callers can only read the group and name.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    public class EquipoInfo : CatalogInfo
    {
        private GrupoEquiposInfo _Grupo;
        /// <summary>
        /// Internal so code in the same assembly can fill the name that Nombre exposes read-only.
        /// </summary>
        internal string _Nombre;
        public EquipoInfo()
        {
            NumEconomico = string.Empty;
            NumSerie = string.Empty;
            UltOrdenServicio = string.Empty;
            // The last service date defaults to the moment the object is built.
            FechaUltServicio = DateTime.Now;
            _Grupo = new GrupoEquiposInfo();
            _Nombre = string.Empty;
            FechaCompra = DateTime.Parse("1900 - 01 - 01");
        }

        public string NumEconomico { get; set; }
        public string NumSerie { get; set; }
        public int IdEquipoGrupo { get; set; }
        /// <summary>
        /// The group is created once in the constructor and never replaced.
        /// </summary>
        public GrupoEquiposInfo Grupo { get { return _Grupo; } }
        public ServicioTipo IdServicioTipo { get; set; }
        public DateTime FechaUltServicio { get; set; }
        public DateTime FechaCompra { get; set; }
        public string UltOrdenServicio { get; set; }
        public int IdPerfil { get; set; }
        public int IdLocalizacion { get; set; }
        public int IdCuenta { get; set; }
        public string Nombre { get { return _Nombre; } }


    }
}
