/*
 * Generic base for workflow-document Web API controllers, with documents keyed by string IDs. Each
 * action passes the request's SessionID and values to the facade and returns its result. Besides
 * create, read, update, delete and clone, the actions move a document forward or back through
 * workflow steps. Search is the only action that works on the result itself: it fetches all
 * matching rows in one unpaged call and builds filter groups from the returned DataTable. Every
 * action passes a caught exception to HandleException without a message and returns null or false
 * if that returns.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Web.Controllers.Kernel
{
    public abstract class DocumentController<TDocument, TDetail, TService, TFacade> : BaseController
                where TDocument : DocumentInfo<TDetail>
                where TDetail : DocumentDetail
                where TService : DocumentService<TDocument, TDetail>
                where TFacade : DocumentFacade<TDocument, TDetail, TService>
    {
        /// <summary>
        /// Only the constructor that takes a facade sets this field; the parameterless one leaves
        /// it null for a subclass to assign.
        /// </summary>
        protected TFacade Facade;

        public DocumentController() : base() {}
        
        public DocumentController(TFacade facade) : base()
        {
            Facade = facade;
        }
        
        [HttpGet]
        [Route("document-type")]
        public virtual DocumentTypeInfo GetDocumentType()
        {
            try
            {
                DocumentTypeInfo type = this.Facade.GetDocumentType(this.SessionID);
                return type;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpGet]
        [Route("create")]
        public virtual TDocument Create()
        {
            try
            {
                TDocument doc = this.Facade.Create(this.SessionID);
                return doc;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpGet]
        [Route("export")]
        public void Export(string documentID)
        {
            try
            {
                Facade.Export(SessionID, documentID);
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
        }
        
        [HttpGet]
        [Route("get-detail")]
        public virtual TDocument GetDetail(string documentID)
        {
            try
            {
                TDocument doc = Facade.GetDetail(this.SessionID, documentID);
                return doc;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpPost]
        [Route("search")]
        public SearchResult Search(int idSucursal, [FromBody()] SearchRequest request)
        {
            try
            {
                var result = new SearchResult();
                
                // Realizar la búsqueda de datos
                result.Rows = this.Facade.Search(this.SessionID, idSucursal, request.Conditions, request.Order, 0, 0);
                // TotalRows is the number of rows actually returned, because the search passes 0
                // and 0 for page index and size. A null body throws when its members are read, and
                // that exception goes to HandleException.
                result.TotalRows = result.Rows.Rows.Count;

                // Select() with no filter returns every row as an array, and all three groupings
                // below enumerate it. IdStatus and IdWorkflowStep must hold Int32 values, or the
                // casts throw and the whole search ends in HandleException.
                var all = result.Rows.Select();

                // Filtro Todos
                var filterAll = new FilterGroup();
                // The ALL group always has ID 0 and counts every row. The STATUS group that
                // follows has ID 1 and counts only rows whose IdStatus equals
                // DocumentStatus.BORRADOR.
                filterAll.ID = 0;
                filterAll.Tag = "ALL";
                filterAll.Name = "Todos";
                filterAll.RowCount = all.Count();
                result.FilterGroups.Add(filterAll);

                // Filtro Borradores
                var filter_Draft = new FilterGroup();
                filter_Draft.ID = 1;
                filter_Draft.Tag = "STATUS";
                filter_Draft.Name = "Borradores";
                filter_Draft.RowCount = all.Count(r => (int)r["IdStatus"] == DocumentStatus.BORRADOR);
                result.FilterGroups.Add(filter_Draft);
                
                // Grupos de Pasos
                var filterGroups_Step = from r in all
                    where (int)r["IdStatus"] == DocumentStatus.ACTIVO
                    group r by new {IdWorkflowStep = (int)r["IdWorkflowStep"], WorkflowStep = r["WorkflowStep"].ToString()} into Group
                    select new {IdWorkflowStep = Group.Key.IdWorkflowStep, WorkflowStep = Group.Key.WorkflowStep, Cantidad = Group.Count(), Rows = Group.ToList()};

                // There is one STEP group for each distinct pair of step ID and step name among
                // ACTIVO rows, in order of first appearance, and the group ID is the step ID. The
                // same ID with two names gives two groups. For example, 5 rows with 2 drafts and 3
                // active rows in steps 10, 10 and 11 give ALL 5, STATUS 2, STEP 10 with 2 and STEP
                // 11 with 1. Rows with any other status appear only in ALL.
                foreach (var g in filterGroups_Step) 
                {
                    var filter = new FilterGroup();
                    filter.ID = g.IdWorkflowStep;
                    filter.Tag = "STEP";
                    filter.Name = g.WorkflowStep;
                    filter.RowCount = g.Cantidad;
                    result.FilterGroups.Add(filter);
                }

                return result;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpPost]
        [Route("update")]
        public virtual TDocument Update([FromBody()] TDocument document)
        {
            try
            {
                // This returns the document the facade gives back after saving, not the posted
                // body.
                TDocument doc = this.Facade.Update(this.SessionID, document);
                return doc;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpDelete]
        [Route("delete")]
        public virtual bool Delete(string documentID)
        {
            try
            {
                this.Facade.Delete(this.SessionID, documentID);
                // true only when the facade returns without throwing.
                return true;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return false;
            }
        }
        
        [HttpGet]
        [Route("clone")]
        public virtual TDocument Clone(string originalID)
        {
            try
            {
                TDocument doc = this.Facade.Clone(this.SessionID, originalID);
                return doc;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpPost]
        [Route("next-step")]
        public virtual void NextStep(string documentID, int idWorkflowStep, [FromBody()] Newtonsoft.Json.Linq.JObject data)
        {
            try
            {
                // The posted JSON object goes to the facade as received, together with the target
                // step ID.
                this.Facade.NextStep(this.SessionID, documentID, idWorkflowStep, data);
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
            }
        }

        [HttpPost]
        [Route("previous-step")]
        public virtual void PreviousStep(string documentID, [FromBody()] Newtonsoft.Json.Linq.JObject data)
        {
            try
            {
                this.Facade.PreviousStep(this.SessionID, documentID);
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
            }
        }
    }
}
