/*
 * Catalog facade for EquipoInformaticaGrupoInfo records, adding nothing beyond a constructor over
 * EquipoInformaticaGrupoService.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class EquipoInformaticaGrupoFacade : CatalogFacade<EquipoInformaticaGrupoInfo, EquipoInformaticaGrupoService>
  {
    public EquipoInformaticaGrupoFacade()
      : base(new EquipoInformaticaGrupoService())
    { }
  }
}
