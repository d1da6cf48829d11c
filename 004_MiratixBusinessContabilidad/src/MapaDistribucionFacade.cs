/*
 * Catalog facade for MapaDistribucionInfo, adding nothing beyond the base behaviour.
 */
using Miratix.Kernel.Business;


namespace Miratix.Business.Contabilidad
{
    public class MapaDistribucionFacade: CatalogFacade<MapaDistribucionInfo, MapaDistribucionService>
    {
        public MapaDistribucionFacade():base(new MapaDistribucionService())
        {}
    }
}
