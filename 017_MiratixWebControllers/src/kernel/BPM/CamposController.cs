using System;
using System.Collections.Generic;
using Miratix.Kernel.BPM;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.BPM
{
    /// <summary>
    /// Adds version-scoped field queries to the hierarchy endpoints inherited from
    /// HierarchyController.
    /// </summary>
    [Route("api/kernel/bpm/campos")]
    public class CamposController : HierarchyController<CampoFacade, CampoService, CampoInfo>
    {
        public CamposController() : base(new CampoFacade()) { }

        /// <summary>
        /// Carga el catálogo de versiones del campo sin profundidad
        /// </summary>
        /// <param name="idDocumento">Identificador del documento al cual pertenece el campo</param>
        /// <param name="version">Versión que se requiere editar/modificar</param>
        /// <param name="idPadre">
        /// Campo padre al cual pertenecen los campos que se están buscando, 
        /// para que el primer llamado se debe enviar null o inexistente
        /// </param>
        [HttpGet]
        [Route("version-fields")]
        public List<CampoInfo> LoadVersionFields(int idDocumento, int version, int idPadre)
        {
            try
            {
                // idPadre picks one level of the tree, so each call returns only the direct
                // children of that parent.
                var result = Facade.LoadVersionFields(SessionID,idDocumento, version, idPadre);
                return result;
            }
            catch (Exception ex)
            {
                // On failure HandleException runs and the caller receives null instead of a list.
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("search-keyword-document")]
        public List<CampoItem> SearchKeyword(int idDocumento, int version, int idPadre, string keyword)
        {
            try
            {
                // A null or empty keyword returns an empty list without calling the facade. A
                // whitespace-only keyword still reaches it.
                if (keyword != null && keyword != string.Empty)
                {
                    var result = Facade.SearchKeyword(SessionID, idDocumento, version, idPadre, keyword);
                    return result;
                }
                return new List<CampoItem>();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }



}
