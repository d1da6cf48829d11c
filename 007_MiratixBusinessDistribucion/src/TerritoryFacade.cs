/*
 * Exposes territory queries as session-scoped calls. Each call opens its own connection to a named
 * database, delegates to TerritoryService and closes the connection in finally. The connection
 * sits in the inherited Connection field only for the span of one call, and errors go through the
 * inherited HandlException.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Security;
using Miratix.Kernel.Geolocation;
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    public class TerritoryFacade : Facade
    {

        /// <summary>
        /// Obtiene lista de clientes por zona
        /// </summary>
        public List<ClienteItem> GetClientes(Guid sessionID, List<Position> path)
        {
            // Starts empty, so if HandlException returns instead of throwing, the caller receives
            // an empty list.
            List<ClienteItem> clientes = new List<ClienteItem>();

            try
            {
                // All territory queries read only from the DorrivanZalteza database.
                this.Connection = DataServices.OpenConnection("DorrivanZalteza");
                
                var tService = new TerritoryService(sessionID, Connection);
                clientes = tService.GetClientes(path);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                // Runs on success and on failure, so the connection is released even when the
                // service call throws.
                DataServices.CloseConnection(this.Connection);
            }

            return clientes;
        }

        /// <summary>
        /// Follows the same pattern as GetClientes, with the options driving a zone calculation in
        /// TerritoryService.
        /// </summary>
        public List<CelulaInfo> CalculateZones(Guid sessionID, TerritoryOptions options)
        {
            List<CelulaInfo> celulas = new List<CelulaInfo>();

            try
            {
                this.Connection = DataServices.OpenConnection("DorrivanZalteza");
                var tService = new TerritoryService(sessionID, Connection);
                celulas = tService.CalcularCelulas(options);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return celulas;
        }

        public ClusteringResult GetClusters(Guid sessionID, TerritoryOptions options)
        {
            // Starts as null, unlike the lists above, so a handled failure returns null rather
            // than an empty result.
            ClusteringResult clusterResult = null;

            try
            {
                this.Connection = DataServices.OpenConnection("DorrivanZalteza");
                var tService = new TerritoryService(sessionID, Connection);
                clusterResult = tService.GetClusters(options);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return clusterResult;
        }
    }
}
