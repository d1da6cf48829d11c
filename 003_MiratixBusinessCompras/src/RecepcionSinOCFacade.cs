/*
 * Exposes RecepcionSinOC documents through the generic document facade, adding only Deserialize;
 * it turns JSON into a RecepcionSinOCInfo through the service on the facade's current connection
 * and transaction, with no session check.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace Miratix.Business.Compras
{
    public class RecepcionSinOCFacade : DocumentFacade<RecepcionSinOCInfo, RecepcionSinOCDetail,
        RecepcionSinOCService>
    {
        public RecepcionSinOCFacade() : base(new RecepcionSinOCService())
        {
        }

        #region Members

        public RecepcionSinOCInfo Deserialize(Guid sessionID, JObject recepcionJson)
        {
            RecepcionSinOCService service = new RecepcionSinOCService(sessionID, Connection, Transaction);
            RecepcionSinOCInfo recepcion = service.Deserialize(recepcionJson);
            return recepcion;
        }

        #endregion
    }
}
