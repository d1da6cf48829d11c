/*
 * Catalog facade for CausaBajaInfo records, adding nothing beyond the base behaviour over
 * CausaBajaService.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class CausaBajaFacade : CatalogFacade<CausaBajaInfo, CausaBajaService>
  {
    public CausaBajaFacade()
      : base(new CausaBajaService())
    { }
  }
}
