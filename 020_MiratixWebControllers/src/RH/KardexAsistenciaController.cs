/*
 * Provides attendance-kardex endpoints under api/rh/kadex-asistencia: a paged search of employee
 * incidences, saving and deleting single incidences, two reports returned as bytes, reading and
 * saving an employee's kardex over a date range, a status list, and incidence tables by date or by
 * employee with a bulk save. Each action creates a KardexAsistenciaFacade, passes SessionID first
 * and forwards its arguments untouched. Failures go to HandleException; the action then answers
 * null, false or an empty table by return type, so the boolean actions report true only when the
 * facade call returned without throwing.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Search;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/kadex-asistencia")]
    public class KardexAsistenciaController : BaseController
    {        
        [HttpPost]
        [Route("search-incidencia-empleado")]
        public SearchResult Search(int idBranch,[FromBody]SearchRequest request)
        {
            try
            {            
                SearchResult searchResult = new SearchResult();
                if (request != null)
                {
                    // pageIndex is 0 for unpaged requests and PageIndex plus one otherwise, so
                    // PageIndex 0 is sent as 1; PageSize passes through as received.
                    int pageIndex = 0;
                    if (request.Paged)
                        pageIndex = request.PageIndex + 1;

                    var facade = new KardexAsistenciaFacade();
                    // The total and the page use the same Conditions, so TotalRows counts every
                    // matching row and not just those returned.
                    searchResult.TotalRows = facade.GetTotalRecords(SessionID, idBranch, request.Conditions);
                    searchResult.Rows = facade.Search(SessionID, idBranch, request.Conditions, request.Order, pageIndex, request.PageSize);                   
                }
                else
                {
                    // With no request body, the search counts without conditions and fetches page
                    // 1 of 20 rows with no ordering.
                    var facade = new KardexAsistenciaFacade();
                    searchResult.TotalRows = facade.GetTotalRecords(SessionID, idBranch, null);
                    searchResult.Rows = facade.Search(SessionID, idBranch, null, null, 1, 20);
                }     
                return searchResult;
            }
                catch(Exception ex)
                {
                    this.HandleException("Error al ejecutar la búsqueda.", ex);
                    return null;
                }
        }

        [HttpPost]
        [Route("update-incidencia-empleado")]
        public bool UpdateIncidenciaEmpleado([FromBody]IncidenciaEmpleadoInfo info)
        {
            try
            {
                var facade = new KardexAsistenciaFacade();
                facade.UpdateIncidenciaEmpleado(SessionID, info);
                // The saved incidence is not echoed back; true only means the facade call returned
                // normally.
                return true;
            }
                catch(Exception ex)
                {
                    this.HandleException("Error al actualizar la incidencia del empleado", ex);
                    return false;
                }
        }

        [HttpPost]
        [Route("delete-incidencia-empleado")]
        public bool DeleteIncidenciaEmpleado(int identity)
        {
            try
            {
                var facade = new KardexAsistenciaFacade();
                facade.DeleteIncidenciaEmpleado(SessionID, identity);
                return true;
            }
                catch(Exception ex)
                {
                    this.HandleException("Error al eliminar la incidencia del empleado", ex);
                    return false;
                }
        }

        [HttpGet]
        [Route("print-tarjeta-asistencias")]
        public byte[] PrintKardexAsistencia(int idEmpleado, int idDepartamento, DateTime fechaIni, DateTime fechaFin, bool activo, string pie)
        {
            // The report comes back as the raw byte array from the facade; all six filters,
            // including the footer text pie, pass through unchanged.
            try
            {
                var facade = new KardexAsistenciaFacade();
                return facade.PrintKardexAsistencia(SessionID, idEmpleado, idDepartamento, fechaIni, fechaFin, activo, pie);
            }
                catch(Exception ex)
                {
                    this.HandleException("Error al imprimir el kardex de asistencia", ex);
                    return null;
                }
        }

        [HttpGet]
        [Route("print-transacciones")]
        public byte[] PrintTransacciones(int idEmpleado, int idDepartamento, DateTime fechaIni, DateTime fechaFin, bool activo, string pie)
        {
            // Takes the same filter set as PrintKardexAsistencia but calls PrintTransacciones, and
            // reuses its error message.
            try
            {
                var facade = new KardexAsistenciaFacade();
                return facade.PrintTransacciones(SessionID, idEmpleado, idDepartamento, fechaIni, fechaFin, activo, pie);
            }
                catch(Exception ex)
                {
                    this.HandleException("Error al imprimir el kardex de asistencia", ex);
                    return null;
                }
        }

        [HttpGet]
        [Route("get-kardex-asistencia")]
        public List<KardexAsistenciaInfo> GetKardexAsistencia(int idEmpleado, DateTime fechaIni, DateTime fechaFin)
        {
            // Returns the same KardexAsistenciaInfo list type that UpdateKardexAsistencia takes,
            // so a client can edit the fetched list and post it back whole.
            try
            {
                var facade = new KardexAsistenciaFacade();
                return facade.GetKardexAsistencia(SessionID, idEmpleado, fechaIni, fechaFin);
            }
                catch(Exception ex)
                {
                    this.HandleException("Error al consultar el kardex de asistencia del empleado", ex);
                    return null;
                }
        }

        [HttpPost]
        [Route("update-kardex-asistencia")]
        public bool UpdateKardexAsistencia([FromBody]List<KardexAsistenciaInfo> incidencias)
        {
            try
            {
                // The whole list goes to the facade in one call, and a null or empty list is
                // forwarded as is.
                var facade = new KardexAsistenciaFacade();
                facade.UpdateKardexAsistencia(SessionID, incidencias);
                return true;
            }
                catch(Exception ex)
                {
                    this.HandleException("Error al actualizar el kardex de asistencia del empleado", ex);
                    return false;
                }
        }

        [HttpGet]
        [Route("get-kardex-estatus")]
        public DataTable GetKardexEstatus()
        {
            try
            {
                // No filter is applied here beyond the session.
                var facade = new KardexAsistenciaFacade();
                return facade.GetKardexEstatus(SessionID);
            }
                catch(Exception ex)
                {
                    this.HandleException("Error al consultar los estatus del kardex", ex);
                    return null;
                }
        }


        [HttpGet]
        [Route("get-incidencias-fecha")]
        public DataTable GetIncidenciasFecha(int idSucursal, DateTime fecha)
        {
            // data starts as an empty DataTable, so after a caught failure the response is an
            // empty table rather than the null that GetIncidenciasByEmpleado returns.
            DataTable data = new DataTable();
            try
            {
                var facade = new KardexAsistenciaFacade();
                data = facade.GetIncidenciasFecha(SessionID, idSucursal, fecha);
            }
                catch(Exception ex)
                {
                    this.HandleException("Error al consultar los estatus del kardex", ex);
                }

            return data;
        }

        [HttpGet]
        [Route("get-incidencias-by-empleado")]
        public DataTable GetIncidenciasByEmpleado(int idEmpleado, DateTime fechaIni, DateTime fechaFin)
        {
            // data starts as null, so a caught failure yields a null body.
            DataTable data = null;
            try
            {
                var facade = new KardexAsistenciaFacade();
                data = facade.GetIncidenciasByEmpleado(SessionID, idEmpleado, fechaIni, fechaFin);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al consultar los estatus del kardex", ex);
            }

            return data;
        }


        [HttpPost]
        [Route("update-incidencias-by-empleado")]
        public bool UpdateIncidenciasByEmpleado([FromBody]DataTable incidencias)
        {
            try
            {
                // The table is bound from the JSON body and passed whole to the facade; true is
                // returned only if that call completes.
                var facade = new KardexAsistenciaFacade();
                facade.UpdateIncidenciasByEmpleado(SessionID, incidencias);
                return true;
            }
            catch (Exception ex)
            {
                this.HandleException("Error al guardar las incidencias", ex);
                return false;
            }
        }
    }
}
