/*
 * Client endpoints under api/ventas/clientes, built on CatalogController with a new ClienteFacade.
 * The class adds contact management (list, add, remove), a registration email, and account
 * registration, either direct or from a pre-registration. It also provides lookups of a client and
 * its empresas by user, pre-registration create/list/delete, and a cache reset. That reset reaches
 * into the Credito and Contabilidad facades as well. Every action forwards SessionID and sends
 * exceptions to HandleException. Afterwards, actions with a result return null and void actions
 * simply end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Miratix.Business.Ventas;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Data;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/clientes")]
    public class ClientesController : CatalogController<ClienteFacade, ClienteService, ClienteInfo>
    {
        public ClientesController() : base(new ClienteFacade()) { }

        [Route("load-contactos")]
        [HttpGet]
        public List<PersonaInfo> LoadContactos(int idCliente)
        {

            try
            {
                // The contacts come back as a DataTable and are mapped row by row to PersonaInfo
                // via DataTableUtils.
                var result = Miratix.Kernel.Common.DataTableUtils.ToList<PersonaInfo>(Facade.LoadListContacto(SessionID, idCliente));

                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);

                return null;
            }
        }

        [Route("add-contacto")]
        [HttpPost]
        public void AddMembers(
            int idCliente,
            [FromBody]PersonaInfo contacto
            )
        {
            try
            {
                // Inserts the posted contact for the given client id taken from the query string.
                Facade.InsertarContacto(SessionID, idCliente, contacto);
                return;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return;
            }
        }

        [Route("remove-contacto")]
        [HttpDelete]
        public void RemoveContacto(
            int idCliente, int idPersona
            )
        {
            try
            {
                // Unlinks one contact, identified by both the client id and the persona id.
                Facade.RemoverContacto(SessionID, idCliente, idPersona);
                return;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return;
            }
        }


        [Route("enviar-registro")]
        [HttpGet]
        public void EnviarMailRegistro(int idCliente)
        {
            try
            {
                // Asks the facade to send the registration email for the client; nothing is
                // returned to the caller.
                Facade.EnviarMailRegistro(SessionID, idCliente);
                return;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return;
            }
        }

        [Route("registrar")]
        [HttpGet]
        public void Registrar(int idCliente, string password)
        {
            try
            {
                // This overload takes only the client and password. The route
                // registrar-de-preregistro reaches the four-argument overload instead.
                Facade.Registrar(SessionID, idCliente, password);
                return;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return;
            }
        }

        [Route("detail-by-user")]
        [HttpGet]
        public ClienteInfo GetDetailByUser(int idUsuario,int idEmpresa)
        {
            try
            {
                // Finds the client linked to a user within one empresa; null is returned if that
                // fails.
                var item = Facade.GetDetailByUser(SessionID, idUsuario, idEmpresa);
                return item;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [Route("empresas")]
        [HttpGet]
        public DataTable LoadEmpresas(int idUsuario)
        {
            try
            {
                // Returns the facade's empresas table for the user as is, or null on error.
                var item = Facade.LoadEmpresas(SessionID, idUsuario);
                return item;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [Route("cliente-clear-cache")]
        [HttpGet]
        public void ClienteClearCache(int idCliente,int idDeudor, int idContribuyente)
        {
            try
            {
                // Three caches are cleared in order: client, then deudor, then contribuyente, each
                // keyed by its own id. If an earlier call throws, the later ones do not run.
                Facade.ClienteClearCache(SessionID, idCliente);
                var creditoFacede = new Miratix.Business.Credito.DeudorFacade();
                creditoFacede.DeudorClearCache(SessionID, idDeudor);
                var contabilidadFacade = new Miratix.Business.Contabilidad.ContribuyenteFacade();
                contabilidadFacade.ContribuyenteClearCache(SessionID, idContribuyente);

            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [Route("registrar-de-preregistro")]
        [HttpGet]
        public void Registrar(int idCliente, string password, int idPreRegistro, string correo)
        {
            try
            {
                // Besides the password, this passes the pre-registration id and email so the
                // facade can register from that record.
                Facade.Registrar(SessionID, idCliente, password, idPreRegistro, correo);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [Route("pre-registrar")]
        [HttpPost]
        public void PreRegistrar([FromBody]ClientePreRegistro preRegistro)
        {
            try
            {
                // Stores the posted pre-registration; failures are only routed to HandleException.
                Facade.PreRegistrar(SessionID, preRegistro);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [Route("pre-registro-delete")]
        [HttpPost]
        public void PreRegistroEliminar(int idPreRegistro)
        {
            try
            {
                // Deletes one pre-registration by id. The action is mapped to POST, not DELETE.
                Facade.PreRegistroEliminar(SessionID, idPreRegistro);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }


        [Route("pre-registros")]
        [HttpGet]
        public List<ClientePreRegistro> PreRegistros()
        {
            try
            {
                // Lists all pre-registrations visible to the session, or returns null when the
                // call throws.
                var item = Facade.PreRegistros(SessionID);
                return item;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
