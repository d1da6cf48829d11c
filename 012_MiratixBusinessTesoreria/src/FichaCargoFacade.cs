/*
 * Exposes the generic DocumentFacade operations for FichaCargo documents and adds no members. It
 * is backed by a FichaCargoService built with that service's parameterless constructor.
 */
namespace Miratix.Business.Tesoreria
{
    using Miratix.Data;
    using Miratix.Kernel;
    using Miratix.Kernel.Business;
    using static Miratix.Kernel.Server;
    using Miratix.Kernel.Tracing;

    public class FichaCargoFacade : DocumentFacade<FichaCargoInfo, FichaCargoDetail, FichaCargoService>
    {

        public FichaCargoFacade()
            : base(new FichaCargoService())
        { }

    }
}
