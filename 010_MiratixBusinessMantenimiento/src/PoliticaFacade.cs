/*
 * Searches policies for a branch by keyword and type under a validated session, besides the
 * catalog operations inherited from CatalogFacade.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    public class PoliticaFacade : CatalogFacade<PoliticaInfo, PoliticaService>
    {
        #region Constructors

        public PoliticaFacade()
            : base(new PoliticaService())
        { }

        #endregion

        #region Methods

        public List<PoliticaItem> BuscarPoliticas(Guid sessionID, int idBranch, string keyword, string tipo)
        {
            ValidateSession(sessionID);
            List<PoliticaItem> policyList = null;

            // A local PoliticaService is used here, so the shared Service property is left
            // untouched. Because policyList starts as null, a handled failure that does not
            // rethrow returns null instead of an empty list.
            try
            {
                Connection = DataServices.OpenConnection();
                PoliticaService pService = new PoliticaService(sessionID, Connection);
                policyList = pService.BuscarPoliticas(idBranch, keyword, tipo);
            }
            catch (Exception e)
            {
                this.HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return policyList;
        }

        #endregion
    }
}
