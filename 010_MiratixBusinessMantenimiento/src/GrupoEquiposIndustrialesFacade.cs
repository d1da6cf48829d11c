/*
 * Catalog facade for GrupoEquiposIndustrialesInfo records, adding only a constructor that builds a
 * GrupoEquiposIndustrialesService.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class GrupoEquiposIndustrialesFacade : CatalogFacade<GrupoEquiposIndustrialesInfo, GrupoEquiposIndustrialesService>
  {
    public GrupoEquiposIndustrialesFacade() : base(new GrupoEquiposIndustrialesService())
    { }
  }
}
