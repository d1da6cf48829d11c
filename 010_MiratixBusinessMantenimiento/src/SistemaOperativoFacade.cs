/*
 * Lists operating systems for one branch under a validated session, and otherwise exposes the
 * catalog operations inherited from CatalogFacade.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    public class SistemaOperativoFacade: CatalogFacade<SistemaOperativoInfo, SistemaOperativoService>
    {
        #region Constructors
        
        public SistemaOperativoFacade()
            : base(new SistemaOperativoService())
        { }

        #endregion

        #region Methods

        public List<SistemaOperativoItem> LoadList(System.Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);

            List<SistemaOperativoItem> infoList = new List<SistemaOperativoItem>();
            // Each call opens a fresh connection and overwrites the shared Connection and Service
            // properties. If HandlException returns rather than throws, the empty list created
            // above is the result, and finally closes the connection either way.
            try
            {
                Connection = Data.DataServices.OpenConnection();
                Service = new SistemaOperativoService(sessionID, Connection);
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
