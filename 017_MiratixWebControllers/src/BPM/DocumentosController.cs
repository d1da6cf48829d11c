/*
 * Exposes BPM document definitions and document instances as HTTP endpoints under
 * api/kernel/bpm/documentos. Every action passes the caller's SessionID and its query or body
 * values to a DocumentoFacade and returns what the facade gives back. SaveVersion rebuilds part of
 * its input first, and LoadInstanceText and CreateContenidoJson serialize the result to a string.
 * Instances are created from a document id and version, then addressed by folio string, saved, and
 * moved forward or back through workflow steps. Any exception goes to HandleException, which
 * rethrows it as a BusinessException.
 */
using Miratix.Kernel.BPM;
using Miratix.Web.Controllers.Kernel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.BPM
{
    [Microsoft.AspNetCore.Mvc.Route("api/kernel/bpm/documentos")]
    public class DocumentosController : CatalogController<DocumentoFacade, DocumentoService, DocumentoInfo>
    {
        /// <summary>
        /// Passes a new DocumentoFacade to the CatalogController base; the Facade that most actions
        /// call is not declared in this class, so it comes from that base.
        /// </summary>
        public DocumentosController() : base(new DocumentoFacade()) { }
        /// <summary>
        /// GET list returns the facade's document items for branch idSucursal; a missing query
        /// value binds as 0 rather than failing binding.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("list")]
        public List<DocumentoItem> LoadList(int idSucursal)
        {
            try
            {
                List<DocumentoItem> list = Facade.LoadList(SessionID, idSucursal);
                return list;
            }
            catch (Exception ex)
            {
                // HandleException always throws, so this return null only satisfies the compiler's
                // need for a return on every path; the same holds in every catch block below.
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Same as list, but the facade also filters by the user idUsuario.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("user-list")]
        public List<DocumentoItem> LoadListByUser(int idSucursal, int idUsuario)
        {
            try
            {
                List<DocumentoItem> list = Facade.LoadDocumentsByUser(SessionID, idSucursal, idUsuario);
                return list;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the version items of one document.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("versiones")]
        public List<VersionItem> LoadVersiones(int idDocumento)
        {
            try
            {
                List<VersionItem> list = Facade.LoadVersiones(SessionID, idDocumento);
                return list;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Returns one version, chosen by its version number, of the document.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("version")]
        public VersionInfo LoadVersion(int idDocumento, int version)
        {
            try
            {
                VersionInfo info = Facade.LoadVersion(SessionID, idDocumento, version);
                return info;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// The body is read twice: once whole into a VersionInfo, and once for its startShape
        /// token. That token's text goes through WorkflowShape.Create and is written over
        /// StartShape after deserialization, so the saved shape always comes from that factory. The
        /// action returns the facade's result, not the input object.
        /// </summary>
        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("save-version")]
        public VersionInfo SaveVersion(int idDocumento, [FromBody] JObject version)
        {
            try
            {
                // If the body has no startShape property, the indexer yields null and ToString
                // throws before anything is saved; HandleException then finds no BusinessException
                // message and uses its generic text.
                WorkflowShape shape = WorkflowShape.Create(version["startShape"].ToString());
                VersionInfo info = JsonConvert.DeserializeObject<VersionInfo>(version.ToString());
                info.StartShape = shape;
                info = Facade.SaveVersion(SessionID, idDocumento, info);
                return info;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the domains of one document version as a DataTable.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("dominios")]
        public DataTable LoadDominios(int idDocumento, int version)
        {
            try
            {
                DataTable list = Facade.LoadDominios(SessionID, idDocumento, version);
                return list;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Takes no version number; the facade picks the active version for the document.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("active-version")]
        public VersionInfo LoadActiveVersion(int idDocumento)
        {
            try
            {
                // This action and several below build their own DocumentoFacade per request
                // instead of using the inherited Facade.
                DocumentoFacade facade = new DocumentoFacade();
                VersionInfo version = facade.LoadActiveVersion(SessionID, idDocumento);
                return version;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the fields of the complex type defined by the given document version.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("load-complex-type")]
        public List<CampoInfo> LoadFieldsComplexType(int idDocumento, int version)
        {
            try
            {
                DocumentoFacade facade = new DocumentoFacade();
                List<CampoInfo> lstCampos = facade.LoadFieldsComplexType(SessionID, idDocumento, version);
                return lstCampos;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Creates a new instance from a document id and version; no content is sent by the client.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("create-instance")]
        public DocumentInstance CreateInstance(int idDocumento, int version)
        {
            try
            {
                DocumentInstance instance = Facade.CreateInstance(SessionID, idDocumento, version);
                return instance;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Same inputs as create-instance, but it calls the facade's JSON variant.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("create-instance-json")]
        public DocumentInstance CreateInstanceJson(int idDocumento, int version)
        {
            try
            {
                DocumentInstance instance = Facade.CreateInstanceJson(SessionID, idDocumento, version);
                return instance;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Loads an instance by its folio string.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("load-instance")]
        public DocumentInstance LoadInstance(string folio)
        {
            try
            {
                DocumentInstance instance = Facade.LoadInstance(SessionID, folio);
                return instance;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Makes the same facade call as load-instance, but serializes the result with Json.NET
        /// here and returns the text, so the client gets Newtonsoft's default output instead of the
        /// framework's own serialization of the object.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("load-instance-text")]
        public string LoadInstanceText(string folio)
        {
            try
            {
                DocumentInstance instance = Facade.LoadInstance(SessionID, folio);
                
                return JsonConvert.SerializeObject(instance); 

            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Loads by folio through the JSON loader; PreviousStep also uses this loader.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("load-instance-json")]
        public DocumentInstance LoadInstanceJson(string folio)
        {
            try
            {
                DocumentInstance instance = Facade.LoadInstanceJson(SessionID, folio);
                return instance;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Builds a new JObject item for the collection field idCollectionField of the given
        /// document version.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("create-collection-item")]
        public JObject CreateCollectionItem(int idDocumento, int version, int idCollectionField)
        {
            try
            {
                JObject jItem = Facade.CreateCollectionItem(SessionID, idDocumento, version, idCollectionField);
                return jItem;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// The posted item goes to the facade together with the document, version and collection
        /// field ids; the client gets back the JObject the facade returns.
        /// </summary>
        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("update-collection-item")]
        public JObject UpdatingCollectionItem(int idDocumento, int version, int idCollectionField, [FromBody] JObject collectionItem)
        {
            try
            {
                JObject jItem = Facade.UpdatingCollectionItem(SessionID, idDocumento, version, idCollectionField, collectionItem);
                return jItem;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the instances assigned to idUsuarioAsignado for one document within a fixed date
        /// window.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("load-asignados")]
        public DataTable LoadListAsignados(long fechaInicial, long fechaFinal, int idDocumento, int idUsuarioAsignado)
        {
            try
            {
                DocumentoFacade facade = new DocumentoFacade();
                // The window runs from midnight 30 days before today to midnight today, since
                // DateTime.Today has no time part; on day 31 of a 31-day month it starts on day 1.
                DateTime fechaIni = DateTime.Today.AddDays(-30);
                DateTime fechaFin = DateTime.Today;
                DataTable tbl = facade.LoadListAsignados(SessionID, fechaIni, fechaFin, idDocumento, idUsuarioAsignado);
                return tbl;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("load-asignados-offline")]
        public DataTable LoadListAsignadosOffline(long fechaInicial, long fechaFinal, int idDocumento, int idUsuarioAsignado)
        {
            try
            {
                DocumentoFacade facade = new DocumentoFacade();
                // Here the window is 7 days, so on day 10 of a month it starts at midnight of day
                // 3.
                DateTime fechaIni = DateTime.Today.AddDays(-7);
                DateTime fechaFin = DateTime.Today;
                DataTable tbl = facade.LoadListAsignadosOffline(SessionID, fechaIni, fechaFin, idDocumento, idUsuarioAsignado);
                return tbl;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// The instance arrives as a plain string parameter, not a body. CreateInstance(SessionID,
        /// string) turns it into a DocumentInstance. The same facade object then saves it at
        /// workflow step idWorkflowStep, and the saved instance is returned.
        /// </summary>
        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("save-instance")]
        public DocumentInstance SaveInstance(string instance, int idWorkflowStep)
        {
            try
            {
                DocumentoFacade facade = new DocumentoFacade();
                DocumentInstance documentInstance = facade.CreateInstance(SessionID, instance);
                return facade.SaveInstance(SessionID, documentInstance, idWorkflowStep);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the instances of one document whose dates fall between fechaInicial and
        /// fechaFinal, bound from the query.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("instance-list")]// Pantalla de busqueda avanzada
        public DataTable LoadListByPeriodo(DateTime fechaInicial, DateTime fechaFinal, int idDocumento)
        {
            try
            {
                DataTable tbl = Facade.LoadListByPeriodo(SessionID, fechaInicial, fechaFinal, idDocumento);
                return tbl;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// The posted body is bound straight to a DocumentInstance and saved through the facade's
        /// JSON path.
        /// </summary>
        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("save-instance-json")]
        public DocumentInstance SaveInstanceJson([FromBody] DocumentInstance instance)
        {
            try
            {
                DocumentInstance documentInstance = Facade.SaveInstanceJson(SessionID, instance);
                return documentInstance;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// Runs the action named by actionTag on the instance with the given folio and returns the
        /// facade's next-step string.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("execute-unbound-action")]
        public string ExecuteUnboundAction(int idDocumento, int version, string actionTag, string folio)
        {
            try
            {
                string nextStep = Facade.ExecuteUnboundAction(SessionID, idDocumento, version, actionTag, folio);
                return nextStep;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// Moves the posted instance to step idNextStep and returns the instance the facade
        /// produces.
        /// </summary>
        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("next-step")]
        public DocumentInstance NextStep([FromBody] DocumentInstance instance, int idNextStep)
        {
            try
            {
                DocumentInstance documentInstance = Facade.NextStep(SessionID, instance, idNextStep);

                return documentInstance;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// The folio must first resolve to an instance through LoadInstanceJson; only then does the
        /// facade move that instance back a step.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("previous-step")]
        public DocumentInstance PreviousStep(string folio)
        {
            try
            {
                DocumentInstance instance = Facade.LoadInstanceJson(SessionID, folio);
                DocumentInstance documentInstance = Facade.PreviousStep(SessionID, instance);
                return documentInstance;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        /// <summary>
        /// The facade builds the content as a JObject, and Json.NET turns it into a string before
        /// it is returned.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("create-content-json")]
        public string CreateContenidoJson(int idDocumento, int version)
        {
            try
            {
                JObject jInstance = Facade.CreateContenidoJson(SessionID, idDocumento, version);
                return JsonConvert.SerializeObject(jInstance);

            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the facade's XML document text for the version unchanged.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("create-content-xml")]
        public string CreateContenidoXml(int idDocumento, int version)
        {
            try
            {
                return Facade.CreateXMLDocumentString(SessionID, idDocumento, version);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }


    }
}
