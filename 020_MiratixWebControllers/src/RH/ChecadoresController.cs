/*
 * Exposes the checador catalog over HTTP: on top of the inherited catalog actions, each action
 * passes its query or body values, plus the controller's SessionID, to one ChecadorFacade method
 * and returns that method's result. Every action wraps its call in try/catch and hands any
 * exception to HandleException. The value written after the catch (false, null, 0, the caller's
 * own input or an empty table) is what the client gets only if HandleException returns. Most
 * actions first assign a new ChecadorFacade to the shared Facade member, a few build a local one,
 * and the rest use whatever instance Facade already holds.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;
using System.Collections.Generic;
using Miratix.Kernel.Search;

namespace Miratix.Web.Controllers.RH
{
    /// <summary>
    /// Every route below is relative to this prefix, so TestConnection answers POST
    /// api/rh/checadores/test-connection.
    /// </summary>
    [Route("api/rh/checadores")]
    public class ChecadoresController : CatalogController<ChecadorFacade, ChecadorService, ChecadorInfo>
    {
        /// <summary>
        /// Gives the inherited catalog actions their ChecadorFacade.
        /// </summary>
        public ChecadoresController() : base(new ChecadorFacade( ))
        {
        }

        /// <summary>
        /// Runs a connection test with the posted checador settings and returns the facade's bool
        /// as it is, so false means either a failed test or the fallback after a handled exception.
        /// </summary>
        [HttpPost]
        [Route("test-connection")]
        public bool TestConnection([FromBody] ChecadorInfo checador)
        {
            try
            {
                // Replaces the shared Facade with a fresh instance before calling it, the pattern
                // most actions here follow.
                Facade = new ChecadorFacade();
                return Facade.TestConnection(SessionID, checador);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Reads the user list of checador idChecador through the two-argument ImportUser overload.
        /// Null is returned after a handled failure.
        /// </summary>
        [HttpGet]
        [Route("import-users")]
        public List<ChecadorUsuarioItem> ImportUsers(int idChecador)
        {
            try
            {
                Facade = new ChecadorFacade();
                return Facade.ImportUser(SessionID, idChecador);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Sends the posted users to checador idChecador. sincronizarChecador is passed through
        /// unchanged, and the list the facade returns goes back to the client.
        /// </summary>
        [HttpPost]
        [Route("export-users")]
        public List<ChecadorUsuarioItem> ExportUsers(int idChecador, bool sincronizarChecador, [FromBody] List<ChecadorUsuarioItem> usuarios)
        {
            try
            {
                Facade = new ChecadorFacade();
                return Facade.ExportUsers(SessionID, idChecador, sincronizarChecador, usuarios);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Unlike ExportUsers, no idChecador is read from the query; everything the facade needs
        /// comes in the posted ChecadoresUsuariosCollections.
        /// </summary>
        [HttpPost]
        [Route("export-employees-to-checks")]
        public List<ChecadorUsuarioItem> ExportEmployeesToChecks([FromBody] ChecadoresUsuariosCollections ChecadoresUsuarios)
        {
            try
            {
                Facade = new ChecadorFacade();
                return Facade.ExportEmployeesToChecks(SessionID, ChecadoresUsuarios);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns true once the facade call completes without throwing; the downloaded
        /// transactions are not returned to the client.
        /// </summary>
        [HttpPost]
        [Route("download-transacciones")]
        public bool DownloadTransacciones(int idChecador)
        {
            try
            {
                Facade = new ChecadorFacade();
                Facade.DownloadTransacciones(SessionID, idChecador);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return false;
        }

        /// <summary>
        /// Passes the transactions and idChecador to the facade in one call. The catch returns
        /// false itself instead of falling through to a trailing return.
        /// </summary>
        [HttpPost]
        [Route("update-transacciones")]
        public bool UpdateTransacciones(int idChecador, List<TransaccionInfo> transacciones)
        {
            try
            {
                Facade = new ChecadorFacade();
                Facade.UpdateTransacciones(SessionID, idChecador, transacciones);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Imports a single posted user from checador idChecador. On failure the same item that was
        /// sent is returned, so an unchanged result can also mean a handled failure.
        /// </summary>
        [HttpPost]
        [Route("import-user")]
        public ChecadorUsuarioItem ImportUser(int idChecador, [FromBody] ChecadorUsuarioItem item)
        {
            try
            {
                Facade = new ChecadorFacade();
                return Facade.ImportUser(SessionID, idChecador, item);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return item;
        }

        /// <summary>
        /// Uses the list overload of ImportUser with true as its last argument. On failure the
        /// posted list is echoed back unchanged.
        /// </summary>
        [HttpPost]
        [Route("import-new-user")]
        public List<ChecadorUsuarioItem> ImportNewUser(int idChecador, [FromBody] List<ChecadorUsuarioItem> items)
        {
            try
            {
                Facade = new ChecadorFacade();
                return Facade.ImportUser(SessionID, idChecador, items, true);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return items;
        }

        /// <summary>
        /// Sends the posted user's fingerprint data to checador idChecador through ExportFinger;
        /// true only means no exception reached the catch.
        /// </summary>
        [HttpPost]
        [Route("export-fingers")]
        public bool ExportFingers(int idChecador, [FromBody] ChecadorUsuarioItem item)
        {
            try
            {
                Facade = new ChecadorFacade();
                Facade.ExportFinger(SessionID, idChecador, item);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Removes the posted user from checador idChecador. The whole ChecadorUsuarioItem is sent,
        /// not just an id.
        /// </summary>
        [HttpPost]
        [Route("delete-user")]
        public bool DeleteUser(int idChecador, [FromBody] ChecadorUsuarioItem item)
        {
            try
            {
                Facade = new ChecadorFacade();
                Facade.DeleteUser(SessionID, idChecador, item);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Lists employee idEmpleado's transactions between fechaIni and fechaFin. Facade is not
        /// reassigned here, so the call uses whatever ChecadorFacade the member currently holds.
        /// </summary>
        [HttpGet]
        [Route("get-transacciones-empleado")]
        public List<TransaccionItem> GetTransaccionesEmpleado(DateTime fechaIni, DateTime fechaFin, int idEmpleado)
        {
            try
            {
                return Facade.GetTransaccionesEmpleado(SessionID, fechaIni, fechaFin, idEmpleado);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Shares the facade's UpdateTransaccion with ProcesarTransaccionesEmpleado; this action
        /// omits the third argument, while that one passes true.
        /// </summary>
        [HttpPost]
        [Route("update-transacciones-empleado")]
        public bool UpdateTransaccionesEmpleado([FromBody] List<TransaccionItem> transacciones)
        {
            try
            {
                Facade.UpdateTransaccion(SessionID, transacciones);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Same call as update-transacciones-empleado except for the extra true argument. Posting
        /// the same list to either route differs only in that flag.
        /// </summary>
        [HttpPost]
        [Route("procesar-transacciones-empleado")]
        public bool ProcesarTransaccionesEmpleado([FromBody] List<TransaccionItem> transacciones)
        {
            try
            {
                Facade.UpdateTransaccion(SessionID, transacciones, true);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Searches the events of branch idBranch between FechaIni and FechaFin with a local
        /// facade, leaving the shared Facade untouched. dt stays null if the search throws.
        /// </summary>
        [HttpPost]
        [Route("search-checadores-eventos")]
        public DataTable SearchChecadoresEventos(int idBranch, DateTime FechaIni, DateTime FechaFin)
        {
            DataTable dt = null;
            try
            {
                ChecadorFacade chFacade = new ChecadorFacade();
                dt = chFacade.SearchEventos(SessionID, idBranch, FechaIni, FechaFin);
            }
            catch (Exception ex)
            {
                HandleException("Error al ejecutar la búsqueda.", ex);
            }
            return dt;
        }

        /// <summary>
        /// Sets the status of event idEventoUsuario to status and passes idUsuario to the facade.
        /// The fixed message given to HandleException names this operation.
        /// </summary>
        [HttpPost]
        [Route("evento-status")]
        public bool EventoStatus(int idEventoUsuario, bool status, int idUsuario)
        {
            try
            {
                ChecadorFacade chFacade = new ChecadorFacade();
                chFacade.EventoStatus(SessionID, idEventoUsuario, status, idUsuario);
                return true;
            }
            catch (Exception ex)
            {
                HandleException("Error al cambiar el estatus del evento.", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the facade's own bool, which can be false without any exception, as well as
        /// false from the catch.
        /// </summary>
        [HttpPost]
        [Route("save-evento-usuario")]
        public bool SaveEventoUsuario([FromBody] EventosUsuarioInfo eventoUsuario)
        {
            try
            {
                ChecadorFacade chFacade = new ChecadorFacade();
                return chFacade.SaveEventoUsuario(SessionID, eventoUsuario);
            }
            catch (Exception ex)
            {
                HandleException("Error al guardar el Evento", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns event idEventoUsuario as a DataTable from GetEventosUsuarioInfo, or null after a
        /// handled failure.
        /// </summary>
        [HttpGet]
        [Route("get-evento-usuario")]
        public DataTable GetEventoUsuario(int idEventoUsuario)
        {
            try
            {
                ChecadorFacade UsFacade = new ChecadorFacade();
                return UsFacade.GetEventosUsuarioInfo(SessionID, idEventoUsuario);
            }
            catch (Exception ex)
            {
                HandleException("Error al consultar el evento", ex);
                return null;
            }
        }

        /// <summary>
        /// Looks up the checador id for serial number numSerie. After a handled failure 0 is
        /// returned, which a caller cannot tell apart from a facade result of 0.
        /// </summary>
        [HttpGet]
        [Route("get-id-checador")]
        public int GetIdChecador(string numSerie)
        {
            try
            {
                Facade = new ChecadorFacade();
                return Facade.GetIdChecador(SessionID, numSerie);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return 0;
        }

        /// <summary>
        /// Returns the employees linked to checador idChecador as a DataTable, or null after a
        /// handled failure.
        /// </summary>
        [HttpGet]
        [Route("get-empleados-checador")]
        public DataTable GetEmpleadosChecador(int idChecador)
        {
            try
            {
                Facade = new ChecadorFacade();
                return Facade.GetEmpleadosChecador(SessionID, idChecador);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns the facade's data for employee idEmpleado as a DataTable, or null after a
        /// handled failure.
        /// </summary>
        [HttpGet]
        [Route("get-empleado-info")]
        public DataTable GetEmpleadoInfo(int idEmpleado)
        {
            try
            {
                Facade = new ChecadorFacade();
                return Facade.GetEmpleadoInfo(SessionID, idEmpleado);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Needs both ids because the fingerprints are read for one employee on one specific
        /// checador.
        /// </summary>
        [HttpGet]
        [Route("get-huellas-empleado")]
        public DataTable GetHuellasEmpleado(int idEmpleado, int idChecador)
        {
            try
            {
                Facade = new ChecadorFacade();
                return Facade.GetHuellasEmpleado(SessionID, idEmpleado, idChecador);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Stores the posted ChecadorUsuarioCel for checador idChecador through SetUsuarioChecador;
        /// only success or failure is reported back.
        /// </summary>
        [HttpPost]
        [Route("save-empleado-checador")]
        public bool SaveEmpleadoChecador(int idChecador, [FromBody] ChecadorUsuarioCel empleado)
        {
            try
            {
                Facade = new ChecadorFacade();
                Facade.SetUsuarioChecador(SessionID, idChecador, empleado);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Hands the whole posted list of HuellaUsuarioCel to the facade in a single call for
        /// checador idChecador.
        /// </summary>
        [HttpPost]
        [Route("save-huellas-empleado")]
        public bool SaveHuellasEmpleado(int idChecador, [FromBody] List<HuellaUsuarioCel> huellas)
        {
            try
            {
                Facade = new ChecadorFacade();
                Facade.SaveHuellaUsuario(SessionID, idChecador, huellas);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Checks the posted fingerprint string on checador idChecador at the given date and
        /// timeZone. isMenu is passed through, and the facade builds the returned key/value
        /// dictionary.
        /// </summary>
        [HttpPost]
        [Route("verify-finger")]
        public Dictionary<string, object> VerifyFinger(int idChecador, string fecha, int timeZone, bool isMenu, [FromBody] string huella)
        {
            try
            {
                // Convert.ToDateTime parses with the server's current culture. An unparsable fecha
                // throws FormatException inside the try and ends with null, while a null fecha
                // becomes DateTime.MinValue.
                DateTime dtfecha = Convert.ToDateTime(fecha);
                Facade = new ChecadorFacade();
                return Facade.VerifyFinger(SessionID, huella, idChecador, dtfecha, timeZone,isMenu);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Adds each listed user to checador idChecador with one facade call per user, passing
        /// userUpdate each time. Only the ID of each UsuarioItem is used.
        /// </summary>
        [HttpPost]
        [Route("add-user")]
        public void AddUser(int idChecador, int userUpdate ,[FromBody]List<UsuarioItem> usuarios)
        {
            try
            {
                // If one call throws, the loop stops there: calls already made are not undone here
                // and the remaining users are skipped. A null list also ends in the catch.
                foreach (UsuarioItem usuarioItem in usuarios)
                {
                    Facade.AddUser(SessionID, idChecador,usuarioItem.ID,userUpdate);

                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }


        /// <summary>
        /// Returns the access list of checador idChecador from the facade's LoadAcceos, using the
        /// Facade member as it stands.
        /// </summary>
        [HttpGet]
        [Route("load-access-users-list")]
        public DataTable LoadZonasCompraAccess(int idChecador)
        {
            // dt starts as an empty table, so a handled failure yields an empty DataTable rather
            // than the null the other DataTable actions return.
            DataTable dt = new DataTable();
            try
            {
                dt = Facade.LoadAcceos(SessionID, idChecador);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return dt;
        }

        /// <summary>
        /// Deletes one access entry by idChecadorAcceso. The method returns nothing, so the client
        /// learns of a failure only through what HandleException does.
        /// </summary>
        [HttpPost]
        [Route("remove-user")]
        public void RemoveUser(int idChecadorAcceso)
        {
            try
            {
                Facade.RemoveUser(SessionID, idChecadorAcceso);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// The route takes idSucursal before fecha, but the facade receives fecha before
        /// idSucursal.
        /// </summary>
        [HttpGet]
        [Route("get-periodos-trabajo-empleado")]
        public DataTable GetPeriodoTrabajoEmpleados(int idEmpresa, int idSucursal, DateTime fecha)
        {
            DataTable dt = null;
            try
            {
                ChecadorFacade chFacade = new ChecadorFacade();
                dt = chFacade.GetPeriodosTrabajoEmpleados(SessionID, idEmpresa, fecha, idSucursal);
            }
            catch (Exception ex)
            { HandleException(ex); }
            return dt;
        }

        /// <summary>
        /// The employees arrive as a DataTable in the body, while idMotivo, idUsuario and Usuario
        /// come from the query; all go to the facade in one call.
        /// </summary>
        [HttpPost]
        [Route("planchar-checadas")]
        public bool PlancharChecadas([FromBody] DataTable empleados, int idMotivo, int idUsuario, string Usuario)
        {
            try
            {
                ChecadorFacade chFacade = new ChecadorFacade();
                chFacade.PlancharChecadas(SessionID, empleados, idMotivo, idUsuario, Usuario);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the total match count and one page of rows together in a SearchResult, or null
        /// after a handled failure.
        /// </summary>
        [HttpPost]
        [Route("search-admin-checadores")]
        public SearchResult SearchAdminChecadores(int idUsuario, int idBranch, [FromBody]SearchRequest request)
        {
            try
            {
                SearchResult  searchResult = new SearchResult();
                if (request != null)
                {
                    int pageIndex = 0;

                    // A paged request's PageIndex is shifted by one before reaching the facade, so
                    // 0 becomes 1 and 2 becomes 3. An unpaged request sends 0.
                    if (request.Paged)
                        pageIndex = request.PageIndex + 1;
                    else
                    {
                        pageIndex = 0;
                    }

                    Facade = new ChecadorFacade();
                    // The count uses the same Conditions as the row query but no Order or paging,
                    // so TotalRows covers every match and not just the returned page.
                    searchResult.TotalRows = Facade.GetTotalRecordsAdminChecadores(SessionID, idUsuario, idBranch, request.Conditions);
                    searchResult.Rows = Facade.SearchAdminChecadores(SessionID, idUsuario, idBranch, request.Conditions, request.Order, pageIndex, request.PageSize);

                }
                else
                {
                    // Without a request body, no conditions or order are applied and page 1 with
                    // 20 rows is fetched. This matches what a paged request with PageIndex 0 and
                    // PageSize 20 sends.
                    Facade = new ChecadorFacade();
                    searchResult.TotalRows = Facade.GetTotalRecordsAdminChecadores(SessionID, idUsuario, idBranch, null);
                    searchResult.Rows = Facade.SearchAdminChecadores(SessionID, idUsuario, idBranch, null, null, 1, 20);

                }

                return searchResult;
            }
            catch (Exception ex)
            {
                HandleException("Error al ejecutar la búsqueda de checadores.", ex);
                return null;
            }
        }


    }
}
