/*
 * Holds one warehouse catalog record, extending CatalogInfo and implementing IClasificable: a
 * name, flags for negative stock, physical count capture and access and article restrictions, area
 * and account ids, and a list of classification values.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using System.Collections.Generic;

namespace Miratix.Business.Inventario
{
    public class AlmacenInfo : CatalogInfo, IClasificable
    {
        #region Constructors
        public  AlmacenInfo()
        {
            Nombre = string.Empty;
            PermiteNegativos = false;
            ReqCapturaFisico = false;
            IdArea = 0;
            IdCuenta = 0;
            // Starting with an empty list lets callers add classifications without a null check.
            Clasificaciones = new List<ClasificacionValor>();
        }
        #endregion
        #region Propiedades
        public string Nombre { get; set; }
        public bool PermiteNegativos { get; set; }
        public bool ReqCapturaFisico { get; set; }
        public bool RestriccionAccesos { get; set; }
        public bool RestriccionArticulos { get; set; }
        public int IdArea { get; set; }
        public int IdCuenta { get; set; }
        public List<ClasificacionValor> Clasificaciones { get; set; }

        #endregion
    }
}
