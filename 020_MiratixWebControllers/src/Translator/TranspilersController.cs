/*
 * Serves the transpiler catalog at api/translator/transpilers through CatalogController and a new
 * TranspilerFacade. It adds one lookup that returns the most recent history entry for a reference,
 * or null if the lookup throws.
 */
using Miratix.Business.Translator;
using Miratix.Kernel.Printing;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Reporting.WebForms;
using System;

namespace Miratix.Web.Controllers.Translator
{
    [Route("api/translator/transpilers")]
    public class TranspilersController : CatalogController<TranspilerFacade, TranspilerService, TranspilerInfo>
    {
        public TranspilersController() : base(new TranspilerFacade()) { }

        [Route("get-last-hist")]
        [HttpGet]
        public TranspilerHistItem GetLastHist(string referencia)
        {
            try
            {
                // A fresh facade serves this lookup; the SessionID and the reference string are
                // passed to it unchanged.
                TranspilerFacade obj = new TranspilerFacade();
                return obj.GetLastHist(SessionID, referencia);
            }
            catch (System.Exception e)
            {
                HandleException(e);
                return null;
            }
        }
    }
}
