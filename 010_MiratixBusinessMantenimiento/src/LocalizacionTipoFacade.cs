/*
 * Lists location types for one branch under a validated session, and otherwise exposes the catalog
 * operations inherited from CatalogFacade.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    public class LocalizacionTipoFacade : CatalogFacade<LocalizacionTipoInfo, LocalizacionTipoService>
    {
        #region Constructors

        public LocalizacionTipoFacade()
            : base(new LocalizacionTipoService())
        { }

        #endregion

        #region Methods

        public List<LocalizacionTipoItem> LoadList(System.Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);

            List<LocalizacionTipoItem> infoList = new List<LocalizacionTipoItem>();
            // The shared Connection and Service properties are overwritten on every call. A
            // failure passed to HandlException that does not rethrow leaves the empty list from
            // above as the result, and finally closes the connection in every case.
            try
            {
                Connection = Data.DataServices.OpenConnection();
                Service = new LocalizacionTipoService(sessionID, Connection);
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
