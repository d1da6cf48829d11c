/*
 * Exposes concept listings and per-user concept access through the session-checked facade pattern.
 * Each method checks the session, opens a connection from DataServices, binds a ConceptoService to
 * it, makes one call and closes the connection in finally. Access grants and revocations run
 * inside a transaction that commits only after the service returns. Listings run without a
 * transaction and return null after a handled failure.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Catalog facade for ConceptoInfo that adds listings filtered by company and tipo, and
    /// management of user access to each concept.
    /// </summary>
    public class ConceptoFacade : CatalogFacade<ConceptoInfo, ConceptoService>
    {
        public ConceptoFacade()
            : base(new ConceptoService())
        { }

        /// <summary>
        /// Lists the concepts of one company filtered by the tipo string, forwarded unchanged. It
        /// returns null after a handled failure.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idEmpresa, string tipo)
        {
            ValidateSession(sessionID);
            DataTable dt = null;

            try
            {
                Connection = DataServices.OpenConnection();
                var service = new ConceptoService(sessionID, Connection);
                dt = service.LoadList(idEmpresa, tipo);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }
        /// <summary>
        /// Same as the overload above but also passes idUsuario to the service as an extra
        /// argument. Both overloads use a local service variable.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idEmpresa, int idUsuario, string tipo)
        {
            ValidateSession(sessionID);
            DataTable dt = null;

            try
            {
                Connection = DataServices.OpenConnection();
                var service = new ConceptoService(sessionID, Connection);
                dt = service.LoadList(idEmpresa, idUsuario, tipo);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Grants one user access to one concept inside a transaction. HandlException runs before
        /// Rollback in the inner catch.
        /// </summary>
        public void AddUserAccess(Guid sessionID, int idConcepto, int idUsuario)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new ConceptoService(sessionID, Connection, Transaction);
                    Service.AddUserAccess(idConcepto, idUsuario);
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
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
        /// <summary>
        /// Revokes the access that AddUserAccess grants, with the same transaction and error
        /// handling.
        /// </summary>
        public void RemoveUserAccess(Guid sessionID, int idConcepto, int idUsuario)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new ConceptoService(sessionID, Connection, Transaction);
                    Service.RemoveUserAccess(idConcepto, idUsuario);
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
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
        /// <summary>
        /// Returns the users that have access to a concept, or null after a handled failure.
        /// </summary>
        public List<UsuarioItem> LoadUserAccess(Guid sessionID, int idConcepto)
        {
            ValidateSession(sessionID);
            List<UsuarioItem> lista = null;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ConceptoService(sessionID, Connection);
                lista = Service.LoadUserAccess(idConcepto);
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
    }
}
