/*
 * Catalog record that extends a security-module branch with the IdSerie* ids and
 * IdSegmentoNegocio. Identity data such as the company is not stored here but read through the
 * wrapped SucursalBase.
 */
using Miratix.Kernel;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class SucursalInfo : CatalogInfo
    {
        #region Constructors

        public SucursalInfo()
        {
            // SucursalBase is created up front so that Empresa, which reads through it, does not
            // dereference null on a freshly built instance.
            this.SucursalBase = new Miratix.Kernel.Security.SucursalInfo();
        }

        #endregion

        #region Properties

        public Miratix.Kernel.Security.SucursalInfo SucursalBase { get; set; }

        /// <summary>
        /// Read-only; it always reflects whichever SucursalBase is currently assigned, so replacing
        /// SucursalBase changes it too.
        /// </summary>
        public Miratix.Kernel.Security.EmpresaInfo Empresa
        {
            get
            {
                return this.SucursalBase.Empresa;
            }
        }

        public int IdSerieIngreso { get; set; }

        public int IdSerieCargo { get; set; }

        public int IdSerieCredito { get; set; }

        public int IdSeriePago { get; set; }

        public int IdSerieNomina { get; set; }

        public int IdSegmentoNegocio { get; set; }

        #endregion
    }
}
