/*
 * Exposes form-design operations keyed by a session id. Every public method except the constructor
 * calls ValidateSession first, then opens a connection into the inherited Connection member,
 * builds a FormularioService bound to that session and connection, hands it the work, and closes
 * the connection in finally. Read and deserialize methods run without beginning a transaction.
 * Save and delete methods begin one, pass it to the service and commit on success; on failure they
 * roll back and rethrow, so the outer catch passes the error to HandlException. If HandlException
 * returns, a method returns its starting value: null for most, but an empty list, an empty string
 * or a new object for a few.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// The parameterless FormularioService given to the base is separate from the
    /// session-and-connection services that each method below creates for its own call.
    /// </summary>
    public class FormularioFacade :  CatalogFacade<FormularioInfo, FormularioService>
    {
        public FormularioFacade() : base(new FormularioService())
        {
        }

        /// <summary>
        /// Returns the forms of one document version as catalog rows, exactly as the service lists
        /// them, or null if HandlException returns.
        /// </summary>
        public List<FormularioItem> LoadList(Guid sessionID, int idDocumento, int version)
        {
            // This call sits outside the try, so a session failure reaches the caller directly, is
            // never passed to HandlException, and happens before any connection is opened.
            ValidateSession(sessionID);
            List<FormularioItem> list = null;
            try
            {
                Connection = DataServices.OpenConnection();
                FormularioService service = new FormularioService(sessionID, Connection);
                list = service.LoadList(idDocumento, version);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Runs on success and on failure alike, closing the connection this call stored in
                // Connection.
                DataServices.CloseConnection(Connection);
            }

            return list;
        }

        /// <summary>
        /// Takes no form id, so the MapIcon list, each entry an index with a file name, is the same
        /// whichever form is being edited.
        /// </summary>
        public List<MapIcon> LoadMapIcons(Guid sessionID)
        {
            ValidateSession(sessionID);
            List<MapIcon> list = null;
            try
            {
                Connection = DataServices.OpenConnection();
                FormularioService service = new FormularioService(sessionID, Connection);
                list = service.LoadMapIcons();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return list;
        }

        /// <summary>
        /// Starts from an empty list rather than null, so a caller gets an empty list when
        /// HandlException returns; a successful call replaces it with the service's list.
        /// </summary>
        public List<ContainerNode> LoadContainers(Guid sessionID, int idFormulario)
        {
            ValidateSession(sessionID);
            List<ContainerNode> list = new List<ContainerNode>();
            try
            {
                Connection = DataServices.OpenConnection();
                FormularioService service = new FormularioService(sessionID, Connection);
                list = service.LoadContainers(idFormulario);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return list;
        }

        /// <summary>
        /// Returns the form's markup as the service renders it; the fallback after HandlException
        /// is an empty string, not null.
        /// </summary>
        public string LoadHtmlUI(Guid sessionID, int idFormulario)
        {
            ValidateSession(sessionID);
            string renderedUI = string.Empty;
            try
            {
                Connection = DataServices.OpenConnection();
                FormularioService service = new FormularioService(sessionID, Connection);
                renderedUI = service.LoadHtmlUI(idFormulario);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return renderedUI;
        }

        /// <summary>
        /// Returns the form description in JSON as the service builds it, with an empty string as
        /// the fallback after HandlException.
        /// </summary>
        public string LoadJsonUI(Guid sessionID, int idFormulario)
        {
            ValidateSession(sessionID);
            string json = string.Empty;
            try
            {
                Connection = DataServices.OpenConnection();
                FormularioService service = new FormularioService(sessionID, Connection);
                json = service.LoadJsonUI(idFormulario);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return json;
        }

        /// <summary>
        /// Turns a JSON string into ContainerNode objects through the service. The service still
        /// receives an open connection even though no transaction is begun; null is the fallback.
        /// </summary>
        public List<ContainerNode> DeserializeContainers(Guid sessionId, string json)
        {
            ValidateSession(sessionId);
            List<ContainerNode> containers = null;
            try
            {
                Connection = DataServices.OpenConnection();
                FormularioService service = new FormularioService(sessionId, Connection);
                containers = service.DeserializeContainers(json);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return containers;
        }

        /// <summary>
        /// Saves a form's container nodes and removes the containers whose ids are in
        /// contenedoresEliminados, all in one transaction, so either every change commits or the
        /// rollback undoes them together.
        /// </summary>
        public void SaveContainers(Guid sessionId, int idFormulario, List<ContainerNode> contenedores, List<int> contenedoresEliminados)
        {
            ValidateSession(sessionId);
            try
            {
                Connection = DataServices.OpenConnection();
                // The inner try covers only the work inside the transaction, so a failure in
                // OpenConnection skips the rollback and goes straight to the outer catch.
                try
                {
                    // The transaction is stored on the inherited Transaction member and passed to
                    // the service, so the service's writes fall inside this commit or rollback.
                    Transaction = DataServices.BeginTransaction(Connection);
                    FormularioService service = new FormularioService(sessionId, Connection, Transaction);
                    service.SaveContainers(idFormulario, contenedores, contenedoresEliminados);
                    Transaction.Commit();
                }
                catch(Exception ex)
                {
                    // Undoes any partial writes, then rethrows so the outer catch passes the error
                    // to HandlException; the connection still closes in finally.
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
        /// Loads every FormControl of one form through the service, without a transaction; null is
        /// the fallback.
        /// </summary>
        public List<FormControl> LoadControls(Guid sessionId, int idFormulario)
        {
            ValidateSession(sessionId);
            List<FormControl> list = null;
            try
            {
                Connection = DataServices.OpenConnection();
                FormularioService service = new FormularioService(sessionId, Connection);
                list = service.LoadControls(idFormulario);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return list;
        }

        /// <summary>
        /// Saves one control and returns it reloaded by the id that SaveControl returns. The reload
        /// runs on the same connection and transaction, so it reads the row just written before the
        /// commit.
        /// </summary>
        public FormControl SaveControl(Guid sessionID, int idFormulario, FormControl control)
        {
            ValidateSession(sessionID);
            FormControl info = null;
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    FormularioService service = new FormularioService(sessionID, Connection, Transaction);
                    int newId = service.SaveControl(idFormulario, control);
                    // This runs before Commit, so if the reload throws, the save is rolled back as
                    // well and the method returns null after HandlException.
                    info = service.LoadControl(newId);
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

            return info;
        }
        
        /// <summary>
        /// Saves a batch of controls in one transaction and returns the list the service gives
        /// back; a failure on any control rolls back the whole batch.
        /// </summary>
        public List<FormControl> SaveControls(Guid sessionID, int idFormulario, List<FormControl> controls)
        {
            ValidateSession(sessionID);
            List<FormControl> list = null;
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    FormularioService service = new FormularioService(sessionID, Connection, Transaction);
                    list = service.SaveControls(idFormulario, controls);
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

            return list;
        }

        /// <summary>
        /// Builds one FormControl from a JSON object through the service, with no transaction; null
        /// is the fallback.
        /// </summary>
        public FormControl DeserializeFormControl(Guid sessionID, JObject jsonControl)
        {
            ValidateSession(sessionID);
            FormControl info = null;
            try
            {
                Connection = DataServices.OpenConnection();
                FormularioService service = new FormularioService(sessionID, Connection);
                info = service.DeserializeFormControl(jsonControl);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return info;
        }

        /// <summary>
        /// Does the same for a JSON array, giving one FormControl per element as the service
        /// produces them; null is the fallback.
        /// </summary>
        public List<FormControl> DeserializeFormControls(Guid sessionID, JArray jsonControls)
        {
            ValidateSession(sessionID);
            List<FormControl> list = null;
            try
            {
                Connection = DataServices.OpenConnection();
                FormularioService service = new FormularioService(sessionID, Connection);
                list = service.DeserializeFormControls(jsonControls);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return list;
        }

        /// <summary>
        /// Loads one control by id. It starts from a new FormControl, so the fallback after
        /// HandlException is an empty object rather than null.
        /// </summary>
        public FormControl LoadControl(Guid sessionId, int id)
        {
            ValidateSession(sessionId);
            FormControl info = new FormControl();
            try
            {
                Connection = DataServices.OpenConnection();
                FormularioService service = new FormularioService(sessionId, Connection, Transaction);
                info = service.LoadControl(id);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return info;
        }

        /// <summary>
        /// Deletes the control whose id is idFormularioCampo inside a transaction; on failure the
        /// delete is rolled back before HandlException sees the error.
        /// </summary>
        public void DeleteControl(Guid sessionId, int idFormularioCampo)
        {
            ValidateSession(sessionId);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    FormularioService service = new FormularioService(sessionId, Connection, Transaction);
                    service.DeleteControl(idFormularioCampo);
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
        /// Builds a GridColumn from a JSON string through the service, with no transaction; null is
        /// the fallback.
        /// </summary>
        public GridColumn DeserializeColumn(Guid sessionId, string json)
        {
            ValidateSession(sessionId);
            GridColumn field = null;
            try
            {
                Connection = DataServices.OpenConnection();
                FormularioService service = new FormularioService(sessionId, Connection);
                field = service.DeserializeColumn(json);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return field;
        }

        /// <summary>
        /// Saves one grid column, addressed by form, container and field ids, inside a transaction.
        /// Unlike SaveControl it returns nothing and does not reload the saved row.
        /// </summary>
        public void SaveColumn(Guid sessionId, int idFormulario, int idContenedor, int idCampo, GridColumn info)
        {
            ValidateSession(sessionId);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    FormularioService service = new FormularioService(sessionId, Connection, Transaction);
                    service.SaveColumn(idFormulario, idContenedor, idCampo, info);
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
        /// Deletes one grid column, addressed by form, container, field and column ids, inside a
        /// transaction that is rolled back on failure.
        /// </summary>
        public void DeleteColumn(Guid sessionId, int idFormulario, int idContenedor, int idCampo, int idColumnaField)
        {
            ValidateSession(sessionId);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    FormularioService service = new FormularioService(sessionId, Connection, Transaction);
                    service.DeleteColumn(idFormulario, idContenedor, idCampo, idColumnaField);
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
    }
}
