/*
 * Serves inventory concepts on top of the generic catalog controller, all through the inherited
 * Facade. It lists concepts by company and type, optionally for one user, and it manages which
 * users have access to a concept. Data actions return null on failure, and write actions return
 * true on success or false when the exception was handled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Inventario;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/conceptos")]
    public class ConceptosController : CatalogController<ConceptoFacade, ConceptoService, ConceptoInfo>
    {
        public ConceptosController() : base(new ConceptoFacade()) { }
        
        [HttpGet("load-list")]
        public DataTable LoadList(int idEmpresa, string tipo)
        {
            try
            {
                var response = Facade.LoadList(SessionID, idEmpresa, tipo);
                return response;
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                // Null, not an empty table, signals a handled failure here.
                return null;
            }
        }

        /// <summary>
        /// This overload is routed separately from the one above and adds idUsuario between the
        /// company and the type.
        /// </summary>
        [HttpGet("load-list-by-user")]
        public DataTable LoadList(int idEmpresa, int idUsuario, string tipo)
        {
            try
            {
                var response = Facade.LoadList(SessionID, idEmpresa, idUsuario, tipo);
                return response;
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                return null;
            }
        }

        [HttpGet("users")]
        public List<UsuarioItem> LoadUsers(int idConcepto)
        {
            try
            {
                List<UsuarioItem> users = Facade.LoadUserAccess(SessionID, idConcepto);
                return users;
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                return null;
            }
        }

        [HttpPost("add-users")]
        public bool AddUsers(int idConcepto, [FromBody] List<UsuarioItem> users)
        {
            try
            {
                // Access is granted user by user, and an exception stops the loop. Users granted
                // earlier keep access, and the method returns false even though part of the list
                // was applied.
                users.ForEach(user=> {
                    Facade.AddUserAccess(SessionID, idConcepto, user.ID);
                });

                return true;
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                return false;
            }
        }

        [HttpGet("remove-user")]
        public bool RemoveUser(int idConcepto, int idUsuario)
        {
            try
            {
                // Removal goes through the facade with the session. true only means no exception
                // was raised.
                Facade.RemoveUserAccess(SessionID, idConcepto, idUsuario);

                return true;
            }
            catch (Exception exception)
            {
                base.HandleException(exception);
                return false;
            }
        }
        
    }
}
