/*
 * Catalog facade for ComplementoInfo records that adds nothing to the base over
 * ComplementoService.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class ComplementoFacade : CatalogFacade<ComplementoInfo, ComplementoService>
  {
    public ComplementoFacade()
      : base(new ComplementoService())
    { }
  }
}
