/*
 * Lists workshops filtered by service type and branch under a validated session, besides the
 * inherited catalog operations.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    public class TallerFacade : CatalogFacade<TallerInfo, TallerService>
    {
        #region Methods

        public List<TallerItem> LoadList(System.Guid sessionID, int IdTipoServicio, int IdSucursal)
        {
            ValidateSession(sessionID);

            List<TallerItem> table = null;
            // The table starts as null, so if HandlException returns without throwing, the caller
            // gets null rather than an empty list. Each call also overwrites the shared Connection
            // and Service properties.
            try
            {
                Connection = Data.DataServices.OpenConnection();
                Service = new TallerService(sessionID, Connection);
                table = Service.LoadList(IdTipoServicio, IdSucursal);
            }
            catch (System.Exception e)
            {
                HandlException(e);
            }
            finally
            {
                Data.DataServices.CloseConnection(Connection);
            }
            return table;
        }

        #endregion

        #region Constructors

        public TallerFacade()
            : base(new TallerService())
        {

        }

        #endregion
    }
}
