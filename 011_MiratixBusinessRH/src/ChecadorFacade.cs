/*
 * Exposes attendance-device (checador) operations to callers as session-checked calls that each
 * run against a freshly opened database connection. The public methods follow one pattern:
 * validate the session, open a connection through DataServices, build a ChecadorService bound to
 * that connection (and to a transaction for the updating calls), delegate, pass any exception to
 * HandlException, and close the connection in a finally block. Connection, Transaction and Service
 * are inherited instance members that each call reassigns, so one facade instance shares them
 * across calls. VerifyFinger additionally matches a fingerprint against a device's stored
 * templates and can record the resulting check-in.
 */
using Miratix.Biometric;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Session-checked entry point for checador operations; each method opens its own connection,
    /// delegates to ChecadorService and closes the connection before returning.
    /// </summary>
    public class ChecadorFacade : CatalogFacade<ChecadorInfo, ChecadorService>
    {
        /// <summary>
        /// The base receives a ChecadorService with no session or connection; the methods below
        /// build their own connected services per call instead of relying on this instance.
        /// </summary>
        public ChecadorFacade() : base(new ChecadorService())
        {
        }

        /// <summary>
        /// Returns the checador list for a branch as a DataTable. Unlike most methods here, it
        /// stores the service in the inherited Service field and uses the two-argument constructor,
        /// so no transaction is passed.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal)
        {            
            ValidateSession(sessionID);

            DataTable dt = null;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ChecadorService(sessionID, Connection);
                dt = Service.LoadList(idSucursal);
            }
            catch (Exception ex)
            {
                // If HandlException returns without throwing, dt stays null and the caller
                // receives null.
                HandlException(ex);
            }
            finally
            {
                // Runs on both success and failure, so the connection opened above is released
                // even when the service call throws.
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Checks reachability of a device looked up by its id. Returns false when the service
        /// fails and HandlException returns normally.
        /// </summary>
        public bool TestConnection(Guid sessionID, int idChecador)
        {
            ValidateSession(sessionID);

            bool result = false;

            try
            {
                Connection = DataServices.OpenConnection();

                // No transaction is started here; the inherited Transaction field is passed as it
                // currently stands.
                ChecadorService  ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                result = ChecadorSvc.TestConnection(idChecador);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Overload that hands the ChecadorInfo object to the service as given instead of looking
        /// the device up by id.
        /// </summary>
        public bool TestConnection(Guid sessionID, ChecadorInfo checador)
        {
            ValidateSession(sessionID);

            bool result = false;

            try
            {
                Connection = DataServices.OpenConnection();

                ChecadorService ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                result = ChecadorSvc.TestConnection(checador);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Returns pending dates for the given date; a null idEmpleado is passed through unchanged
        /// to the service.
        /// </summary>
        public DataTable GetFechaPendientes(Guid sessionID, DateTime fecha, int? idEmpleado = null) {
            ValidateSession(sessionID);

            DataTable tbFechaPend = null;
            try
            {
                Connection = DataServices.OpenConnection();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                tbFechaPend = checadorSvc.GetFechaPendientes(fecha, idEmpleado);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return tbFechaPend;
        }

        /// <summary>
        /// Reads the user list from the given device. The connection is opened before the try, so
        /// an exception from OpenConnection propagates to the caller directly instead of reaching
        /// HandlException, and the finally block does not run for it.
        /// </summary>
        public List<ChecadorUsuarioItem> ImportUser(Guid sessionID, int idChecador)
        {
            ValidateSession(sessionID);
     
            Connection = DataServices.OpenConnection();

            List<ChecadorUsuarioItem> users = null;
            try
            {

                ChecadorService ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                users = ChecadorSvc.ImportUser(idChecador);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return users;
        }


        /// <summary>
        /// Sends the same user list to every checador in the collection with synchronization
        /// enabled.
        /// </summary>
        public List<ChecadorUsuarioItem> ExportEmployeesToChecks(Guid sessionID, ChecadoresUsuariosCollections ChecadoresUsuarios)
        {
            ValidateSession(sessionID);

            Connection = DataServices.OpenConnection();

            List<ChecadorUsuarioItem> items = null;
            try
            {
                ChecadorService ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                // Each iteration overwrites items, so the method returns only the result for the
                // last checador; with an empty checadores list, items stays null. For three
                // checadores, the lists from the first two calls are discarded.
                ChecadoresUsuarios.checadores.ForEach(checador => {
                    items = ChecadorSvc.ExportUsers(checador.ID, true, ChecadoresUsuarios.checadoresUsuariosItem);
                });

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return items;

        }

        /// <summary>
        /// Sends the given users to one device; sincronizarChecador is forwarded unchanged. As in
        /// ImportUser, the connection is opened outside the try.
        /// </summary>
        public List<ChecadorUsuarioItem> ExportUsers(Guid sessionID, int idChecador, bool sincronizarChecador, List<ChecadorUsuarioItem> checadorUsuarios)
        {
            ValidateSession(sessionID);

            Connection = DataServices.OpenConnection();

            List<ChecadorUsuarioItem> items = null;
            try
            {
                ChecadorService ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                items = ChecadorSvc.ExportUsers(idChecador, sincronizarChecador, checadorUsuarios);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return items;
        }

        /// <summary>
        /// Pulls the device's transactions and stores them in one database transaction, so a
        /// storage failure leaves none of the downloaded records saved.
        /// </summary>
        public void DownloadTransacciones(Guid sessionID, int idChecador)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    ChecadorService ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                    // The downloaded list feeds straight into UpdateTransaccion; both calls share
                    // the same service, connection and transaction.
                    var lista = ChecadorSvc.DownloadTransacciones(idChecador);
                    ChecadorSvc.UpdateTransaccion(idChecador, lista);
                    
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes any partial writes, then rethrows so the outer catch passes the
                    // exception to HandlException.
                    Transaction.Rollback();
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

        }

        /// <summary>
        /// Stores caller-supplied transactions for a device inside a single transaction; commit
        /// happens only after the whole list is written.
        /// </summary>
        public void UpdateTransacciones(Guid sessionID, int idChecador, List<TransaccionInfo> transacciones)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    ChecadorService ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                    ChecadorSvc.UpdateTransaccion(idChecador, transacciones);                

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

        }

        /// <summary>
        /// Read-only lookup of a schedule's device items; no transaction is started.
        /// </summary>
        public List<ChecadorScheduleItem> LoadChecadorSchedule(Guid sessionID, int idSchecdule)
        {
            ValidateSession(sessionID);

            List<ChecadorScheduleItem> items = null;

            try
            {
                Connection = DataServices.OpenConnection();
                

                ChecadorService ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                items = ChecadorSvc.LoadChecadorSchedule(idSchecdule);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return items;

        }

        /// <summary>
        /// On success the returned list replaces items; if the service throws and HandlException
        /// returns normally, the caller gets back the same list it passed in, since items is
        /// reassigned only when the call succeeds.
        /// </summary>
        public List<ChecadorUsuarioItem> ImportUser(Guid sessionID, int idChecador, List<ChecadorUsuarioItem> items, bool nuevo) {
            
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                ChecadorService ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                items = ChecadorSvc.ImportUser(idChecador, items, nuevo);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return items;

        }
        
        /// <summary>
        /// Single-user overload; as above, a handled failure returns the caller's own item
        /// unchanged.
        /// </summary>
        public ChecadorUsuarioItem ImportUser(Guid sessionID, int idChecador, ChecadorUsuarioItem item)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                ChecadorService ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                item = ChecadorSvc.ImportUser(idChecador, item);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return item;

        }

        /// <summary>
        /// Sends one user's fingerprint data to the device without starting a transaction.
        /// </summary>
        public void ExportFinger(Guid sessionID, int idChecador, ChecadorUsuarioItem usuario) {
            
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                ChecadorService ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                ChecadorSvc.ExportFinger(idChecador, usuario);

            }
            catch (Exception ex) 
            {
                HandlException(ex);
            }
            finally
            {
                 DataServices.CloseConnection(Connection);
            }

        }

        /// <summary>
        /// Removes a user within a transaction; a failure rolls back and rethrows to the outer
        /// catch.
        /// </summary>
        public void DeleteUser(Guid sessionID,int idChecador, ChecadorUsuarioItem usuario)
        {
            ValidateSession(sessionID);

            try {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    ChecadorService ChecadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                    ChecadorSvc.DeleteUser(idChecador, usuario);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(Connection);
            }

        }
        
        /// <summary>
        /// Returns an employee's transactions between the two dates; a null idChecador is passed
        /// through unchanged to the service.
        /// </summary>
        public List<TransaccionItem> GetTransaccionesEmpleado(Guid sessionID, DateTime fechaIni, DateTime fechaFin, int idEmpleado, int? idChecador = null) {
            ValidateSession(sessionID);

            List<TransaccionItem> items = null;

            try {
                Connection = DataServices.OpenConnection();

                ChecadorService checadorService = new ChecadorService(sessionID,Connection,Transaction);
                items = checadorService.GetTransaccionesEmpleado(fechaIni, fechaFin, idEmpleado, idChecador);



            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return items;
        }

        /// <summary>
        /// Writes the transaction list in one transaction. reprocesar defaults to false;
        /// PlancharChecadas calls the service with true.
        /// </summary>
        public void UpdateTransaccion(Guid sessionID, List<TransaccionItem> transacciones, bool reprocesar = false)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    ChecadorService checadorService = new ChecadorService(sessionID, Connection, Transaction);
                    checadorService.UpdateTransaccion(transacciones, reprocesar);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
                                        
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Generates missing work periods for the branch and date in a transaction, then reads back
        /// the periods for that branch and date.
        /// </summary>
        public DataTable GetPeriodosTrabajoEmpleados(Guid sessionID, int idEmpresa, DateTime fecha, int idSucursal) {

            ValidateSession(sessionID);

            DataTable tbPerTrabajo = null;
            try {
                Connection = DataServices.OpenConnection();

                Transaction = Connection.BeginTransaction();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection, Transaction);

                PeriodoTrabajoService periodoTrabajoSvc = new PeriodoTrabajoService(sessionID, Connection, Transaction);

                // Only employees without a work period on this date are returned, so calling the
                // method again for the same date finds fewer or no rows to generate.
                var tbEmpSinPerTrab = checadorSvc.GetEmpleadosSinPeriodoTrabajo(idSucursal, fecha);

                foreach (DataRow item in tbEmpSinPerTrab.Rows) {
                    // IdEmpleado and IdTurno are unboxed with (int) casts, so those columns must
                    // hold Int32 values; DBNull or another numeric type throws
                    // InvalidCastException and the whole batch is rolled back.
                    periodoTrabajoSvc.Generar(fecha,(int) item["IdEmpleado"],(int)item["IdTurno"],0,false,false,"");
                }

                Transaction.Commit();

                // Runs after Commit, so the query sees the periods generated above.
                tbPerTrabajo = checadorSvc.GetPeriodoTrabajoEmpleados(idSucursal, fecha);
            }
            catch (Exception ex)
            {
                Transaction.Rollback();
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return tbPerTrabajo;
        }
        /// <summary>
        /// Builds a new, unsaved transaction for one employee and time: ID and IdChecador are 0,
        /// ModoVerificacion is 2, Manual and Procesada are false, and SetAdded is called on the
        /// item before it is returned.
        /// </summary>
        private TransaccionItem ArmarTransaccion(int idEmpleado, DateTime fecha, int idMotivo, string Usuario) {

            TransaccionItem transaccion = new TransaccionItem();
            transaccion.ID = 0;
            transaccion.IdChecador = 0;
            transaccion.ModoVerificacion = 2;
            transaccion.inOutMotivo = 0;
            transaccion.IdMotivo = idMotivo;
            transaccion.IdEmpleado = idEmpleado;
            transaccion.Fecha = fecha;
            transaccion.Manual = false;
            transaccion.Procesada = false;
            transaccion.Usuario = Usuario;
            transaccion.SetAdded();
            return transaccion;

        }
        /// <summary>
        /// Turns the checked rows of an employee table into transactions and saves them all with
        /// reprocessing enabled. The list is built before the connection is opened, so a bad row
        /// fails before any database work begins.
        /// </summary>
        public void PlancharChecadas(Guid sessionId, DataTable empleados, int idMotivo, int idUsuario, string Usuario) {

            ValidateSession(sessionId);

            try
            {
                List<TransaccionItem> transacciones = new List<TransaccionItem>();

                foreach (DataRow item in empleados.Rows) {
                    
                    var val = DateTime.MinValue;

                    // The sel, selIni and selFin columns are unboxed with (bool) casts, so each
                    // must hold a bool; DBNull there throws.
                    if ((bool) item["sel"]) {
                        // A DBNull value makes ToString return an empty string, which TryParse
                        // rejects, so in practice a time is added only when the column is
                        // non-null, and it is then cast directly to DateTime. With sel true and
                        // all four times set, a row yields four transactions.
                        if (item["horaEntrada"] != DBNull.Value || DateTime.TryParse(item["horaEntrada"].ToString(), out val)) transacciones.Add(ArmarTransaccion(Convert.ToInt32(item["idEmpleado"].ToString()), (DateTime) item["horaEntrada"], idMotivo, Usuario));
                        if (item["horaComida"] != DBNull.Value || DateTime.TryParse(item["horaComida"].ToString(), out val)) transacciones.Add(ArmarTransaccion(Convert.ToInt32(item["idEmpleado"].ToString()), (DateTime)item["horaComida"], idMotivo, Usuario));
                        if (item["retComida"] != DBNull.Value || DateTime.TryParse(item["retComida"].ToString(), out val)) transacciones.Add(ArmarTransaccion(Convert.ToInt32(item["idEmpleado"].ToString()), (DateTime)item["retComida"], idMotivo, Usuario));
                        if (item["horaSalida"] != DBNull.Value || DateTime.TryParse(item["horaSalida"].ToString(), out val)) transacciones.Add(ArmarTransaccion(Convert.ToInt32(item["idEmpleado"].ToString()), (DateTime)item["horaSalida"], idMotivo, Usuario));
                    }
                    // This check is independent of sel: a row with sel and selIni both true adds
                    // horaEntrada twice. For example, sel true, selIni true and selFin false with
                    // all four times set gives five transactions.
                    if ((bool)item["selIni"])
                    {
                        if (item["horaEntrada"] != DBNull.Value || DateTime.TryParse(item["horaEntrada"].ToString(), out val)) transacciones.Add(ArmarTransaccion(Convert.ToInt32(item["idEmpleado"].ToString()), (DateTime)item["horaEntrada"], idMotivo, Usuario));
                    }
                    // Same rule as selIni, applied to horaSalida.
                    if ((bool)item["selFin"]) if (item["horaSalida"] != DBNull.Value || DateTime.TryParse(item["horaSalida"].ToString(), out val)) transacciones.Add(ArmarTransaccion(Convert.ToInt32(item["idEmpleado"].ToString()), (DateTime)item["horaSalida"], idMotivo, Usuario));
                }

                Connection = DataServices.OpenConnection();

                Transaction = Connection.BeginTransaction();

                ChecadorService checadorService = new ChecadorService(sessionId, Connection, Transaction);

                // Passing true as the second argument asks the service to reprocess, unlike the
                // default false of the public UpdateTransaccion.
                checadorService.UpdateTransaccion(transacciones, true);

                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.Rollback();
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Read-only search of events for a branch between two dates.
        /// </summary>
        public DataTable SearchEventos(Guid sessionID, int idBranch, DateTime FechaIni, DateTime FechaFin) {

            ValidateSession(sessionID);

            DataTable dtEventos = null;

            try {
                Connection = DataServices.OpenConnection();

                ChecadorService checadorService = new ChecadorService(sessionID, Connection, Transaction);

                dtEventos = checadorService.SearchEventos(idBranch, FechaIni, FechaFin);
            
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dtEventos;

        }

        /// <summary>
        /// Saves a user event in a transaction and reports the outcome as a bool instead of
        /// returning data.
        /// </summary>
        public bool SaveEventoUsuario(Guid sessionID, EventosUsuarioInfo eventosUsuario) {

            ValidateSession(sessionID);

            try {

                Connection = DataServices.OpenConnection();

                Transaction = Connection.BeginTransaction();

                ChecadorService checadorService = new ChecadorService(sessionID, Connection, Transaction);

                checadorService.SaveEventoUsuario(eventosUsuario);

                Transaction.Commit();



            }
            catch (Exception ex) {
                // HandlException runs before Rollback here, so false is returned only if both
                // return normally.
                HandlException(ex);
                Transaction.Rollback();
                return false;
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return true;

        }

        /// <summary>
        /// Fetches the record for one user event through the two-argument service constructor, with
        /// no transaction.
        /// </summary>
        public DataTable GetEventosUsuarioInfo(Guid sessionID, int idEventoUsuario) {

            ValidateSession(sessionID);

            DataTable tbEventoUsuario = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection);
                tbEventoUsuario = checadorSvc.GetEventosUsuarioInfo(idEventoUsuario);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return tbEventoUsuario;

        }

        /// <summary>
        /// Changes an event's status inside a transaction; idUsuario is forwarded to the service.
        /// </summary>
        public void EventoStatus(Guid sessionID, int idEventoUsuario, bool status, int idUsuario)
        {

            ValidateSession(sessionID);

            try
            {

                Connection = DataServices.OpenConnection();

                Transaction = Connection.BeginTransaction();

                ChecadorService checadorService = new ChecadorService(sessionID, Connection, Transaction);

                checadorService.EventoStatus(idEventoUsuario, status, idUsuario);

                Transaction.Commit();

            }
            catch (Exception ex)
            {
                HandlException(ex);
                Transaction.Rollback();
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

        }

        /// <summary>
        /// Resolves a device id from its serial number; returns 0 if the lookup fails and
        /// HandlException returns normally.
        /// </summary>
        public int GetIdChecador(Guid sessionID, string numSerie) {
            var idChecador = 0;

            ValidateSession(sessionID);

            try
            {

                Connection = DataServices.OpenConnection();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection);
                idChecador = checadorSvc.GetIdChecador(numSerie);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return idChecador;

        }

        /// <summary>
        /// Returns the employees linked to a device, or null after a handled failure.
        /// </summary>
        public DataTable GetEmpleadosChecador(Guid sessionID, int idChecador) {

            DataTable tbEmTrab = null;

            ValidateSession(sessionID);

            try
            {

                Connection = DataServices.OpenConnection();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection);
                tbEmTrab = checadorSvc.GetEmpleadosChecador(idChecador);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return tbEmTrab;

        }

        /// <summary>
        /// Unlike the other readers, this method rethrows after HandlException, so callers see the
        /// original exception (with its stack trace kept by the bare throw) rather than a null
        /// table.
        /// </summary>
        public DataTable GetEmpleadoInfo(Guid sessionID, int idEmpleado) {
            DataTable tbEmTrab = null;

            ValidateSession(sessionID);

            try
            {

                Connection = DataServices.OpenConnection();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection);
                tbEmTrab = checadorSvc.GetEmpleadoInfo(idEmpleado);

            }
            catch (Exception ex)
            {
                HandlException(ex);
                throw;
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return tbEmTrab;
        }
        /// <summary>
        /// Returns the fingerprint rows for one employee on one device.
        /// </summary>
        public DataTable GetHuellasEmpleado(Guid sessionID, int idEmpleado, int idChecador) {

            DataTable huellas = null;

            ValidateSession(sessionID);

            try
            {

                Connection = DataServices.OpenConnection();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection);
                huellas = checadorSvc.GetHuellasEmpleado(idEmpleado, idChecador);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }



            return huellas;
        }

        /// <summary>
        /// Registers a mobile user on the device inside a transaction.
        /// </summary>
        public void SetUsuarioChecador(Guid sessionID, int IdChecador, ChecadorUsuarioCel usuario) {

            ValidateSession(sessionID);

            try
            {

                Connection = DataServices.OpenConnection();

                Transaction = Connection.BeginTransaction();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                checadorSvc.SetUsuarioChecador(IdChecador, usuario);

                Transaction.Commit();

            }
            catch (Exception ex)
            {
                Transaction.Rollback();
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

        }

        /// <summary>
        /// Stores all fingerprints in one transaction, so either every one is saved or, after a
        /// failure, none are; an empty list commits without writes.
        /// </summary>
        public void SaveHuellaUsuario(Guid sessionID, int IdChecador,List<HuellaUsuarioCel> huellas ) {

            ValidateSession(sessionID);

            try
            {

                Connection = DataServices.OpenConnection();

                Transaction = Connection.BeginTransaction();

                foreach (HuellaUsuarioCel huella in huellas)
                {
                    // A new service is built per fingerprint, but every instance shares the same
                    // connection and transaction.
                    ChecadorService checadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                    checadorSvc.SaveHuellaEmpleado(IdChecador, huella);

                }

                Transaction.Commit();

            }
            catch (Exception ex)
            {
                Transaction.Rollback();
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

        }

        /// <summary>
        /// Matches a fingerprint against the device's stored templates and returns a dictionary
        /// keyed by "result" plus either "status" or "message", and on success also "code" and
        /// "type". A successful match can also record a check-in transaction.
        /// </summary>
        public Dictionary<string,object> VerifyFinger(Guid sessionID, string huella, int idChecador, DateTime fecha, int timeZone, bool isMenu) {

            ValidateSession(sessionID);

            var valuesReturn = new Dictionary<string, object>();

            try
            {

                bool found = false;
                Connection = DataServices.OpenConnection();

                Transaction = Connection.BeginTransaction();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection, Transaction);

                // The result is checked for null below; a null table produces the "message" key
                // instead of "status".
                DataTable huellas = checadorSvc.GetHuellasChecador(idChecador);

                Finger mFinger = new Finger();

                if (huellas != null)
                {
                    // Plantilla de la huella recibida, comparada con la plantilla (en base64) de cada huella del reloj.
                    byte[] plantilla = mFinger.GetTemplate(huella);

                    foreach (DataRow item in huellas.Rows)
                    {
                        // Each stored template is read as base64 from the Huella column and
                        // compared with the template of the received fingerprint.
                        ResultInfo result = mFinger.VerFingerTemplate(Convert.FromBase64String(item["Huella"].ToString()), plantilla);

                        bool resultado = result.Result;

                        if (!resultado)
                            continue;

                        found = true;

                        // The returned string lists errors, and an empty string means the incident
                        // was applied; its text becomes the "status" shown to the caller when it
                        // isn't empty.
                        string errores = checadorSvc.ApplyIncidenciaEmpleado(item["Codigo"].ToString(), fecha);

                        if (errores.Length == 0)
                        {
                            valuesReturn.Add("result", true);

                            // The column value is turned into a string and parsed as a bool, so it
                            // must read as "True" or "False" in any letter case.
                            if (Convert.ToBoolean(item["AfectaIncidencia"].ToString()))
                            {
                                // In menu mode a match is confirmed without writing a transaction.
                                if (!isMenu)
                                {
                                    TransaccionItem tran = new TransaccionItem();
                                    tran.Codigo = item["Codigo"].ToString();
                                    tran.Fecha = fecha;
                                    tran.IdChecador = idChecador;
                                    tran.IdEmpleado = Convert.ToInt32(item["IdEmpleado"].ToString());
                                    tran.IdMotivo = 0;
                                    tran.inOutMotivo = 0;
                                    tran.Manual = false;
                                    // This device-recorded transaction uses ModoVerificacion 0,
                                    // while ArmarTransaccion uses 2.
                                    tran.ModoVerificacion = 0;
                                    tran.Procesada = false;

                                    checadorSvc.UpdateTransaccion(tran);

                                }
                            }

                            valuesReturn.Add("status", "Acceso Correcto");
                            valuesReturn.Add("code", item["Codigo"].ToString());
                            valuesReturn.Add("type", item["Tipo"].ToString());
                        }
                        else {
                            valuesReturn.Add("result", false);
                            valuesReturn.Add("status", errores);
                        }

                        // Only the first matching template is processed; any later rows that would
                        // also match are never evaluated.
                        break;
                    }

                    // Reached when the table has rows but none match, or when it has no rows at
                    // all.
                    if (!found) {
                        valuesReturn.Add("result", false);
                        valuesReturn.Add("status", "Huella no encontrada");
                    }
                }
                else
                {
                    valuesReturn.Add("result",false);
                    valuesReturn.Add("message", "No se obtuvieron huellas");
                }

                // Commits the incident and any transaction written above together.
                Transaction.Commit();

            }
            catch (Exception ex)
            {
                Transaction.Rollback();
                HandlException(ex);
                valuesReturn.Add("result", false);
                valuesReturn.Add("message", "Error al verificar las huellas " + ex.Message);
            }
            finally {
                DataServices.CloseConnection(Connection);
            }
            return valuesReturn;
        }

        /// <summary>
        /// Grants a user access to a device inside a transaction. The service takes idUser before
        /// idChecador, the reverse of this method's parameter order.
        /// </summary>
        public void AddUser(Guid sessionID, int idChecador, int idUser,int userUpdate) {
            ValidateSession(sessionID);
            try
            {

                Connection = DataServices.OpenConnection();
                Transaction = Connection.BeginTransaction();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                checadorSvc.AddUser(idUser, idChecador, userUpdate);

                Transaction.Commit();

            }
            catch (Exception ex) {
                HandlException(ex);
                Transaction.Rollback();
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }


        }

        /// <summary>
        /// Removes one access record by its own id rather than by device and user.
        /// </summary>
        public void RemoveUser(Guid sessionID, int idChecadorAcceso) {
            ValidateSession(sessionID);
            try
            {

                Connection = DataServices.OpenConnection();
                Transaction = Connection.BeginTransaction();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection, Transaction);
                checadorSvc.RemoveUser(idChecadorAcceso);

                Transaction.Commit();

            }
            catch (Exception ex)
            {
                HandlException(ex);
                Transaction.Rollback();
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }


        }

        /// <summary>
        /// Starts from an empty table instead of null, so a handled failure returns an empty
        /// DataTable.
        /// </summary>
        public DataTable LoadAcceos(Guid sessionID, int IdChecador) {
            ValidateSession(sessionID);
            var tbAccesosCh = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();

                ChecadorService checadorSvc = new ChecadorService(sessionID, Connection);
                tbAccesosCh = checadorSvc.LoadChecadorAccesos(IdChecador);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(Connection);
            }

            return tbAccesosCh;

        }


        #region "Overrides"

        

        /// <summary>
        /// Counts the device records visible to the given user and branch that match the
        /// conditions; 0 after a handled failure.
        /// </summary>
        public int GetTotalRecordsAdminChecadores(Guid sessionID, int idUsuario, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);
            int recordsCount = 0;
            try
            {
                Connection = DataServices.OpenConnection();

                Service = new ChecadorService(sessionID, Connection, Transaction);

                recordsCount = Service.GetTotalRecordsAdminChecadores(idUsuario, idBranch, conditions);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return recordsCount;
        }

         

        /// <summary>
        /// Page count for the same search; callers pairing it with SearchAdminChecadores should
        /// pass the same conditions.
        /// </summary>
        public int GetNumberOfPagesAdminChecadores(Guid sessionID, int idUsuario, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);
            int numberOfPages = 0;
            try
            {
                Connection = DataServices.OpenConnection();

                Service = new ChecadorService(sessionID, Connection, Transaction);

                numberOfPages = Service.GetNumberOfPagesAdminChecadores(idUsuario, idBranch, conditions);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return numberOfPages;
        }

        

        /// <summary>
        /// Returns one page of the filtered, sorted device list; page and pageSize are forwarded
        /// unchanged to the service.
        /// </summary>
        public DataTable SearchAdminChecadores(Guid sessionID, int idUsuario, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            ValidateSession(sessionID);
            DataTable dtSearch = null;
            try
            {
                Connection = DataServices.OpenConnection();

                Service = new ChecadorService(sessionID, Connection, Transaction);

                dtSearch = Service.SearchAdminChecadores(idUsuario, idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dtSearch;
        }

        #endregion
    }

    /// <summary>
    /// Carries the input for ExportEmployeesToChecks: every checador in checadores receives the
    /// whole checadoresUsuariosItem list.
    /// </summary>
    public class ChecadoresUsuariosCollections {
        public List<ChecadorUsuarioItem> checadoresUsuariosItem { get; set; }
        public List<ChecadorItem> checadores { get; set; }
        
    }
}
