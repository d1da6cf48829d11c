/*
 * Catalog facade for DispositivoGrupoInfo records, adding nothing beyond a constructor over
 * DispositivoGrupoService.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class DispositivoGrupoFacade : CatalogFacade<DispositivoGrupoInfo, DispositivoGrupoService>
  {
    public DispositivoGrupoFacade()
      : base(new DispositivoGrupoService())
    { }
  }
}
