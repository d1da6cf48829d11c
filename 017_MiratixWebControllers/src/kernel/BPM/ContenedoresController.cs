/*
 * Exposes the containers of forms over HTTP under api/kernel/bpm/contenedores. It inherits the
 * hierarchy endpoints from HierarchyController and adds one read action that forwards the caller's
 * session to ContenedorFacade.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.BPM;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.BPM
{
    [Route("api/kernel/bpm/contenedores")]
    public class ContenedoresController : HierarchyController<ContenedorFacade, ContenedorService, ContenedorInfo>
    {
        public ContenedoresController() : base(new ContenedorFacade()) { }

        /// <summary>
        /// Carga los contenedores de un formulario sin cargar profundidad
        /// </summary>
        [HttpGet]
        [Route("form-containers")]
        public List<ContenedorInfo> LoadFormContainers(int idFormulario, int idPadre)
        {
            try
            {
                var result = Facade.LoadFormContainers(SessionID, idFormulario, idPadre);
                return result;
            }
            catch (Exception ex)
            {
                // On any exception the error goes to HandleException, and the client receives null
                // instead of a list.
                HandleException(ex);
                return null;
            }
        }
    }
}
