/*
 * Serves employee operations: listings and searches, lookups by code, birth date or password,
 * imports, shift scheduling, password setting and per-employee documents. Every method validates
 * the session, opens a connection stored in the inherited Connection field, makes one
 * EmpleadoService call and closes the connection in finally. Writes wrap the call in a transaction
 * held in the Transaction field, committing on success and rolling back and rethrowing on failure,
 * so the outer catch passes every error to HandlException. Reads begin no transaction. The bulk
 * import can also be queued to run against this same facade instance.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Data;
using Miratix.Kernel.Queue;
using FileInfo=Miratix.Kernel.Business.FileInfo;

namespace Miratix.Business.RH
{
    public class EmpleadoFacade : CatalogFacade<EmpleadoInfo, EmpleadoService>{
        #region "Constructors"
        public EmpleadoFacade() : base(new EmpleadoService()) { }
        #endregion

        #region "Methods"
        /// <summary>
        /// Returns the full employee list table from the service, or null if the load fails and
        /// HandlException does not throw.
        /// </summary>
        public DataTable LoadList(Guid sessionID)
        {
            this.ValidateSession(sessionID);

            DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                this.Service = new EmpleadoService(sessionID, this.Connection);

                result = this.Service.LoadList();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        /// <summary>
        /// Keyword search within a branch. It uses a local service rather than the inherited
        /// Service field, so that field is left untouched.
        /// </summary>
        public List<EmpleadoItem> BuscarEmpleados(Guid sessionID, int idBranch, string keyword) {
            this.ValidateSession(sessionID);

            List<EmpleadoItem> result = null;

            try {
                this.Connection = DataServices.OpenConnection();

                EmpleadoService service = new EmpleadoService(sessionID, this.Connection);

                result = service.BuscarEmpleados(idBranch, keyword);
            }
            catch (Exception ex) {
                this.HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        /// <summary>
        /// The result starts as an empty list rather than null. If the call fails and
        /// HandlException returns, the caller gets an empty list, unlike the other reads here.
        /// </summary>
        public List<EmpleadoItem> GetEmpleadosEmpresa(Guid sessionID, int idSucursal)
        {
            this.ValidateSession(sessionID);

            List<EmpleadoItem> result = new List<EmpleadoItem>();

            try
            {
                this.Connection = DataServices.OpenConnection();

                this.Service = new EmpleadoService(sessionID, this.Connection, this.Transaction);

                result = this.Service.GetEmpleadosEmpresa(idSucursal);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        /// <summary>
        /// Looks up one employee by code within a branch. No transaction is begun, so the service
        /// receives the current value of the Transaction field.
        /// </summary>
        public EmpleadoInfo GetDetailByCode(Guid sessionID, string codigo, int idSucursal)
        {
            this.ValidateSession(sessionID);

            EmpleadoInfo result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                this.Service = new EmpleadoService(sessionID, Connection, Transaction);

                result = this.Service.GetDetailByCode(codigo, idSucursal);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Follows the same read pattern as GetDetailByCode, keyed by code and company id, and
        /// returns a DataTable.
        /// </summary>
        public DataTable LoadEmpleadoCodigoCompania(Guid sessionID, string codigo, int idEmpresa)
        {
            this.ValidateSession(sessionID);

            DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                this.Service = new EmpleadoService(sessionID, Connection, Transaction);

                result = this.Service.LoadEmpleadoCodigoCompania(codigo, idEmpresa);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Imports one employee, identified by compania and codigoEmpleado, using idEmpresaAdam.
        /// The whole import commits or rolls back as a single transaction.
        /// </summary>
        public void ImportarEmpleado(Guid sessionID, int idEmpresaAdam, string compania, string codigoEmpleado)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    // The local variable named Service hides the inherited field, so this.Service
                    // is not replaced by this call.
                    EmpleadoService Service = new EmpleadoService(sessionID, this.Connection, Transaction);
                    Service.ImportarEmpleado(idEmpresaAdam, compania, codigoEmpleado);

                    this.Transaction.Commit();
                }
                catch (System.Exception ex)
                {
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (System.Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return;
        }

        /// <summary>
        /// Programa el cambio de un turno de trabajo para un empleado
        /// </summary>
        public void ProgramarCambioTurno(Guid sessionID, int IdEmpleado, int IdTurnoActual, int IdTurnoNuevo, DateTime Fecha)
        {
            // Session validation runs before any connection is opened. The shift change is written
            // inside its own transaction.
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    EmpleadoService Service = new EmpleadoService(sessionID, this.Connection, Transaction);
                    Service.ProgramarCambioTurno(IdEmpleado, IdTurnoActual, IdTurnoNuevo, Fecha);

                    this.Transaction.Commit();
                }
                catch (System.Exception ex)
                {
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (System.Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

        }

        /// <summary>
        /// Establece el password de un empleado
        /// </summary>
        public void EstablecerPassword(Guid sessionID, int IdEmpleado, String Password)
        {
            // The password change runs in its own transaction. The password is handed to the
            // service exactly as received, with no processing here.
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    EmpleadoService Service = new EmpleadoService(sessionID, this.Connection, Transaction);
                    Service.EstablecerPassword(IdEmpleado, Password);

                    this.Transaction.Commit();
                }
                catch (System.Exception ex)
                {
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (System.Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

        /// <summary>
        /// Bulk import for a branch with no transaction begun here, so this method does not roll
        /// back anything the service writes before a failure. GetAsyncImportarEmpleadosAdam queues
        /// a task that invokes this method by name with the same two arguments.
        /// </summary>
        public void ImportarEmpleadosAdam(Guid sessionID, int idSucursal)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                this.Service = new EmpleadoService(sessionID, Connection);
                
                this.Service.ImportarEmpleadosAdam(idSucursal);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return;
        }

        /// <summary>
        /// Returns once the import is queued, not after the import has run.
        /// </summary>
        public Miratix.Kernel.Queue.AsyncTaskInfo GetAsyncImportarEmpleadosAdam(Guid sessionID, int idSucursal)
        {
            this.ValidateSession(sessionID);

            Miratix.Kernel.Queue.AsyncTaskInfo result = null;
            // Local connection: the queued task runs ImportarEmpleadosAdam on this same facade and
            // its this.Connection, which must not be closed here.
            IDbConnection connection = null;

            try
            {
                // Fully qualified because the unqualified name would resolve to
                // Miratix.Business.RH.AsyncTaskFacade, the empty facade in this namespace.
                Miratix.Kernel.Queue.AsyncTaskFacade Facade = new Miratix.Kernel.Queue.AsyncTaskFacade();
                // Queues a call to ImportarEmpleadosAdam on this instance by method name. The
                // argument array must match that method's parameters in order and type (Guid,
                // int). The returned task info is what this method hands back.
                result = Facade.QueueTask(sessionID, this, "ImportarEmpleadosAdam", new object[] { sessionID, idSucursal });

                connection = DataServices.OpenConnection();

                // The service is built with only the session id, and its cache is cleared after
                // the task has been queued.
                EmpleadoService service = new EmpleadoService(sessionID);
                service.ClearCache();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
    
            return result;
        }

        /// <summary>
        /// Finds an employee by number and birth date. It returns null when the lookup fails and
        /// HandlException returns.
        /// </summary>
        public EmpleadoInfo GetEmpleadoByFechaNac(Guid sessionID, string numEmpleado, DateTime fechaNac)
        {

            this.ValidateSession(sessionID);

            EmpleadoInfo result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                this.Service = new EmpleadoService(sessionID, Connection, Transaction);

                result = this.Service.GetEmpleadoByFechaNac(numEmpleado, fechaNac);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;

        }
        /// <summary>
        /// Follows the same read pattern, keyed by employee number and password; the password
        /// reaches the service unchanged.
        /// </summary>
        public EmpleadoInfo GetEmpleadoByContrasena(Guid sessionID, string numEmpleado, string contraseana)
        {
            this.ValidateSession(sessionID);

            EmpleadoInfo result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                this.Service = new EmpleadoService(sessionID, Connection, Transaction);

                result = this.Service.GetEmpleadoByContrasena(numEmpleado, contraseana);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Lists the documents attached to one employee. This is a read, with no transaction begun.
        /// </summary>
        public List<DocumentoEmpleadoItem> GetDocumentos(Guid sessionID, int idEmpleado)
        {
            this.ValidateSession(sessionID);

            List<DocumentoEmpleadoItem> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                EmpleadoService Service = new EmpleadoService(sessionID, Connection, Transaction);

                result = Service.GetDocumentos(idEmpleado);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Fetches a single stored file by a string id, unlike the integer document id that
        /// DeleteDocumento takes.
        /// </summary>
        public FileInfo GetDocumento(Guid sessionID, string idArchivo)
        {
            this.ValidateSession(sessionID);

            FileInfo result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                EmpleadoService Service = new EmpleadoService(sessionID, Connection, Transaction);

                result = Service.GetDocumento(idArchivo);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Saves the document item for the employee in a transaction. It returns the same item
        /// instance that was passed in, even after a failure if HandlException returns.
        /// </summary>
        public DocumentoEmpleadoItem UpdateDocumento(Guid sessionID, int idEmpleado, DocumentoEmpleadoItem item)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                this.Transaction = this.Connection.BeginTransaction();

                EmpleadoService Service = new EmpleadoService(sessionID, this.Connection, Transaction);
                Service.UpdateDocumento(idEmpleado, item);

                this.Transaction.Commit();
                }
                catch (System.Exception ex)
                {
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (System.Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return item;

        }

        public void DeleteDocumento(Guid sessionID, int idDocumentoEmpleado)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                this.Transaction = this.Connection.BeginTransaction();

                EmpleadoService Service = new EmpleadoService(sessionID, this.Connection, Transaction);
                // The document is fetched by id and then deleted inside the same transaction, so a
                // failure in either step rolls back both.
                Service.DeleteDocumento(Service.GetDocumento(idDocumentoEmpleado));

                this.Transaction.Commit();
                }
                catch (System.Exception ex)
                {
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (System.Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }
    }
}
