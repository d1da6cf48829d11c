/*
 * Lists license types for one branch under a validated session, on top of the catalog operations
 * inherited from CatalogFacade.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    public class TipoLicenciaFacade : CatalogFacade<TipoLicenciaInfo, TipoLicenciaService>
    {
        #region Constructors

        public TipoLicenciaFacade()
            : base(new TipoLicenciaService())
        { }

        #endregion

        #region Methods

        public List<TipoLicenciaItem> LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);

            List<TipoLicenciaItem> infoList = new List<TipoLicenciaItem>();
            // Every call opens its own connection and replaces the shared Connection and Service
            // properties. When HandlException returns instead of throwing, the empty list created
            // above is returned, and finally closes the connection regardless.
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new TipoLicenciaService(sessionID, Connection);
                infoList = Service.LoadList(idSucursal);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return infoList;
        }

        #endregion
    }
}
