/*
 * Catalog facade for DispositivoInfo records, with only a constructor that hands the base a
 * DispositivoService.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class DispositivoFacade : CatalogFacade<DispositivoInfo, DispositivoService>
  {
    public DispositivoFacade()
      : base(new DispositivoService())
    { }
  }
}
