/*
 * Exposes client operations: listing and linking contacts, sending the registration mail,
 * registering a client with a password, finding a client by user, listing companies, clearing
 * cached client data, and managing pre-registrations. Simple reads and single actions open a
 * connection, delegate to a ClienteService built for the session, and close the connection in
 * finally. The write methods shown here also begin a transaction on that connection and hand it to
 * every service involved. They commit after the last step and roll back if any step throws.
 * Exceptions end in HandlException, and the connection is closed whatever happens.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Data;
using Miratix.Kernel.Search;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Inherits catalog operations for ClienteInfo. The constructor gives the base a ClienteService
    /// with no session or connection.
    /// </summary>
    public class ClienteFacade : Miratix.Kernel.Business.CatalogFacade<ClienteInfo, ClienteService>
    {
        public ClienteFacade()
            : base(new ClienteService())
        {

        }

        /// <summary>
        /// Returns the client's contacts as a table. The result is null, not an empty table, when
        /// HandlException swallows a failure.
        /// </summary>
        public DataTable LoadListContacto(Guid sessionID, int idCliente)
        {
            ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ClienteService(sessionID, Connection);
                dataTable = Service.LoadListContacto(idCliente);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dataTable;
        }

        /// <summary>
        /// Saves the person and links it to the client in one transaction, so if the link fails,
        /// the person write is rolled back too.
        /// </summary>
        public void InsertarContacto(Guid sessionID, int idCliente, PersonaInfo persona)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new ClienteService(sessionID, Connection, Transaction);
                    // Built on the same connection and transaction as the client service, so both
                    // writes commit or roll back together.
                    PersonaService personaService = new PersonaService(sessionID, Connection, Transaction);
                    // Must run before the link, because the returned PersonaInfo supplies the
                    // Identity that InsertarContacto needs. The persona parameter is replaced by
                    // that returned object.
                    persona = personaService.Update(persona);
                    Service.InsertarContacto(idCliente, persona.Identity);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes both the person write and the link. This inner handler calls
                    // HandlException itself, while the outer catch covers a failure while opening
                    // the connection.
                    Transaction.Rollback();
                    HandlException(ex);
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
        /// Removes the link between the client and the person inside a transaction, which is
        /// committed only if RemoverContacto returns normally.
        /// </summary>
        public void RemoverContacto(Guid sessionID, int idCliente, int idPersona)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new ClienteService(sessionID, Connection, Transaction);
                    Service.RemoverContacto(idCliente, idPersona);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    HandlException(ex);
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
        /// Asks the service to send the registration mail for the client. No transaction is opened,
        /// so nothing here is rolled back if sending fails.
        /// </summary>
        public void EnviarMailRegistro(Guid sessionID, int idCliente)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();

                ClienteService service = new ClienteService(sessionID, Connection);
                service.EnviarMailRegistro(idCliente);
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
        /// Registers the client with the given password inside a transaction. This transaction is
        /// obtained through DataServices.BeginTransaction rather than directly from the connection.
        /// </summary>
        public void Registrar(Guid sessionID, int idCliente, string password)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    ClienteService service = new ClienteService(sessionID, Connection, Transaction);
                    service.Registrar(idCliente, password);                
                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    // Rolls back and rethrows, so the outer catch reports the failure through
                    // HandlException.
                    Transaction.Rollback();
                    throw e;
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
        /// Registers the client with a password and mail address, then marks the pre-registration
        /// as used by that client. Both happen in one transaction, so either both changes persist
        /// or neither does.
        /// </summary>
        public void Registrar(Guid sessionID, int idCliente, string password, int idPreRegistro, string correo)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    ClienteService service = new ClienteService(sessionID, Connection, Transaction);
                    service.Registrar(idCliente, password, correo);
                    // Runs after Registrar within the same transaction, so a pre-registration is
                    // never marked for a registration that was rolled back.
                    service.PreRegistroMarcar(idPreRegistro, idCliente);
                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    Transaction.Rollback();
                    throw e;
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
        /// Finds the client linked to a user within a company. Returns null if HandlException
        /// swallows a failure.
        /// </summary>
        public ClienteInfo GetDetailByUser(Guid sessionID, int idUsuario, int idEmpresa)
        {
            ClienteInfo cliente = null;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                ClienteService service = new ClienteService(sessionID, Connection);
                cliente = service.GetDetailByUser(idUsuario, idEmpresa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return cliente;
        }

        /// <summary>
        /// Lists the companies for the user as a DataTable. Returns null if HandlException swallows
        /// a failure.
        /// </summary>
        public DataTable LoadEmpresas(Guid sessionID, int idUsuario)
        {
            DataTable lista = null;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                ClienteService service = new ClienteService(sessionID, Connection);
                lista = service.LoadEmpresas(idUsuario);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return lista;
        }

        /// <summary>
        /// Clears the service's cached data for one client. The service is still built over a
        /// freshly opened connection, which finally closes.
        /// </summary>
        public void ClienteClearCache(Guid sessionID, int idCliente)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                ClienteService service = new ClienteService(sessionID, Connection);
                service.ClearCache(idCliente);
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
        /// Stores a pre-registration after checking that its mail address is not already
        /// pre-registered. The check and the insert share one transaction.
        /// </summary>
        public void PreRegistrar(Guid sessionID, ClientePreRegistro preRegistro)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new ClienteService(sessionID, Connection, Transaction);
                    // Checked first, inside the transaction. A taken address raises a
                    // BusinessException that reaches the inner catch, rolls back and is rethrown
                    // to HandlException, so nothing is inserted. Example: a second
                    // pre-registration with an address that already has one stops here.
                    if (Service.PreRegistroExist(preRegistro.Correo))
                        throw new Kernel.Business.BusinessException("El correo " + preRegistro.Correo
                            + " ya fué registrado por otro cliente");
                    Service.PreRegistrar(preRegistro);                                    
                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    Transaction.Rollback();
                    throw e;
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
        /// Deletes one pre-registration inside its own transaction, which is committed only if the
        /// service call returns normally.
        /// </summary>
        public void PreRegistroEliminar(Guid sessionID, int idPreRegistro)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new ClienteService(sessionID, Connection, Transaction);                    
                    Service.PreRegistroEliminar(idPreRegistro);
                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    Transaction.Rollback();
                    throw e;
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
        /// Returns the pre-registrations as a list, or null if HandlException swallows a failure.
        /// No transaction is used for this read.
        /// </summary>
        public List<ClientePreRegistro> PreRegistros(Guid sessionID)
        {
            List<ClientePreRegistro> preRegistros = null;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ClienteService(sessionID, Connection);
                preRegistros = Service.PreRegistros();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return preRegistros;
        }
    }
}
