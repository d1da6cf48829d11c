/*
 * Adds a keyword search to the DocumentoTipo catalog, forwarding to a local DocumentoTipoFacade
 * and returning null after a handled failure.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/documentos-tipos")]
    public class DocumentosTiposController : CatalogController<DocumentoTipoFacade, DocumentoTipoService, DocumentoTipoInfo>
    {
        public DocumentosTiposController() : base(new DocumentoTipoFacade())
        {
        }

        /// <summary>
        /// The query order is proceso, keyWord, idBranch, but BuscarDocumentoTipo receives proceso,
        /// idBranch, keyWord.
        /// </summary>
        [HttpGet]
        [Route("search-tipo-documento")]
        public List<DocumentoTipoInfo> SearchKeyword(string proceso,string keyWord, int idBranch)
        {
            List<DocumentoTipoInfo> result = null;
            try
            {
                DocumentoTipoFacade dFacade = new DocumentoTipoFacade();
                result = dFacade.BuscarDocumentoTipo(SessionID, proceso, idBranch, keyWord);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener listado de equipos", ex);
            }
            return result;
        }
    }
}
