/*
 * Exposes read operations over document fields (CampoInfo) to callers that hold a session ID. Each
 * public method first validates the session, then opens a connection and stores it on the
 * inherited Connection property. It builds a CampoService bound to that session and connection and
 * forwards the call. The connection is closed in a finally block, so every call opens and releases
 * its own connection.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Miratix.Kernel.BPM
{
    public class CampoFacade : HierarchyFacade<CampoInfo, CampoService>
    {
        public CampoFacade() : base(new CampoService())
        {
        }

        /// <summary>
        /// Loads the fields of a document version under parent idPadre. The result stays null
        /// unless the service call returns, so after a failure the caller's outcome depends on
        /// HandlException.
        /// </summary>
        public List<CampoInfo> LoadVersionFields(Guid sessionID, int idDocumento, int version, int idPadre)
        {
            this.ValidateSession(sessionID);

            List<CampoInfo> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                CampoService service = new CampoService(sessionID, this.Connection);
                result = service.LoadVersionFields(idDocumento, version, idPadre);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                // Runs on success and on failure alike, so the connection opened above is always
                // handed back to DataServices.
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        /// <summary>
        /// Same open-call-close pattern as LoadVersionFields, but it filters the version's fields
        /// under idPadre by keyword and returns CampoItem summaries.
        /// </summary>
        public List<CampoItem> SearchKeyword(Guid sessionID, int idDocumento, int version, int idPadre, string keyword)
        {
            this.ValidateSession(sessionID);

            List<CampoItem> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                CampoService service = new CampoService(sessionID, this.Connection);
                result = service.SearchKeyword(idDocumento, version, idPadre, keyword);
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
    }
}
