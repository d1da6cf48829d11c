/*
 * Exposes supplier operations under a fixed API route, each action passing the session ID and
 * request values to a supplier facade and returning what it gives back. The actions cover
 * registration by mail and password, pre-registration records, supplier contacts, links between
 * suppliers and articles or services, and paged searches of those links by article, service or
 * purchasing zone. Every action wraps its facade call in a try block and passes any exception to
 * HandleException, then returns null, false or nothing. The link and search actions replace Facade
 * with a new instance before using it, while the remaining actions use the instance given to the
 * base constructor.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Miratix.Kernel.Search;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Web.Controllers.Compras
{
    /// <summary>
    /// Action routes are relative to this prefix, so EnviarMailRegistro answers GET
    /// api/compras/proveedores/enviar-registro.
    /// </summary>
    [Route("api/compras/proveedores")]
    public class ProveedoresController : CatalogController<ProveedorFacade, ProveedorService, ProveedorInfo>
    {
        public ProveedoresController() : base(new ProveedorFacade())
        {
        }
        
        #region Actions
        #endregion

        #region Methods

        /// <summary>
        /// Void action: the client receives no payload, and a failure inside the facade only
        /// reaches HandleException.
        /// </summary>
        [HttpGet]
        [Route("enviar-registro")]
        public void EnviarMailRegistro(int idProveedor)
        {
            try
            {
                Facade.EnviarMailRegistro(SessionID, idProveedor);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Takes the supplier ID and password from the query string and forwards both unchanged,
        /// with the session, to the facade.
        /// </summary>
        [HttpGet]
        [Route("registrar")]
        public void Registrar(int idProveedor, string password)
        {
            try
            {
                Facade.Registrar(SessionID, idProveedor, password);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Looks up the supplier tied to a user within one company, returning null when the facade
        /// throws.
        /// </summary>
        [HttpGet]
        [Route("detail-by-user")]
        public ProveedorInfo GetDetailByUser(int idUsuario, int idEmpresa)
        {
            try
            {
                ProveedorInfo proveedor = Facade.GetDetailByUser(SessionID, idUsuario, idEmpresa);
                return proveedor;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the user's companies as the facade's raw DataTable, so the response columns are
        /// whatever the facade query produces; null after a failure.
        /// </summary>
        [HttpGet]
        [Route("empresas")]
        public DataTable LoadEmpresas(int idUsuario)
        {
            try
            {
                DataTable empresas = Facade.LoadEmpresas(SessionID, idUsuario);
                return empresas;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Counts and fetches suppliers for a purchasing zone and branch. Both facade calls receive
        /// the same conditions, so TotalRows counts the whole filtered set while Rows holds only
        /// the requested page.
        /// </summary>
        [HttpPost]
        [Route("search-proveedor-by-zona")]
        public SearchResult SearchProveedorByZona(int idZonaCompra, int idBranch, [FromBody]SearchRequest request)
        {
            try
            {
                SearchResult result = new SearchResult();

                if (request != null)
                {
                    // An unpaged request sends page index 0 but still passes its PageSize; a paged
                    // request adds one to PageIndex, so PageIndex 2 reaches the facade as 3,
                    // matching the null-body branch that asks for page 1.
                    int pageIndex = 0;

                    if (request.Paged)
                        pageIndex = request.PageIndex + 1;
                    
                    // Replaces the constructor's facade with a fresh instance before the count and
                    // the page are fetched.
                    Facade = new ProveedorFacade();
                    result.TotalRows = Facade.GetTotalRecordsProveedorByZona(SessionID, idZonaCompra, idBranch, request.Conditions);
                    result.Rows = Facade.SearchProveedorByZona(SessionID, idZonaCompra, idBranch, request.Conditions, request.Order, pageIndex, request.PageSize);
                }
                else
                {
                    Facade = new ProveedorFacade();
                    result.TotalRows = Facade.GetTotalRecordsProveedorByZona(SessionID, idZonaCompra, idBranch, null);
                    // With no request body there are no conditions and no order, and the first
                    // page of 20 rows is requested.
                    result.Rows = Facade.SearchProveedorByZona(SessionID, idZonaCompra, idBranch, null, null, 1, 20);
                }

                return result;
            }
            catch (Exception ex)
            {
                // This overload passes a fixed message along with the exception.
                HandleException("Error al ejecutar la búsqueda de atículos.", ex);
                return null;
            }
        }

        /// <summary>
        /// Saves a supplier–article link taken from the body; true once the facade returns, and
        /// false is reached only through the catch path.
        /// </summary>
        [HttpPost]        
        [Route("update-proveedor-articulo")]
        public bool UpdateProveedArticulo([FromBody]ProveedorArticulo proveedorArticulo)
        {
            try
            {                
                Facade = new ProveedorFacade();                
                Facade.UpdateProveedorArticulo(SessionID, proveedorArticulo);
                return true;                
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Returns the facade's link record, or null when the facade throws.
        /// </summary>
        [HttpGet]        
        [Route("get-detail-proveedor-articulo")]
        public ProveedorArticulo GetDetailProveedorArticulo(int idProveedorArticulo)
        {
            try
            {
                Facade = new ProveedorFacade();
                return Facade.GetDetailProveedorArticulo(SessionID, idProveedorArticulo);                                
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Deletes through POST with the link ID read from the query string; the boolean follows
        /// the same true-on-return, false-on-catch rule as the update.
        /// </summary>
        [HttpPost]
        [Route("delete-proveedor-articulo")]
        public bool DeleteProveedorArticulo(int idProveedorArticulo)
        {
            try
            {
                Facade = new ProveedorFacade();
                Facade.DeleteProveedorArticulo(SessionID, idProveedorArticulo);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Same count-then-page flow and page index translation as SearchProveedorByZona, filtered
        /// by article and branch instead of zone.
        /// </summary>
        [HttpPost]
        [Route("search-proveedor-articulo")]
        public SearchResult SearchProveedorArticulo(int idArticulo, int idBranch, [FromBody]SearchRequest request)
        {
            try
            {
                SearchResult result = new SearchResult();

                if (request != null)
                {
                    int pageIndex = 0;

                    if (request.Paged)
                        pageIndex = request.PageIndex + 1;
                    
                    Facade = new ProveedorFacade();
                    result.TotalRows = Facade.GetTotalRecordsProveedorArticulo(SessionID, idArticulo, idBranch, request.Conditions);
                    result.Rows = Facade.SearchProveedorArticulo(SessionID, idArticulo, idBranch, request.Conditions, request.Order, pageIndex, request.PageSize);
                }
                else
                {
                    Facade = new ProveedorFacade();
                    result.TotalRows = Facade.GetTotalRecordsProveedorArticulo(SessionID, idArticulo, idBranch, null);
                    result.Rows = Facade.SearchProveedorArticulo(SessionID, idArticulo, idBranch, null, null, 1, 20);
                }

                return result;
            }
            catch (Exception ex)
            {
                HandleException("Error al ejecutar la búsqueda de atículos.", ex);
                return null;
            }
        }

        /// <summary>
        /// Same count-then-page flow, listing supplier–article links for a purchasing zone and
        /// branch.
        /// </summary>
        [HttpPost]        
        [Route("search-proveedor-articulo-by-zona")]
        public SearchResult SearchProveedorArticuloByZona(int idZonaCompra, int idBranch, [FromBody]SearchRequest request)
        {
            try
            {
                SearchResult result = new SearchResult();

                if (request != null)
                {
                    int pageIndex = 0;

                    if (request.Paged)
                        pageIndex = request.PageIndex + 1;

                    Facade = new ProveedorFacade();
                    result.TotalRows = Facade.GetTotalRecordsProveedorArticuloByZona(SessionID, idZonaCompra, idBranch, request.Conditions);
                    result.Rows = Facade.SearchProveedorArticuloByZona(SessionID, idZonaCompra, idBranch, request.Conditions, request.Order, pageIndex, request.PageSize);
                }
                else
                {
                    Facade = new ProveedorFacade();
                    result.TotalRows = Facade.GetTotalRecordsProveedorArticuloByZona(SessionID, idZonaCompra, idBranch, null);
                    result.Rows = Facade.SearchProveedorArticuloByZona(SessionID, idZonaCompra, idBranch, null, null, 1, 20);
                }

                return result;
            }
            catch (Exception ex)
            {
                HandleException("Error al ejecutar la búsqueda de atículos.", ex);
                return null;
            }
        }

        /// <summary>
        /// Saves a supplier–service link from the body; true once the facade returns, false only
        /// through the catch path.
        /// </summary>
        [HttpPost]        
        [Route("update-proveedor-servicio")]
        public bool UpdateProveedServicio([FromBody]ProveedorServicio proveedorServicio)
        {
            try
            {
                Facade = new ProveedorFacade();
                Facade.UpdateProveedorServicio(SessionID, proveedorServicio);
                return true;                
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Returns the service link record, or null when the facade throws.
        /// </summary>
        [HttpGet]
        [Route("get-detail-proveedor-servicio")]
        public ProveedorServicio GetDetailProveedorServicio(int idProveedorServicio)
        {
            try
            {
                Facade = new ProveedorFacade();
                return Facade.GetDetailProveedorServicio(SessionID, idProveedorServicio);                                
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// POST delete with the ID in the query; true only when the facade call completes.
        /// </summary>
        [HttpPost]
        [Route("delete-proveedor-servicio")]
        public bool DeleteProveedorServicio(int idProveedorServicio)
        {
            try
            {
                Facade = new ProveedorFacade();
                Facade.DeleteProveedorServicio(SessionID, idProveedorServicio);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Same count-then-page flow, filtered by service and branch; a null body yields the first
        /// 20 rows unfiltered.
        /// </summary>
        [HttpPost]
        [Route("search-proveedor-servicio")]
        public SearchResult SearchProveedorServicio(int idServicio, int idBranch, [FromBody]SearchRequest request)
        {
            try
            {
                SearchResult result = new SearchResult();
                
                if (request != null)
                {
                    int pageIndex = 0;

                    if (request.Paged)
                        pageIndex = request.PageIndex + 1;
                    
                    Facade = new ProveedorFacade();
                    result.TotalRows = Facade.GetTotalRecordsProveedorServicio(SessionID, idServicio, idBranch, request.Conditions);
                    result.Rows = Facade.SearchProveedorServicio(SessionID, idServicio, idBranch, request.Conditions, request.Order, pageIndex, request.PageSize);
                }
                else
                {
                    Facade = new ProveedorFacade();
                    result.TotalRows = Facade.GetTotalRecordsProveedorServicio(SessionID, idServicio, idBranch, null);
                    result.Rows = Facade.SearchProveedorServicio(SessionID, idServicio, idBranch, null, null, 1, 20);
                }

                return result;
            }
            catch (Exception ex)
            {
                HandleException("Error al ejecutar la búsqueda de servicios.", ex);
                return null;                
            }
        }

        /// <summary>
        /// Same count-then-page flow for service links within a purchasing zone and branch.
        /// </summary>
        [HttpPost]
        [Route("search-proveedor-servicio-by-zona")]
        public SearchResult SearchProveedorServicioByZona(int idZonaCompra, int idBranch, [FromBody]SearchRequest request)
        {
            try
            {
                SearchResult result = new SearchResult();

                if (request != null)
                {
                    int pageIndex = 0;

                    if (request.Paged)
                        pageIndex = request.PageIndex + 1;
                    
                    Facade = new ProveedorFacade();
                    result.TotalRows = Facade.GetTotalRecordsProveedorServicioByZona(SessionID, idZonaCompra, idBranch, request.Conditions);
                    result.Rows = Facade.SearchProveedorServicioByZona(SessionID, idZonaCompra, idBranch, request.Conditions, request.Order, pageIndex, request.PageSize);
                }
                else
                {
                    Facade = new ProveedorFacade();
                    result.TotalRows = Facade.GetTotalRecordsProveedorServicioByZona(SessionID, idZonaCompra, idBranch, null);
                    result.Rows = Facade.SearchProveedorServicioByZona(SessionID, idZonaCompra, idBranch, null, null, 1, 20);
                }

                return result;
            }
            catch (Exception ex)
            {
                HandleException("Error al ejecutar la búsqueda de servicio.", ex);
                return null;
            }
        }

        /// <summary>
        /// Second Registrar overload on its own route; it also takes a pre-registration ID and mail
        /// and forwards all four values to the matching facade overload.
        /// </summary>
        [HttpGet]
        [Route("registrar-de-preregistro")]
        public void Registrar(int idProveedor, string password, int idPreRegistro, string correo)
        {
            try
            {
                Facade.Registrar(SessionID, idProveedor, password, idPreRegistro, correo);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Passes the pre-registration from the body to the facade; a null body is forwarded as is.
        /// </summary>
        [HttpPost]
        [Route("pre-registrar")]
        public void PreRegistrar([FromBody]ProveedorPreRegistro preRegistro)
        {
            try
            {                
                Facade.PreRegistrar(SessionID, preRegistro);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Deletes a pre-registration by ID through POST, with the ID read from the query string.
        /// </summary>
        [HttpPost]
        [Route("pre-registro-delete")]
        public void PreRegistroEliminar(int idPreRegistro)
        {
            try
            {
                Facade.PreRegistroEliminar(SessionID, idPreRegistro);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Returns the facade's pre-registration list, or null after a failure.
        /// </summary>
        [HttpGet]
        [Route("pre-registros")]
        public List<ProveedorPreRegistro> PreRegistros()
        {
            try
            {                
                return Facade.PreRegistros(SessionID);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Converts the facade's contact DataTable into PersonaInfo objects with
        /// DataTableUtils.ToList, so the table's columns must map onto PersonaInfo properties; null
        /// after a failure.
        /// </summary>
        [HttpGet]
        [Route("load-contactos")]
        public List<PersonaInfo> LoadContactos(int idProveedor)
        {
            try
            {
                var contactos = DataTableUtils.ToList<PersonaInfo>(Facade.LoadListContacto(SessionID, idProveedor));
                return contactos;

            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Unpacks the body's contact into separate arguments for UpdateContacto, including its
        /// Identity; a null body makes the property access throw inside the try, so it goes to
        /// HandleException.
        /// </summary>
        [HttpPost]
        [Route("add-contacto")]
        public void AddMembers(int idProveedor, [FromBody]PersonaInfo contacto)
        {
            try
            {
                Facade.UpdateContacto(SessionID, idProveedor, contacto.Identity, contacto.Nombre, contacto.ApellidoPaterno, contacto.ApellidoMaterno, contacto.TelefonoOficina, contacto.Celular, contacto.Correo);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Uses HTTP DELETE, with both the supplier and the person ID taken from the query string.
        /// </summary>
        [HttpDelete]
        [Route("remove-contacto")]
        public void RemoveContacto(int idProveedor, int idPersona)
        {
            try
            {
                Facade.RemoverContacto(SessionID, idProveedor, idPersona);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        #endregion
    }
}
