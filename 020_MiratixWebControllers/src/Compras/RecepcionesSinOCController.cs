/*
 * Exposes receptions without a purchase order as documents, adding a save action that deserializes
 * raw JSON through the facade.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Search;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/recepciones-sin-o-c")]
    public class RecepcionesSinOCController : DocumentController<RecepcionSinOCInfo, RecepcionSinOCDetail, RecepcionSinOCService, RecepcionSinOCFacade>
    {

        #region Constructors

        public RecepcionesSinOCController() : base(new RecepcionSinOCFacade())
        {
        }

        #endregion

        #region Actions

        /// <summary>
        /// After deserializing, calls Update rather than SaveAndActive as the reception controller
        /// does; the facade's result is returned, null on failure.
        /// </summary>
        [HttpPost]
        [Route("save")]
        public RecepcionSinOCInfo Save([FromBody]JObject recepcionJson)
        {
            try
            {
                RecepcionSinOCInfo recepcion = Facade.Deserialize(SessionID, recepcionJson);
                return Facade.Update(SessionID, recepcion);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        #endregion

    }
}
