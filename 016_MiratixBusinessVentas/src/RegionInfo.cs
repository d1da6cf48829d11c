/*
 * Holds one region's catalog data: a name, which starts empty rather than null, and an account id.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Ventas { 
    public class RegionInfo : CatalogInfo
    {
        public RegionInfo()
        {
            Nombre = String.Empty;
        }

        public string Nombre { get; set; }

        public int IdCuenta { get; set; }
    }
}
