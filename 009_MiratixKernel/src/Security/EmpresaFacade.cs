/*
 * Exposes session-checked read operations from EmpresaService, each run over its own database
 * connection. Every public method follows one sequence: ValidateSession, open a connection, and
 * build a fresh EmpresaService bound to the session and that connection, stored in the inherited
 * Service. It then calls one service query, routes any failure to HandlException and closes the
 * connection in finally. Results come back from the service unchanged, and no method here writes
 * data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Tracing;
namespace Miratix.Kernel.Security
{
    public class EmpresaFacade : CatalogFacade<EmpresaInfo, EmpresaService>
    {
        /// <summary>
        /// The parameterless service passed to the base is replaced in each method by one built
        /// with the caller's session and connection.
        /// </summary>
        public EmpresaFacade() : base(new EmpresaService()) { }
        //SESSION ID
        public List<EmpresaItem> LoadList(Guid sessionID)
        {
            // Runs before the try block, so an exception it throws is not passed to HandlException
            // and no connection is opened.
            ValidateSession(sessionID);
            // Stays null, and is returned as null, when the query fails and HandlException returns
            // instead of throwing.
            List<EmpresaItem> lista = null;
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new EmpresaService(sessionID, Connection);
                lista = this.Service.LoadList();
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                // Runs on success and failure alike, so the connection opened above is released
                // before the method returns or an exception leaves it.
                DataServices.CloseConnection(Connection);
            }
            return lista;
        }
        public List<EmpresaItem> LoadList(Guid sessionID, int idUsuario)
        {
            ValidateSession(sessionID);
            List<EmpresaItem> lista = null;
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new EmpresaService(sessionID, Connection);
                lista = this.Service.LoadList(idUsuario);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return lista;
        }
        /// <summary>
        /// Follows the same sequence as the other overloads, but the service result is passed
        /// through as an untyped DataTable rather than a list of EmpresaItem.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idUsuario, int idProceso)
        {
            ValidateSession(sessionID);
            DataTable lista = null;
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new EmpresaService(sessionID, Connection);
                lista = this.Service.LoadList(idUsuario, idProceso);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return lista;
        }
        public List<SucursalItem> LoadSucursalList(Guid sessionID, int idEmpresa)
        {
            ValidateSession(sessionID);
            List<SucursalItem> lista = null;
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new EmpresaService(sessionID, Connection);
                lista = this.Service.LoadSucursalList(idEmpresa);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return lista;
        }

        /// <summary>
        /// LoadCBO follows the same open, query and close sequence, with no filter argument.
        /// </summary>
        public List<EmpresaItem> LoadCBO(Guid sessionID)
        {
            ValidateSession(sessionID);
            List<EmpresaItem> lista = null;
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new EmpresaService(sessionID, Connection);
                lista = this.Service.LoadCBO();
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return lista;
        }
    }
}
