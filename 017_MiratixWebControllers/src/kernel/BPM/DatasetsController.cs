/*
 * Runs BPM datasets under api/kernel/bpm/datasets; each action copies the base Facade into a local
 * and calls it with the current SessionID and a dataset id. Parameters come as a JSON body bound
 * to a string dictionary. Results are a DataTable, its JSON text, filtered rows, or a single entry
 * as a JObject. Any exception is passed to HandleException, and the action returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.BPM;
using Miratix.Kernel;
using Miratix.Utils;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Web.Controllers.Kernel.BPM
{
    [Route("api/kernel/bpm/datasets")]
    public class DatasetsController : CatalogController<DatasetFacade, DatasetService, DatasetInfo>
    {
        public DatasetsController()
            :base(new DatasetFacade())
        {
        }
        /// <summary>
        /// This is a POST because the parameters travel in the request body; idDataset still binds
        /// from the query string.
        /// </summary>
        [HttpPost, Route("result")]
        public DataTable GetDataset(int idDataset, [FromBody] Dictionary<string,string> parametros)
        {
            try
            {
                var facade = Facade;
                return facade.GetDataset(SessionID, idDataset, parametros);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpPost, Route("result-text")]
        public string GetDatasetResult(int idDataset, [FromBody] Dictionary<string, string> parametros)
        {
            try
            {
                var facade = Facade;
                var result = facade.GetDataset(SessionID, idDataset, parametros);
                // Returns the same data as the result action, but serialized by Newtonsoft, so the
                // DataTable becomes a JSON array of row objects inside a string.
                return JsonConvert.SerializeObject(result);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpGet, Route("offline-result")]
        public DataTable GetOffilineDataset(int idDataset)
        {
            try
            {
                var facade = Facade;
                // Takes only the dataset id, with no parameters or body, so it is served over GET.
                return facade.GetOfflineDataset(SessionID, idDataset);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpPost, Route("search-dataset")]
        public DataTable SearchDataset(int idDataset, [FromBody] Dictionary<string, string> parametros, string searchField, string keyword)
        {
            try
            {
                var facade = Facade;
                // searchField and keyword come from the query string while parametros comes from
                // the body; all of them reach the facade unchanged.
                return facade.SearchDataset(SessionID, idDataset, parametros, searchField, keyword);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }

        [HttpPost, Route("search-entry")]
        public JObject SearchEntry(int idDataset, [FromBody] Dictionary<string, string> parameters, string valueField, string id)
        {
            try
            {
                var facade = Facade;
                return facade.SearchEntry(SessionID, idDataset, parameters, valueField, id);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
            
        }
    }
}
