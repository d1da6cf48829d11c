/*
 * Lists software records for one branch under a validated session, on top of the catalog
 * operations inherited from CatalogFacade.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    public class SoftwareFacade : CatalogFacade<SoftwareInfo, SoftwareService>
    {
        #region Constructors
        public SoftwareFacade()
            : base(new SoftwareService())
        { }

        #endregion

        #region Methods

        public List<SoftwareItem> LoadList(System.Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);

            List<SoftwareItem> infoList = new List<SoftwareItem>();
            // The shared Connection and Service properties are replaced on every call. A failure
            // that HandlException absorbs without rethrowing returns the empty list created above,
            // and the connection is closed in finally.
            try
            {
                Connection = Data.DataServices.OpenConnection();
                Service = new SoftwareService(sessionID, Connection);
                infoList = Service.LoadList(idSucursal);
            }
            catch (System.Exception e)
            {
                HandlException(e);
            }
            finally
            {
                Data.DataServices.CloseConnection(Connection);
            }
            return infoList;
        }

        #endregion
    }
}
