/*
 * Catalog facade for mail senders, built on a RemitenteMailService that has no session and no
 * connection.
 */
namespace Miratix.Kernel.General
{
    using Miratix.Kernel.Business;

    public class RemitenteMailFacade : CatalogFacade<RemitenteMailInfo, RemitenteMailService>
    {
        #region Constructor's

        public RemitenteMailFacade()
            : base(new RemitenteMailService())
        {
        }

        #endregion
    }
}
