/*
 * Catalog facade for EquipoInformaticaInfo records whose only member hands the base an
 * EquipoInformaticaService.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class EquipoInformaticaFacade : CatalogFacade<EquipoInformaticaInfo, EquipoInformaticaService>
  {
    public EquipoInformaticaFacade()
      : base(new EquipoInformaticaService())
    { }
  }
}
