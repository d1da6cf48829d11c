/*
 * Holds one cost-center record: a name, an account id and a business-segment id; Nombre starts
 * empty while both ids default to 0.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class CentroCostoInfo : CatalogInfo
    {
        #region Properties
        public string Nombre { get; set; }

        public int IdCuenta { get; set; }

        public int IdSegmentoNegocio { get; set; }

        #endregion

        #region Constructors
        public CentroCostoInfo():base()
        {
            Nombre = String.Empty;    
        }
        #endregion

    }
}
