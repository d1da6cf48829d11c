/*
 * Catalog facade for the digital store directory, built on a service created with no session and
 * no connection.
 */
using Miratix.Kernel.Business;
using Lorlerel.Custom;

namespace Lorlerel.Custom
{
    public class DirectorioAlmacenDigitalFacade : CatalogFacade<DirectorioAlmacenDigitalInfo, DirectorioAlmacenDigitalService>
    {
        public DirectorioAlmacenDigitalFacade() : base(new DirectorioAlmacenDigitalService())
        {
        }
    }
}
