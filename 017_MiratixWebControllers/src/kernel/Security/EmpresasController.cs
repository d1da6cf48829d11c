/*
 * Company catalog endpoints under api/kernel/security/empresas. The catalog base supplies the
 * standard routes, and the actions here add lookups that return lists of EmpresaItem or
 * SucursalItem. Each is one facade call with the SessionID; errors go to HandleException and the
 * action returns null.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Security;

namespace Miratix.Web.Controllers.Kernel.Security
{
    [Route("api/kernel/security/empresas")]
    public class EmpresasController : CatalogController<EmpresaFacade, EmpresaService, EmpresaInfo>
    {
        /// <summary>
        /// This builds its own EmpresaFacade and passes it to the base, which is what sets the
        /// shared Facade field.
        /// </summary>
        public EmpresasController() : base(new EmpresaFacade()) {}
        
        [HttpGet]
        [Route("list")]
        public List<EmpresaItem> LoadList()
        {
            try
            {
                List<EmpresaItem> list = Facade.LoadList(this.SessionID);
                return list;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpGet]
        [Route("load-sucursales")]
        public List<SucursalItem> LoadSucursales(int idEmpresa) {
            try
            {
                List<SucursalItem> list = Facade.LoadSucursalList(this.SessionID, idEmpresa);
                return list;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpGet]
        [Route("load-by-usuario")]
        public List<EmpresaItem> LoadListByUsuario(int idUsuario)
        {
            try
            {
                // This uses the LoadList overload that also takes a user ID, unlike the list route
                // above, which passes only the session.
                List<EmpresaItem> list = Facade.LoadList(this.SessionID, idUsuario);
                return list;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return null;
            }
        }
        
        [HttpGet]
        [Route("load-cbo")]
        public List<EmpresaItem> LoadCBO()
        {
            try
            {
                List<EmpresaItem> list = Facade.LoadCBO(this.SessionID);
                return list;
            }
            catch (Exception exc)
            {
                this.HandleException(exc);
                return null;
            }
        }
    }
}
