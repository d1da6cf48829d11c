/*
 * Generic base for catalog Web API controllers. Each action takes the caller's SessionID, passes
 * it with the request values to the facade, and returns what the facade produces. A derived
 * controller picks the facade, service and info types and sets a class-level route, and ASP.NET
 * Core appends each relative action route to it. Every action guards its facade call the same way:
 * any exception goes to HandleException with a message, and if that returns, the action yields
 * default(info), null or false. Create is the only action with logic of its own, filling
 * classification and parameter lists on the new item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Kernel.General;
using Miratix.Kernel.Custom;

namespace Miratix.Web.Controllers.Kernel
{
    public abstract class CatalogController<facade, service, info> : BaseController
                where facade : CatalogFacade<info, service>
                where service : CatalogService<info>
                where info : CatalogInfo
    {
        /// <summary>
        /// Every action uses this field, and only the constructor that takes a facade sets it. A
        /// subclass that uses the parameterless constructor must assign it before any action runs,
        /// or each call fails with a null reference that the catch blocks pass to HandleException.
        /// </summary>
        protected facade Facade;

        public CatalogController() : base() {}
        
        public CatalogController(facade catalogFacade) : base()
        {
            Facade = catalogFacade;
        }
        
        [HttpGet]
        [Route("create")]
        public virtual info Create()
        {
            try
            {
                // The facade builds the new item, and the two type checks below then fill its
                // optional lists. The checks are independent, so an info type that implements both
                // interfaces gets both lists, each loaded with 0 as the second argument.
                info _catalogInfo = this.Facade.Create(this.SessionID);
                if (_catalogInfo is IClasificable)
                {
                    IClasificable _clasInfo = (IClasificable)_catalogInfo;
                    _clasInfo.Clasificaciones = Facade.LoadClassifications(this.SessionID, 0);
                }
                if (_catalogInfo is IParametrizable)
                {
                    IParametrizable _clasInfo = (IParametrizable)_catalogInfo;
                    _clasInfo.Parametros = Facade.LoadParametrosValores(this.SessionID, 0);
                }
                return _catalogInfo;
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al crear paquete de información.", _exc);
                // This is reached only if HandleException returns; the same fallback ends every
                // action in this class.
                return default(info);
            }
        }
        
        [HttpGet]
        [Route("get-detail-id")]
        public virtual info GetDetail(int itemID)
        {
            try
            {
                // This looks the item up by numeric ID, while the get-detail-code overload finds
                // it by branch and code; both pass false as the last facade argument.
                info _catalogInfo = this.Facade.GetDetail(this.SessionID, itemID, false);
                return _catalogInfo;
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al cargar información.", _exc);
                return default(info);
            }
        }
        
        [HttpGet]
        [Route("get-options")]
        public virtual CatalogOptions GetOptions(int idEmpresa)
        {
            try
            {
                CatalogOptions options = this.Facade.GetOptions(this.SessionID, idEmpresa);
                return options;
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al cargar las opciones de configuración.", _exc);
                return null;
            }
        }
        
        [HttpGet]
        [Route("get-detail-code")]
        public virtual info GetDetail(int idBranch, string code)
        {
            try
            {
                return this.Facade.GetDetail(this.SessionID, idBranch, code, false);
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al cargar información.", _exc);
                return default(info);
            }
        }
        
        [HttpGet]
        [Route("get-detail-cache")]
        public virtual info GetDetailFromCache(int itemID)
        {
            try
            {
                // This uses the facade's cache lookup instead of GetDetail and has its own route.
                info _catalogInfo = this.Facade.GetDetailFromCache(this.SessionID, itemID);
                return _catalogInfo;
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al cargar información desde el caché.", _exc);
                return default(info);
            }
        }
        
        [HttpPost]
        [Route("search")]
        public SearchResult Search(int idBranch, [FromBody()] SearchRequest request)
        {
            try
            {
                SearchResult result = new SearchResult();
                // A missing body falls to the else branch, which counts and searches with no
                // conditions or order and uses the shorter Search overload.
                if (request != null)
                {
                    int pageIndex = 0;
                    // The client's PageIndex is raised by one before it reaches the facade, so
                    // page 0 is sent as 1 and page 2 as 3. A request with Paged false sends 0.
                    if (request.Paged) pageIndex = request.PageIndex + 1;
                    // TotalRows comes from a separate count call that gets the same conditions but
                    // no paging values.
                    result.TotalRows = this.Facade.GetTotalRecords(this.SessionID, idBranch, request.Conditions);
                    result.Rows = this.Facade.Search(this.SessionID, idBranch, request.Conditions, request.Order, pageIndex, request.PageSize);
                }
                else
                {
                    result.TotalRows = this.Facade.GetTotalRecords(this.SessionID, idBranch, null);
                    result.Rows = this.Facade.Search(this.SessionID, idBranch, null, null);
                }
                return result;
            }
            catch (Exception exc)
            {
                this.HandleException("Error al ejecutar la búsqueda.", exc);
                return null;
            }
        }
        
        [HttpGet]
        [Route("search-keyword")]
        public DataTable Search(int idBranch, string keyword)
        {
            try
            {
                // A null, empty or whitespace-only keyword skips the facade and returns an empty
                // DataTable, so the client gets no rows instead of an error.
                if (keyword != null && keyword.Trim() != string.Empty)
                {
                    DataTable dt = this.Facade.Search(this.SessionID, idBranch, keyword);
                    return dt;
                }
                else
                    return new DataTable();
            }
            catch (Exception exc)
            {
                this.HandleException("Error al realizar la búsqueda", exc);
                return null;
            }
        }
        
        [HttpPost]
        [Route("update")]
        public virtual info Update([FromBody()] info catalogInfo)
        {
            try
            {
                // This returns the item the facade hands back after saving, not the posted body.
                info _catalogInfo = this.Facade.Update(this.SessionID, catalogInfo);
                return _catalogInfo;
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al guardar la información", _exc);
                return default(info);
            }
        }
        
        [HttpDelete]
        [Route("delete")]
        public virtual bool Delete(int itemID)
        {
            try
            {
                this.Facade.Delete(this.SessionID, itemID);
                // true means the facade returned without throwing; a caught exception yields
                // false.
                return true;
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al intentar eliminar el registro", _exc);
                return false;
            }
        }
        
        [HttpGet]
        [Route("clone")]
        public virtual info Clone(int originalID)
        {
            try
            {
                info _catalogInfo = this.Facade.Clone(this.SessionID, originalID);
                return _catalogInfo;
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al crear una copia del elemento.", _exc);
                return default(info);
            }
        }

        [HttpPost]
        [Route("change-status")]
        public virtual bool ChangeStatus(int itemID, bool active)
        {
            try
            {
                this.Facade.ChangeStatus(this.SessionID, itemID, active);
                return true;
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al cambiar el estatus del registro.", _exc);
                return false;
            }
        }

        [HttpGet]
        [Route("classifiers")]
        public List<Clasificacion> LoadClassifiers(int idSucursal) {
            try
            {
                List<Clasificacion> classifiers = this.Facade.LoadClassifiers(this.SessionID, idSucursal);
                return classifiers;
            }
            catch (Exception ex)
            {
                // This HandleException overload takes no message, unlike most actions above.
                this.HandleException(ex);
                return null;
            }
        }
        
        [HttpGet]
        [Route("export")]
        public void Export(int itemID) {
            try
            {
                // The action returns nothing, so whatever Export produces is up to the facade.
                Facade.Export(SessionID, itemID);
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
        }
    }
}
