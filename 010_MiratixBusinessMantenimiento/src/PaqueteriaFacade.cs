/*
 * Exposes the HierarchyFacade operations for PaqueteriaInfo through a PaqueteriaService built with
 * its parameterless constructor.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class PaqueteriaFacade : HierarchyFacade<PaqueteriaInfo, PaqueteriaService>
    {
        #region Constructors

        public PaqueteriaFacade() : base(new PaqueteriaService())
        {

        }

        #endregion
    }
}
