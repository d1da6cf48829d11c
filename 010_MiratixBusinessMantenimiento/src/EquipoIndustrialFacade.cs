/*
 * Catalog facade for EquipoIndustrialInfo records, adding only a constructor over
 * EquipoIndustrialService.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class EquipoIndustrialFacade : CatalogFacade<EquipoIndustrialInfo, EquipoIndustrialService>
  {
    public EquipoIndustrialFacade()
      : base(new EquipoIndustrialService())
    { }
  }
}
