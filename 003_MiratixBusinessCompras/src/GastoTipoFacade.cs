/*
 * Exposes expense types and a branch-scoped list of them returned as GastoTipoItem objects.
 */
using System;
using System.Collections.Generic;
using Miratix;
using Miratix.Kernel.Search;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Compras
{
    public class GastoTipoFacade : CatalogFacade<GastoTipoInfo, GastoTipoService>
    {
        public GastoTipoFacade() : base(new GastoTipoService()) { }


        public List<GastoTipoItem> LoadList(Guid sessionID, int IdSucursal)
        {
            ValidateSession(sessionID);
            // Starts as an empty list, so a failed load that HandlException returns from yields an
            // empty list rather than null; a successful call replaces it with the service's list.
            List<GastoTipoItem> Data = new List<GastoTipoItem>();
            try
            {
                Connection = DataServices.OpenConnection();
                GastoTipoService service = new GastoTipoService(sessionID, Connection);
                Data = service.LoadList(IdSucursal);
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return Data;
        }
    }
}
