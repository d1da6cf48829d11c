/*
 * Searches advances for a session: it validates the session, opens a connection kept in the
 * inherited Connection property, runs the search through a service bound to that connection, and
 * closes it in every case.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;

using Miratix.Kernel.Common;

namespace Miratix.Business.Credito
{
    public class AnticipoFacade : DocumentFacade<AnticipoInfo, AnticipoDetail, AnticipoService>
    {


        public AnticipoFacade()
            : base(new AnticipoService())
        {

        }

        public List<AnticipoItem> SearchAnticipos(Guid sessionID, int idBranch, string keyword)
        {
            ValidateSession(sessionID);

            List<AnticipoItem> info = null;
            try
            {
                Connection = DataServices.OpenConnection();
                AnticipoService advanceService = new AnticipoService(sessionID, Connection);
                info = advanceService.SearchAnticipos(idBranch, keyword);

            }
            catch (Exception ex)
            {
                // Failures go to the inherited handler; if that handler does not rethrow, the
                // method returns null because info keeps its initial value.
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return info;
        }
    }
}
