/*
 * Provides session-checked reads from ModuloService: categories, the root modules of a category,
 * the processes of a module, and the menu modules for a company, branch and user. Each call
 * validates the session, opens its own connection, builds a local ModuloService and closes the
 * connection in finally. None of the methods writes data or stores the service in the inherited
 * Service.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Kernel.Security
{
    public class ModuloFacade : HierarchyFacade<ModuloInfo, ModuloService>
    {

        //CONSTRUCTOR
        public ModuloFacade() : base(new ModuloService()) { }

        //FUNCIONES GENERALES
        public List<CategoriaModulos> LoadCategoriesList(Guid sessionID)
        {
            ValidateSession(sessionID);
            List<CategoriaModulos> response = null;
            try
            {
              
                Connection = DataServices.OpenConnection();
                // The inherited Transaction is passed as it stands; no method here begins or
                // commits one.
                ModuloService Service = new ModuloService(sessionID, Connection, Transaction);
                response = Service.LoadCategoriesList();
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            // Null is returned when the query failed and HandlException did not rethrow.
            return response;
        }
        public List<ModuloItem> LoadRootModules(Guid sessionID, int idCategory)
        {
            ValidateSession(sessionID);
            List<ModuloItem> response = null;
            try
            {
               
                Connection = DataServices.OpenConnection();
                ModuloService Service = new ModuloService(sessionID, Connection, Transaction);
                response = Service.LoadRootModules(idCategory);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return response;
        }
        public List<ProcesoItem> LoadProcesos(Guid sessionID, int idModulo)
        {
            ValidateSession(sessionID);
            List<ProcesoItem> response = null;
            try
            {


                Connection = DataServices.OpenConnection();
                ModuloService Service = new ModuloService(sessionID, Connection, Transaction);
                response = Service.LoadProcesos(idModulo);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return response;
        }
        /// <summary>
        /// Unlike the other three reads, this one builds the service without a transaction
        /// argument.
        /// </summary>
        public List<ModuloItem> LoadMenuModules(Guid sessionID, int idCompany, int idBranch, int idUsuario)
        {
            ValidateSession(sessionID);
            List<ModuloItem> moduleList = null;
            try
            {
                Connection = DataServices.OpenConnection();
                ModuloService Service = new ModuloService(sessionID, Connection);
                // The company, branch and user ids go to the service together; this method adds no
                // filtering of its own.
                moduleList = Service.LoadMenuModules(idCompany, idBranch, idUsuario);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return moduleList;
        }

    }
}
