/*
 * Read-only endpoints for print batches under api/kernel/printing/lotes, covering detail, status
 * text and file list. Each looks up a batch by ID with the caller's SessionID, passes errors to
 * HandleException and returns null.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Printing;

namespace Miratix.Web.Controllers.Kernel
{
    [Route("api/kernel/printing/lotes")]
    public class LoteImpresionController : BaseController
    {
        /// <summary>
        /// This is created in the constructor rather than injected, so each controller instance
        /// gets its own facade.
        /// </summary>
        private LoteImpresionFacade Facade;
        public LoteImpresionController() : base() 
        {
            Facade = new LoteImpresionFacade();
        }
        
        [HttpGet]
        [Route("detail")]
        public LoteImpresionInfo GetDetail(int id) {
            try 
            {
                LoteImpresionInfo batch = this.Facade.GetDetail(this.SessionID, id);
                return batch;
            }
            catch (Exception exc) 
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpGet]
        [Route("status")]
        public string GetStatus(int id) 
        {
            try 
            {
                string status = this.Facade.GetStatus(this.SessionID, id);
                return status;
            }
            catch (Exception exc) 
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpGet]
        [Route("files")]
        public string[] GetFiles(int id) 
        {
            try 
            {
                // The file list is returned as the facade gives it; this action neither reads nor
                // streams the files.
                string[] files = this.Facade.GetFiles(this.SessionID, id);
                return files;
            }
            catch (Exception exc) 
            {
                this.HandleException(exc);
                return null;
            }
        }
    }
}
