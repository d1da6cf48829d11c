/*
 * Exposes document operations as entry points that each check the session and hand the work to a
 * DocumentoService built for that call. These operations cover user and group assignments,
 * versions and their field trees, instances, workflow steps and listings. Every method calls
 * ValidateSession first, opens a connection through DataServices into the inherited Connection
 * member, and closes it in a finally block. Writes also begin a transaction into the inherited
 * Transaction member, commit after the service call and roll back on failure; reads run without
 * one. Since Connection, Transaction and Service live on the facade instance, each call replaces
 * them. SaveInstance, NextStep and PreviousStep also run custom-action hooks after their commit.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;


namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// Facade for documents on top of CatalogFacade; the base constructor receives a
    /// DocumentoService with no session or connection, and each method below builds its own service
    /// bound to the caller's session and the connection it opens.
    /// </summary>
    public class DocumentoFacade : CatalogFacade<DocumentoInfo, DocumentoService>
    {
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public DocumentoFacade() : base(new DocumentoService())
        {

        }

        #region USUARIOS
        /// <summary>
        /// Replaces the user assignments of document idDocumento with the rows of Usuarios inside
        /// one transaction; the table is handed to the service as is.
        /// </summary>
        public void SaveUsuarios(Guid sessionID, int idDocumento, DataTable Usuarios)
        {
            // Runs before the try, so if validation throws, the method leaves before any
            // connection is opened and the finally block that closes it is never entered.
            ValidateSession(sessionID);
            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        // Begins the transaction directly on the connection, while the version and
                        // instance methods further down go through DataServices.BeginTransaction.
                        Transaction = Connection.BeginTransaction();
                        // Stores the service in the inherited Service member rather than a local,
                        // so the facade keeps this call's service after the method returns.
                        Service = new DocumentoService(sessionID, Connection, Transaction);
                        Service.SaveUsuarios(idDocumento, Usuarios);
                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The exception goes to HandlException before the rollback, so the
                        // rollback only runs if HandlException returns normally.
                        HandlException(ex);
                        Transaction.Rollback();
                    }
                }
                catch (Exception ex)
                {
                    // Catches a failure of OpenConnection, or anything that leaves the inner
                    // catch, so the method returns without a value to report.
                    HandlException(ex);
                }
            }
            finally
            {
                // Runs on success and on failure alike, so every exit path hands the current
                // Connection back to DataServices.
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Same transactional flow as SaveUsuarios, applied to the user groups of document
        /// idDocumento from the GruposUsuario table.
        /// </summary>
        public void SaveGruposUsuario(Guid sessionID, int idDocumento, DataTable GruposUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        Transaction = Connection.BeginTransaction();
                        Service = new DocumentoService(sessionID, Connection, Transaction);
                        Service.SaveGruposUsuario(idDocumento, GruposUsuario);
                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        HandlException(ex);
                        Transaction.Rollback();
                    }
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Reads the users assigned to a document without a transaction; if the service throws and
        /// HandlException returns, the caller gets null.
        /// </summary>
        public DataTable LoadUsuarios(Guid sessionID, int idDocumento)
        {
            ValidateSession(sessionID);
            DataTable result = null;
            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    result = service.LoadUsuarios(idDocumento);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return result;
        }

        /// <summary>
        /// Reads the user groups assigned to a document; null comes back when the read fails and
        /// HandlException returns.
        /// </summary>
        public DataTable LoadGruposUsuario(Guid sessionID, int idDocumento)
        {
            ValidateSession(sessionID);
            DataTable result = null;
            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    result = service.LoadGruposUsuario(idDocumento);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return result;
        }

        /// <summary>
        /// Removes one user from a document inside a transaction; idSucursal is passed along with
        /// idUsuario, so the same user id can be removed per branch.
        /// </summary>
        public void RemoveUsuario(Guid sessionID, int idDocumento, int idUsuario, int idSucursal)
        {
            ValidateSession(sessionID);

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        Transaction = Connection.BeginTransaction();
                        Service = new DocumentoService(sessionID, Connection, Transaction);
                        Service.RemoveUsuario(idDocumento, idUsuario, idSucursal);

                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        HandlException(ex);
                        Transaction.Rollback();
                    }
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Removes one user group from a document inside a transaction, with the same order of
        /// rollback and HandlException as RemoveUsuario.
        /// </summary>
        public void RemoveGrupoUsuario(Guid sessionID, int idDocumento, int idGrupoUsuario)
        {
            ValidateSession(sessionID);

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        Transaction = Connection.BeginTransaction();
                        Service = new DocumentoService(sessionID, Connection, Transaction);
                        Service.RemoveGrupoUsuario(idDocumento, idGrupoUsuario);

                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        HandlException(ex);
                        Transaction.Rollback();
                    }
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
        #endregion

        /// <summary>
        /// Lists the documents reachable by a user in a branch; note that the branch id comes
        /// before the user id here and in the service call.
        /// </summary>
        public List<DocumentoItem> LoadDocumentsByUser(Guid sessionID, int idSucursal, int idUsuario)
        {
            ValidateSession(sessionID);
            List<DocumentoItem> items = null;
            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    items = service.LoadDocumentsByUser(idSucursal, idUsuario);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return items;
        }

        /// <summary>
        /// Lists the versions of a document; null is returned if the read fails and HandlException
        /// returns.
        /// </summary>
        public List<VersionItem> LoadVersiones(Guid sessionID, int idDocumento)
        {
            ValidateSession(sessionID);
            List<VersionItem> items = null;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    // This local is named Service, so inside this method it hides the inherited
                    // Service member, which stays unchanged.
                    DocumentoService Service = new DocumentoService(sessionID, Connection);
                    items = Service.LoadVersiones(idDocumento);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return items;
        }

        /// <summary>
        /// Loads the version marked active for a document; the result starts as an empty
        /// VersionInfo, so a failed read that HandlException lets pass yields an empty object
        /// rather than null.
        /// </summary>
        public VersionInfo LoadActiveVersion(Guid sessionID, int idDocumento)
        {
            ValidateSession(sessionID);
            VersionInfo dataInfo = new VersionInfo();

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    // Passes the inherited Transaction as it stands; this method begins none, so
                    // the service gets whatever value the member currently holds.
                    DocumentoService service = new DocumentoService(sessionID, Connection, Transaction);
                    dataInfo = service.LoadActiveVersion(idDocumento);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dataInfo;
        }

        /// <summary>
        /// Saves a new version of a document inside a transaction and returns what the service
        /// produced, or null if saving fails and HandlException returns.
        /// </summary>
        public VersionInfo SaveVersion(Guid sessionID, int idDocumento, VersionInfo version)
        {
            VersionInfo result = null;
            ValidateSession(sessionID);
            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        // Obtains the transaction through DataServices instead of calling the
                        // connection directly, unlike the user and group methods above.
                        Transaction = DataServices.BeginTransaction(Connection);

                        DocumentoService Service = new DocumentoService(sessionID, Connection, Transaction);
                        result = Service.SaveVersion(idDocumento, version);

                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Here the rollback comes first and the exception is thrown on to the
                        // outer catch, so HandlException sees it only once, after the transaction
                        // is undone.
                        Transaction.Rollback();
                        throw ex;
                    }
                }
                catch (Exception ex)
                {
                    // Receives both connection failures and the rethrown error from the inner
                    // catch.
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Loads a specific version number of a document; like LoadActiveVersion it starts from an
        /// empty VersionInfo and passes the current Transaction member.
        /// </summary>
        public VersionInfo LoadVersion(Guid sessionID, int idDocumento, int version)
        {
            ValidateSession(sessionID);
            VersionInfo dataInfo = new VersionInfo();

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection, Transaction);
                    dataInfo = service.LoadVersion(idDocumento, version);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dataInfo;
        }

        /// <summary>
        /// Updates an existing version inside a transaction with the same rollback-then-rethrow
        /// order as SaveVersion; the result is null on a handled failure.
        /// </summary>
        public VersionInfo UpdateVersion(Guid sessionID, int idDocumento, VersionInfo version)
        {
            ValidateSession(sessionID);

            VersionInfo result = null;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        Transaction = DataServices.BeginTransaction(Connection);

                        DocumentoService Service = new DocumentoService(sessionID, Connection, Transaction);
                        result = Service.UpdateVersion(idDocumento, version);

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
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Builds a VersionInfo from a JSON string through the service; a connection is opened but
        /// no transaction, so nothing here commits.
        /// </summary>
        public VersionInfo CreateVersion(Guid sessionID, string json)
        {
            ValidateSession(sessionID);
            VersionInfo result = null;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService Service = new DocumentoService(sessionID, Connection);
                    result = Service.CreateVersion(json);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Returns a new empty VersionInfo directly; unlike the other methods it neither validates
        /// the session nor opens a connection.
        /// </summary>
        public VersionInfo CreateVersion(Guid sessionID)
        {
            return new VersionInfo();
        }

        /// <summary>
        /// Turns a JSON string into a list of DocumentNode fields using the service; the result is
        /// null if that fails and HandlException returns.
        /// </summary>
        public List<DocumentNode> DeserializeVersionFields(Guid sessionID, string json)
        {
            ValidateSession(sessionID);
            List<DocumentNode> campos = null;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService Service = new DocumentoService(sessionID, Connection);
                    campos = Service.DeserializeVersionFields(json);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return campos;
        }

        /// <summary>
        /// Saves the field tree of one version in a single transaction, so new or changed nodes in
        /// campos and removals listed by id in camposEliminados commit or roll back together.
        /// </summary>
        public List<DocumentNode> SaveVersionFields(Guid sessionID, int idDocumento, int version, List<DocumentNode> campos, List<int> camposEliminados)
        {
            ValidateSession(sessionID);

            List<DocumentNode> result = null;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        Transaction = DataServices.BeginTransaction(Connection);
                        DocumentoService service = new DocumentoService(sessionID, Connection, Transaction);
                        // The returned list is the service's view of the saved fields, which the
                        // caller should use in place of the input campos.
                        result = service.SaveVersionFields(idDocumento, version, campos, camposEliminados);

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
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Loads the fields of a version beneath the root field idCampoRaiz; null is returned on a
        /// handled failure.
        /// </summary>
        public List<DocumentNode> LoadVersionFields(Guid sessionID, int idDocumento, int version, int idCampoRaiz)
        {
            ValidateSession(sessionID);

            List<DocumentNode> result = null;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();

                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    result = service.LoadVersionFields(idDocumento, version, idCampoRaiz);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Asks the service for a view-model script covering the fields below idCampoRaiz of a
        /// version; a handled failure yields an empty string, not null.
        /// </summary>
        public string CreateViewModelScript(Guid sessionID, int idDocumento, int version, int idCampoRaiz)
        {
            ValidateSession(sessionID);
            string script = string.Empty;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();

                    DocumentoService Service = new DocumentoService(sessionID, Connection);
                    script = Service.CreateViewModelScript(idDocumento, version, idCampoRaiz);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return script;
        }

        /// <summary>
        /// Creates a new instance for a document version without a transaction; the variable starts
        /// as an empty DocumentInstance, which is what a handled failure returns.
        /// </summary>
        public DocumentInstance CreateInstance(Guid sessionID, int idDocumento, int version)
        {
            ValidateSession(sessionID);
            DocumentInstance instance = new DocumentInstance();

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    instance = service.CreateInstance(idDocumento, version);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return instance;
        }

        /// <summary>
        /// JSON-based counterpart of CreateInstance for the same document and version, with the
        /// same empty-instance default.
        /// </summary>
        public DocumentInstance CreateInstanceJson(Guid sessionID, int idDocumento, int version)
        {
            ValidateSession(sessionID);
            DocumentInstance instance = new DocumentInstance();

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    instance = service.CreateInstanceJson(idDocumento, version);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return instance;
        }

        /// <summary>
        /// Builds an instance from a JSON string; also returns an empty DocumentInstance if the
        /// service throws and HandlException returns.
        /// </summary>
        public DocumentInstance CreateInstance(Guid sessionID, string json)
        {
            ValidateSession(sessionID);
            DocumentInstance instance = new DocumentInstance();

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    instance = service.CreateInstance(json);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return instance;
        }

        /// <summary>
        /// Asks the service to recompute a collection item of field idCollectionField; the session
        /// id is passed again to the service method, and a handled failure returns an empty
        /// JObject.
        /// </summary>
        public JObject UpdatingCollectionItem(Guid sessionID, int idDocumento, int version, int idCollectionField, JObject collectionItem)
        {
            ValidateSession(sessionID);
            JObject newCollectionItem = new JObject();

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService Service = new DocumentoService(sessionID, Connection);
                    newCollectionItem = Service.UpdatingCollectionItem(sessionID, idDocumento, version, idCollectionField, collectionItem);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return newCollectionItem;
        }

        /// <summary>
        /// Produces a new item for a collection field of a document version; unlike
        /// UpdatingCollectionItem, a handled failure returns null here.
        /// </summary>
        public JObject CreateCollectionItem(Guid sessionID, int idDocumento, int version, int idCollectionField)
        {
            ValidateSession(sessionID);
            JObject collectionItem = null;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService Service = new DocumentoService(sessionID, Connection);
                    collectionItem = Service.CreateCollectionItem(idDocumento, version, idCollectionField);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return collectionItem;
        }

        /// <summary>
        /// Saves an instance within a transaction, then, after the commit and on the same
        /// still-open connection, runs the document's custom-action hook that matches the save.
        /// </summary>
        public DocumentInstance SaveInstance(Guid sessionID, DocumentInstance instance, int idWorkflowStep)
        {
            DocumentInstance result = new DocumentInstance();
            ValidateSession(sessionID);
            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        // Only the save itself is inside the transaction; the hook lookups and
                        // calls below run after the commit, so a hook failure reaches
                        // HandlException without undoing the save.
                        Transaction = DataServices.BeginTransaction(Connection);
                        DocumentoService service = new DocumentoService(sessionID, Connection, Transaction);
                        result = service.SaveInstance(instance, idWorkflowStep);

                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        Transaction.Rollback();
                        throw ex;
                    }
                    // A second service without a transaction, used only to read the document
                    // definition, its version and its custom actions.
                    var service_1 = new DocumentoService(sessionID, Connection);
                    // Reads the document detail through the service's cache; its Identity is then
                    // used as the document id for loading the version.
                    var documentInfo = service_1.GetDetailFromCache(instance.IdDocumento);
                    var versionInfo = service_1.LoadVersion(documentInfo.Identity, instance.Version);
                    // May give null, in which case each hook call below is skipped and the save
                    // still completes.
                    var customActions = service_1.GetCustomActions(documentInfo, versionInfo);

                    var service_2 = new WorkflowService(sessionID, Connection);
                    // Resolves the step that idWorkflowStep names for this document version, which
                    // the Created and NextStepApplied hooks receive.
                    var currentStep = service_2.GetWorkflowStep(instance.IdDocumento, instance.Version, idWorkflowStep);
                    // The choice is made on the incoming instance's Folio, not the result's: an
                    // empty folio fires Created, a folio with step 0 fires DraftUpdated, any other
                    // step fires NextStepApplied.
                    if (instance.Folio == string.Empty)
                    {
                        // The hook gets the facade's Session as it stands; unlike NextStep, this
                        // method does not reload it from Server.Sessions first.
                        if (customActions != null) customActions.Created(this.Session, documentInfo, result, result.Contenido, currentStep, Connection, null);
                    }
                    else
                    {
                        if (idWorkflowStep == 0)
                        {
                            if (customActions != null) customActions.DraftUpdated(this.Session, documentInfo, result, result.Contenido, Connection, null);
                        }
                        else
                        {
                            if (customActions != null) customActions.NextStepApplied(this.Session, documentInfo, result, result.Contenido, currentStep, null, Connection, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Loads an instance by folio in its JSON form; an empty DocumentInstance is returned if
        /// the load fails and HandlException returns.
        /// </summary>
        public DocumentInstance LoadInstanceJson(Guid sessionID, string folio)
        {
            DocumentInstance instance = new DocumentInstance();
            ValidateSession(sessionID);

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    instance = service.LoadInstanceJson(folio);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return instance;
        }

        /// <summary>
        /// Loads an instance by folio; same flow and empty-instance default as LoadInstanceJson.
        /// </summary>
        public DocumentInstance LoadInstance(Guid sessionID, string folio)
        {
            DocumentInstance instance = new DocumentInstance();
            ValidateSession(sessionID);

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    instance = service.LoadInstance(folio);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return instance;
        }

        /// <summary>
        /// Lists the instances of document idDocumento between fechaInicial and fechaFinal as a
        /// DataTable; null on a handled failure.
        /// </summary>
        public DataTable LoadListByPeriodo(Guid sessionID, DateTime fechaInicial, DateTime fechaFinal, int idDocumento)
        {
            DataTable dt = null;
            ValidateSession(sessionID);

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    dt = service.LoadListByPeriodo(fechaInicial, fechaFinal, idDocumento);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Same date-range listing as LoadListByPeriodo, limited to instances assigned to
        /// idUsuarioAsignado.
        /// </summary>
        public DataTable LoadListAsignados(Guid sessionID, DateTime fechaInicial, DateTime fechaFinal, int idDocumento, int idUsuarioAsignado)
        {
            DataTable dt = null;
            ValidateSession(sessionID);

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    dt = service.LoadListAsignados(fechaInicial, fechaFinal, idDocumento, idUsuarioAsignado);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Saves an instance in its JSON form inside a transaction; unlike SaveInstance, it runs no
        /// custom-action hook after the commit.
        /// </summary>
        public DocumentInstance SaveInstanceJson(Guid sessionID, DocumentInstance instance)
        {
            DocumentInstance result = null;
            ValidateSession(sessionID);

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        Transaction = DataServices.BeginTransaction(Connection);
                        DocumentoService service = new DocumentoService(sessionID, Connection, Transaction);
                        result = service.SaveInstanceJson(instance);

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
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Runs the action tagged actionTag on the instance with the given folio inside a
        /// transaction, so any data the action writes commits or rolls back as a unit.
        /// </summary>
        public string ExecuteUnboundAction(Guid sessionID, int idDocumento, int version, string actionTag, string folio)
        {
            ValidateSession(sessionID);
            string result = string.Empty;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        Transaction = DataServices.BeginTransaction(Connection);
                        DocumentoService service = new DocumentoService(sessionID, Connection, Transaction);
                        result = service.ExecuteUnboundAction(idDocumento, version, actionTag, folio);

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
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Moves an instance to step idNextStep inside a transaction, then, after the commit, runs
        /// the matching custom-action hook on the same connection.
        /// </summary>
        public DocumentInstance NextStep(Guid sessionID, DocumentInstance instance, int idNextStep)
        {
            DocumentInstance result = null;
            ValidateSession(sessionID);
            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        Transaction = DataServices.BeginTransaction(Connection);
                        DocumentoService service = new DocumentoService(sessionID, Connection, Transaction);
                        result = service.NextStep(instance, idNextStep);
                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        Transaction.Rollback();
                        throw ex;
                    }
                    // Hooks run only when the service returned an instance; a null result skips
                    // them and is returned as is.
                    if (result != null)
                    {
                        // Reloads the session object for sessionID from the server's session table
                        // so the hooks receive the current one.
                        this.Session = Server.Sessions[sessionID];
                        var service_1 = new DocumentoService(sessionID, Connection);
                        var documentInfo = service_1.GetDetailFromCache(instance.IdDocumento);
                        var versionInfo = service_1.LoadVersion(documentInfo.Identity, instance.Version);
                        var customActions = service_1.GetCustomActions(documentInfo, versionInfo);

                        var service_2 = new WorkflowService(sessionID, Connection);
                        // The step passed to the hooks is looked up from idNextStep, the step
                        // being moved to.
                        var currentStep = service_2.GetWorkflowStep(instance.IdDocumento, instance.Version, idNextStep);
                        // Same choice as in SaveInstance: with an empty Folio on the incoming
                        // instance Created fires; with a folio such as "A1" and idNextStep 0
                        // DraftUpdated fires; with that folio and idNextStep 5 NextStepApplied
                        // fires.
                        if (instance.Folio == string.Empty)
                        {
                            if (customActions != null) customActions.Created(this.Session, documentInfo, result, result.Contenido, currentStep, Connection, null);
                        }
                        else
                        {
                            if (idNextStep == 0)
                            {
                                if (customActions != null) customActions.DraftUpdated(this.Session, documentInfo, result, result.Contenido, Connection, null);
                            }
                            else
                            {
                                if (customActions != null) customActions.NextStepApplied(this.Session, documentInfo, result, result.Contenido, currentStep, null, Connection, null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return result;
        }

        /// <summary>
        /// Moves an instance back one step inside a transaction and, when a result comes back, runs
        /// the PreviousStepApplied hook after the commit.
        /// </summary>
        public DocumentInstance PreviousStep(Guid sessionID, DocumentInstance instance)
        {
            ValidateSession(sessionID);
            DocumentInstance result = null;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    try
                    {
                        Transaction = DataServices.BeginTransaction(Connection);
                        DocumentoService service = new DocumentoService(sessionID, Connection, Transaction);
                        result = service.PreviousStep(instance);

                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        Transaction.Rollback();
                        throw ex;
                    }
                    // Como en NextStep, el gancho corre después del commit y antes de cerrar la
                    // conexión.
                    if (result != null)
                    {
                        this.Session = Server.Sessions[sessionID];
                        var service_1 = new DocumentoService(sessionID, Connection);
                        var documentInfo = service_1.GetDetailFromCache(instance.IdDocumento);
                        var versionInfo = service_1.LoadVersion(documentInfo.Identity, instance.Version);
                        var customActions = service_1.GetCustomActions(documentInfo, versionInfo);
                        // Passes instance.CurrentStep from the incoming instance as the step, so
                        // no WorkflowService lookup is made here, unlike NextStep.
                        if (customActions != null) customActions.PreviousStepApplied(this.Session, documentInfo, result, result.Contenido, instance.CurrentStep, null, Connection, null);
                    }
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return result;

        }

        /// <summary>
        /// Builds the content JSON of a document version without opening a transaction, passing the
        /// current Transaction member through; null on a handled failure.
        /// </summary>
        public JObject CreateContenidoJson(Guid sessionID, int idDocumento, int version)
        {
            ValidateSession(sessionID);
            JObject result = null;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection, Transaction);
                    result = service.CreateContenidoJson(idDocumento, version);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Builds an XML string for a document version with the same flow as CreateContenidoJson; a
        /// handled failure gives an empty string.
        /// </summary>
        public string CreateXMLDocumentString(Guid sessionID, int idDocumento, int version)
        {
            ValidateSession(sessionID);
            string result = string.Empty;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection, Transaction);
                    result = service.CreateXMLDocumentString(idDocumento, version);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /* ITEM CATALO OFFLINE */
        public List<DocumentoItem> LoadList(Guid sessionID, int idSucursal)
        {
            // LoadList returns the document items of branch idSucursal for offline use; null is
            // returned if the read fails and HandlException returns.
            ValidateSession(sessionID);

            List<DocumentoItem> items = null;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    items = service.LoadList(idSucursal);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return items;
        }

        /// <summary>
        /// Loads the domain values used by a document version as a DataTable; null on a handled
        /// failure.
        /// </summary>
        public DataTable LoadDominios(Guid sessionID, int idDocumento, int version)
        {
            ValidateSession(sessionID);
            DataTable dt = null;
            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    dt = service.LoadDominios(idDocumento, version);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Offline counterpart of LoadListAsignados, taking the same date range, document and
        /// assigned-user filters.
        /// </summary>
        public DataTable LoadListAsignadosOffline(Guid sessionID, DateTime fechaInicial, DateTime fechaFinal, int idDocumento, int idUsuarioAsignado)
        {
            DataTable dt = null;
            ValidateSession(sessionID);

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    dt = service.LoadListAsignadosOffline(fechaInicial, fechaFinal, idDocumento, idUsuarioAsignado);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Loads the complex-type fields of a document version as CampoInfo entries; null is
        /// returned if the read fails and HandlException returns.
        /// </summary>
        public List<CampoInfo> LoadFieldsComplexType(Guid sessionID, int idDocumento, int version)
        {
            ValidateSession(sessionID);

            List<CampoInfo> campos = null;

            try
            {
                try
                {
                    Connection = DataServices.OpenConnection();
                    DocumentoService service = new DocumentoService(sessionID, Connection);
                    campos = service.LoadFieldsComplexType(idDocumento, version);
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return campos;
        }
    }
}
