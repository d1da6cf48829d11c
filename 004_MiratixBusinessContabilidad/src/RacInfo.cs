/*
 * Holds a Rac header, with its name and the id of the poliza profile it belongs to, plus its
 * movement lines. The list starts empty so lines can be added at once.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [Serializable()]
    public class RacInfo : CatalogInfo
    {
        public RacInfo()
        {
            this.Nombre = string.Empty;
            this.Movimientos = new List<MovimientoItem>();
        }

        public string Nombre { get; set; }

        public int IdPolizaPerfil { get; set; }
        
        public List<MovimientoItem> Movimientos { get; set; }
    }
}
