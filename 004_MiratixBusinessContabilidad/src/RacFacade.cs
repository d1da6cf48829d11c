/*
 * Turns a JSON payload into a MovimientoItem by delegating to a RacService that is built with the
 * caller's session and no connection, because deserializing needs no database.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using Newtonsoft.Json;

namespace Miratix.Business.Contabilidad
{
    public class RacFacade : CatalogFacade<RacInfo, RacService>
    {
        public MovimientoItem CreateMovimiento(Guid sessionID, string json)
        {
            MovimientoItem item = new MovimientoItem(sessionID);

            try
            {

                this.Service = new RacService(sessionID);
                // Replaces the item built above with the deserialized one. The preset item is
                // returned only when this call fails and HandlException returns.
                item = Service.CreateMovimiento(json);

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {

            }

            return item;
        }

        public RacFacade()
            : base(new RacService())
        {
        }
    }
}
