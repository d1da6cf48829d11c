/*
 * Exposes dataset queries to session-holding callers. It can fetch a whole dataset, an offline
 * copy, keyword search results, or a single entry looked up by value. Each method validates the
 * session, opens a connection into the inherited Connection property, runs one DatasetService call
 * on it, and closes the connection in a finally block. Failures go to HandlException.
 */
using Miratix.Kernel.Business;
using System;
using System.Data;
using System.Collections.Generic;
using Miratix.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace Miratix.Kernel.BPM
{
    public class DatasetFacade : CatalogFacade<DatasetInfo, DatasetService>
    {
        public DatasetFacade()
            : base(new DatasetService())
		{
        }

        /// <summary>
        /// parametros holds string name/value pairs that are passed unchanged to
        /// DatasetService.GetDataset. The result stays null if that call does not return.
        /// </summary>
        public DataTable GetDataset(Guid sessionID, int idDataset, Dictionary<string, string> parametros)
        {
            this.ValidateSession(sessionID);

            DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                DatasetService service = new DatasetService(sessionID, this.Connection);
                result = service.GetDataset(idDataset, parametros);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        /// <summary>
        /// Fetches the offline form of dataset idDataset. No parameters are sent.
        /// </summary>
        public DataTable GetOfflineDataset(Guid sessionID, int idDataset)
        {
            this.ValidateSession(sessionID);

            DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                DatasetService service = new DatasetService(sessionID, this.Connection);
                result = service.GetOfflineDataset(idDataset);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        /// <summary>
        /// result starts as an empty DataTable rather than null. If HandlException returns without
        /// throwing, the caller gets an empty table instead of null.
        /// </summary>
        public DataTable SearchDataset(Guid sessionID, int idDataset, Dictionary<string, string> parametros, string searchField, string keyword)
        {
            this.ValidateSession(sessionID);

            DataTable result = new DataTable();

            try
            {
                this.Connection = DataServices.OpenConnection();
                DatasetService service = new DatasetService(sessionID, this.Connection);
                result = service.SearchDataset(idDataset, parametros, searchField, keyword);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }


        /// <summary>
        /// Looks up one entry of the dataset whose valueField matches id and returns it as a
        /// JObject. entry is declared before the session check, but that order has no effect
        /// because nothing else happens before ValidateSession.
        /// </summary>
        public JObject SearchEntry(Guid sessionID, int idDataset, Dictionary<string, string> parametros, string valueField, string id)
        {
            JObject entry = null;
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                DatasetService service = new DatasetService(sessionID, this.Connection);
                entry = service.SearchEntry(idDataset, parametros, valueField, id);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return entry;
        }
    }
}
