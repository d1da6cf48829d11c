/*
 * Lists telephone networks for one branch under a validated session, besides the catalog
 * operations inherited from CatalogFacade.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    public class RedTelefonicaFacade : CatalogFacade<RedTelefonicaInfo, RedTelefonicaService>
    {
        #region Constructors

        public RedTelefonicaFacade()
            : base(new RedTelefonicaService())
        { }

        #endregion

        #region Methods

        public List<RedTelefonicaItem> LoadList(System.Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);

            List<RedTelefonicaItem> infoList = new List<RedTelefonicaItem>();
            // The shared Connection and Service properties are replaced on each call. When
            // HandlException returns instead of throwing, the caller gets the empty list created
            // above, and finally closes the connection in every case.
            try
            {
                Connection = Data.DataServices.OpenConnection();
                Service = new RedTelefonicaService(sessionID, Connection);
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
