/*
 * Facade over PeriodoService that adds a period search to the inherited document facade
 * operations.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Provides the properties and methods for the PeriodoFacade class.
    /// </summary>
    public class PeriodoFacade : DocumentFacade<PeriodoInfo, PeriodoDetail, PeriodoService>
    {
        public PeriodoFacade()
            : base(new PeriodoService())
        { }

        /// <summary>
        /// Opens a connection without a transaction, delegates to the service's SearchPeriodos and
        /// closes the connection in finally. If an error reaches HandlException and it returns
        /// without throwing, the caller gets null.
        /// </summary>
        public List<PeriodoItem> SearchPeriodos(Guid sessionID, int idBranch, string keyword)
        {
            base.ValidateSession(sessionID);
            List<PeriodoItem> list = null;
            try
            {
                base.Connection = DataServices.OpenConnection();
                var service = new PeriodoService(sessionID, base.Connection);

                list = service.SearchPeriodos(idBranch, keyword);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(base.Connection);
            }
            return list;
        }
    }
}
