/*
 * Catalog facade for GrupoRefrigeradoresInfo records whose only member hands the base a
 * GrupoRefrigeradoresService.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class GrupoRefrigeradoresFacade : CatalogFacade<GrupoRefrigeradoresInfo, GrupoRefrigeradoresService>
  {
    public GrupoRefrigeradoresFacade() : base(new GrupoRefrigeradoresService())
    { }
  }
}
