/*
 * Serves the documents and photographs attached to an equipo, plus a keyword search of equipos,
 * alongside the inherited catalog actions. Every action builds a new EquipoFacade, forwards
 * SessionID and the request values, and sends failures to HandleException. Documents are keyed by
 * equipment, document type and file Guid; photographs are keyed by equipment and file Guid only.
 * The loaders and the search return null after a failure.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/equipos")]
    public partial class EquiposController : CatalogController<EquipoFacade, EquipoService, EquipoInfo>
    {
        public EquiposController() : base(new EquipoFacade()) { }

        [HttpGet, Route("load-documentos")]
        public List<Documento> LoadDocumentos(int idEquipo)
        {
            List<Documento> documentos = null;
            try
            {
                EquipoFacade fac = new EquipoFacade();
                // documentos stays null on failure, so the caller can tell an error apart from an
                // equipo with no documents.
                documentos = fac.LoadDocumentos(this.SessionID, idEquipo);
            }
            catch(Exception ex)
            {
                this.HandleException("Error al obtener documentos del equipo", ex);
            }
            return documentos;
        }

        [HttpPost,Route("agregar-documento")]
        public void AgregarDocumento(int idEquipo, int idTipoDocumento, [FromBody] FileInfo documento)
        {
            try
            {
                EquipoFacade fac = new EquipoFacade();
                // The document arrives in the body as a FileInfo, while the equipment and document
                // type come from the query string.
                fac.AgregarDocumento(this.SessionID, idEquipo, idTipoDocumento, documento);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al guardar documento del equipo", ex);
            }
        }

        [HttpDelete, Route("eliminar-documento")]
        public void EliminarDocumento(int idEquipo, int idTipoDocumento, Guid idArchivo)
        {
            try
            {
                EquipoFacade fac = new EquipoFacade();
                // Deletion needs the document type as well as the file Guid, matching how
                // AgregarDocumento files a document under a type.
                fac.EliminarDocumento(this.SessionID, idEquipo, idTipoDocumento, idArchivo);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al eliminar documento del equipo", ex);
            }
        }

        [HttpGet, Route("load-fotografias")]
        public List<FotografiaEquipo> LoadFotografías(int idEquipo)
        {
            List<FotografiaEquipo> fotografias = null;
            try
            {
                EquipoFacade fac = new EquipoFacade();
                // The facade's CargarFotografias backs this route; the list stays null if it
                // throws.
                fotografias = fac.CargarFotografias(this.SessionID, idEquipo);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al obtener fotografías del equipo", ex);
            }
            return fotografias;
        }

        [HttpPost, Route("agregar-fotografia")]
        public void AgregarFotografia(int idEquipo, [FromBody] FotografiaEquipo fotografia)
        {
            try
            {
                EquipoFacade fac = new EquipoFacade();
                // Photographs carry no type id, unlike documents; the whole FotografiaEquipo comes
                // from the body.
                fac.AgregarFotografia(this.SessionID, idEquipo, fotografia);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al guardar documento del equipo", ex);
            }
        }

        [HttpDelete, Route("eliminar-fotografia")]
        public void EliminarFotografia(int idEquipo, Guid idArchivo)
        {
            try
            {
                EquipoFacade fac = new EquipoFacade();
                // Removes the photograph identified by the file Guid within the given equipo.
                fac.EliminarFotografia(this.SessionID, idEquipo, idArchivo);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al eliminar fotografía del equipo", ex);
            }
        }

        [HttpGet, Route("search-equipo")]
        public List<EquipoItem> SearchKeyword(int idBranch, string keyword, int idServicioTipo)
        {
            List<EquipoItem> equipos = null;
            try
            {
                EquipoFacade fac = new EquipoFacade();
                // Narrows the search by branch and service-type id as well as the keyword. equipos
                // stays null on failure.
                equipos = fac.BuscarEquipos(this.SessionID, idBranch, keyword, idServicioTipo);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al obtener listado de equipos", ex);
            }
            return equipos;
        }
    }
}
