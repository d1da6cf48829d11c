/*
 * Facade over VistaContableService that exposes the catalog lookup lists and the JSON factories
 * for child items. Each list method first validates the session outside its try block. It then
 * opens a connection into the shared Connection property and replaces this.Service with a new
 * service bound to that connection, with no transaction. It returns the service's table, closing
 * the connection in finally. Failures go to HandlException, and when that returns the method
 * yields null. The two Create methods only turn JSON into items and open no connection.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Serialization;
using Newtonsoft.Json;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Clase de la fachada de VistaContable.
    /// </summary>
    public class VistaContableFacade : CatalogFacade<VistaContableInfo, VistaContableService>
    {
        /// <summary>
        /// Metodo para consultar el catalogo de Tipos de documentos.
        /// </summary>
        /// <param name="sessionID">El ID de la Sesion.</param>
        /// <returns>Una tabla con los resultados de la consulta.</returns>
        public DataTable DocumentosTipoList(Guid sessionID)
        {
            // Runs outside the try, so anything it raises bypasses HandlException, and no
            // connection has been opened yet.
            this.ValidateSession(sessionID);

            DataTable table = null;

            try
            {
                Connection = DataServices.OpenConnection();

                // This replaces the service handed to the base constructor; the facade's Service
                // and Connection are instance state that every call overwrites.
                this.Service = new VistaContableService(sessionID, this.Connection);

                table = this.Service.DocumentosTipoList();
            }
            catch (Exception ex)
            {
                // If HandlException returns instead of rethrowing, table is still null and null is
                // returned.
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return table;
        }


        /// <summary>
        /// Metodo para consultar el catalogo de Catalogos.
        /// </summary>
        /// <param name="sessionID">El ID de la Sesion.</param>
        /// <returns>Una tabla con los resultados de la consulta.</returns>
        public DataTable CatalogosList(Guid sessionID)
        { 
            // Follows the same validate, open, query and close sequence as DocumentosTipoList,
            // this time for the catalogs list.
            this.ValidateSession(sessionID);

            DataTable table = null;

            try
            {
                Connection = DataServices.OpenConnection();

                this.Service = new VistaContableService(sessionID, this.Connection);

                table = this.Service.CatalogosList();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return table;
        }

        /// <summary>
        /// Metodo para consultar el catalogo de Origines.
        /// </summary>
        /// <param name="sessionID">El ID de la Sesion.</param>
        /// <returns>Una tabla con los resultados de la consulta.</returns>
        public DataTable OrigenesList(Guid sessionID)
        {
            // Follows the same sequence, this time for the origins list.
            this.ValidateSession(sessionID);

            DataTable table = null;

            try
            {
                Connection = DataServices.OpenConnection();

                this.Service = new VistaContableService(sessionID, this.Connection);

                table = this.Service.OrigenesList();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return table;
        }

        /// <summary>
        /// Follows the same sequence, this time for the list of VistaContable records.
        /// </summary>
        public DataTable LoadList(Guid sessionID)
        {
            this.ValidateSession(sessionID);

            DataTable table = null;

            try
            {
                Connection = DataServices.OpenConnection();

                this.Service = new VistaContableService(sessionID, this.Connection);

                table = this.Service.LoadList();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return table;
        }

        /// <summary>
        /// No session check and no connection; the service call only deserializes JSON, so whatever
        /// this.Connection currently holds is passed through unused.
        /// </summary>
        public EntidadItem CreateEntidad(Guid sessionID, string json)
        {

            // This preset item, which carries the sessionID, is what the method returns if
            // deserialization fails and HandlException returns.
            EntidadItem entItem = new EntidadItem(sessionID);

            try
            {
                this.Service = new VistaContableService(sessionID, this.Connection);

                entItem = this.Service.CreateEntidad(json);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
            }

            return entItem;
        }

        public ImporteItem CreateImporte(Guid sessionID, string json)
        {

            // This fallback item, carrying the sessionID, is returned if deserialization fails and
            // HandlException returns.
            ImporteItem item = new ImporteItem(sessionID);

            try
            {
                this.Service = new VistaContableService(sessionID, Connection);

                item = this.Service.CreateImporte(json);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
            }

            return item;
        }

        /// <summary>
        /// The base receives a service built with Guid.Empty and no connection; every list and
        /// Create method replaces it before use.
        /// </summary>
        public VistaContableFacade() : base(new VistaContableService())
        {
            // nothing to do here
        }
    }
}
