/*
 * Exposes employee operations under api/rh/empleados. On top of the inherited catalog endpoints it
 * adds lookup by code and company, listing, reading, saving and deleting of employee documents, an
 * import request for a branch, shift-change scheduling, password setting and employee listings.
 * Each action forwards the caller's SessionID and its query or body arguments to an EmpleadoFacade
 * and returns the facade's result unchanged. Failures go to the inherited HandleException with a
 * Spanish message, and the action then returns null, false or nothing, depending on its return
 * type.
 */
using Miratix.Business;
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/empleados")]
    public class EmpleadosController : CatalogController<EmpleadoFacade, EmpleadoService, EmpleadoInfo>
    {
        /// <summary>
        /// The facade built here becomes the inherited Facade that most actions below call;
        /// SearchKeyword does not use it and builds its own instead.
        /// </summary>
        public EmpleadosController()
            : base(new EmpleadoFacade())
        {

        }

        [HttpGet]
        [Route("load-employe-code-company")]
        public DataTable LoadEmpleadoCodigoCompania(string codigo, int idEmpresa)
        {
            // Data starts as null, so when control leaves the catch block the response body is
            // null rather than a table.
            DataTable Data = null;
            try
            {
                Data = Facade.LoadEmpleadoCodigoCompania(SessionID, codigo, idEmpresa);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar la información del empleado", ex);
            }

            return Data;
        }

        [HttpGet]
        [Route("load-documentos")]
        public List<DocumentoEmpleadoItem> LoadDocumentos(int idEmpleado)
        {
            try
            {
                return Facade.GetDocumentos(SessionID, idEmpleado);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los documentos del empleado", ex);
                return null;
            }
        }

        [HttpGet]
        [Route("get-documento")]
        public Miratix.Kernel.Business.FileInfo GetDocumento(string idArchivo)
        {
            // Only BusinessException is caught here, so any other exception type leaves the action
            // without passing through HandleException; UpdateDocumento and GetEmpleadosEmpresa
            // catch the same way.
            try
            {
                return Facade.GetDocumento(SessionID, idArchivo);
            }
            catch (BusinessException ex)
            {
                HandleException("Error al cargar el documento del empleado", ex);
                return null;
            }
        }

        [HttpPost]
        [Route("update-documento-empleado")]
        public DocumentoEmpleadoItem UpdateDocumento(int idEmpleado, [FromBody]DocumentoEmpleadoItem item)
        {
            // idEmpleado is bound from the query string and the document from the JSON body, and
            // the item returned is whatever the facade hands back after saving.
            try
            {
                return Facade.UpdateDocumento(SessionID, idEmpleado, item);
            }
            catch (BusinessException ex)
            {
                HandleException("Error al guardar el documento del empleado", ex);
                return null;
            }
        }

        [HttpDelete]
        [Route("delete-documento-empleado")]
        public bool DeleteDocumento(int idDocumentoEmpleado)
        {
            try
            {
                Facade.DeleteDocumento(SessionID, idDocumentoEmpleado);
                // true is reached only once the facade call finishes without throwing; a failed
                // delete shows up only as false.
                return true;
            }
            catch (Exception ex)
            {
                HandleException("Error al eliminar el documento del empleado", ex);
                return false;
            }
        }

        [HttpGet]
        [Route("importar-empleados-adam")]
        public Miratix.Kernel.Queue.AsyncTaskInfo ImportarEmpladosAdam(int idSucursal)
        {
            // The result is the AsyncTaskInfo the facade produces for the branch, not the imported
            // employee data itself.
            try
            {
                return Facade.GetAsyncImportarEmpleadosAdam(SessionID, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener datos a conciliar", ex);
                return null;
            }
        }

        [HttpPost]
        [Route("programar-cambio-turno")]
        public void ProgramarCambioTurno(int IdEmpleado, int IdTurnoActual, int IdTurnoNuevo, DateTime Fecha)
        {
            // All four values, Fecha included, bind from the query string; no body is returned, so
            // success shows only as the absence of an error.
            try
            {
                Facade.ProgramarCambioTurno(SessionID, IdEmpleado, IdTurnoActual, IdTurnoNuevo, Fecha);
            }
            catch (Exception ex)
            {
                HandleException("Error al programar el cambio de turno", ex);
            }
        }

        [HttpPost]
        [Route("establecer-password")]
        public void EstablecerPassword(int IdEmpleado, string Password)
        {
            // The password comes in as a query-string parameter and is passed to the facade as
            // received.
            try
            {
                Facade.EstablecerPassword(SessionID, IdEmpleado, Password);
            }
            catch (Exception ex)
            {
                HandleException("Error al programar el cambio de turno", ex);
            }
        }

        [HttpGet]
        [Route("get-empleados-empresa")]
        public List<EmpleadoItem> GetEmpleadosEmpresa(int idSucursal)
        {
            try
            {
                return Facade.GetEmpleadosEmpresa(SessionID, idSucursal);
            }
            catch (BusinessException ex)
            {
                HandleException("Error al obtener listado de empleados", ex);
                return null;
            }
        }

        [HttpGet]
        [Route("search-empleados-empresa")]
        public List<EmpleadoItem> SearchKeyword(int idBranch, string keyword)
        {
            List<EmpleadoItem> result = null;

            try
            {
                // A new EmpleadoFacade is used here instead of the inherited Facade; idBranch and
                // keyword pass straight through, so a null or empty keyword reaches the facade
                // unchanged.
                var facade = new EmpleadoFacade();
                result = facade.BuscarEmpleados(SessionID, idBranch, keyword);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener listado de empleados", ex);
            }

            return result;
        }

    }
}
