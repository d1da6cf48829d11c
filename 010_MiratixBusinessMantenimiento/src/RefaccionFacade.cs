/*
 * Serves the spare-part catalog through a CatalogFacade backed by a RefaccionService, and adds a
 * search over stock articles that opens its own connection for the call and closes it in a finally
 * block.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Mantenimiento
{
	public class RefaccionFacade : CatalogFacade<RefaccionInfo, RefaccionService>
	{
        /// <summary>
        /// Obtiene la lista de los Articulos Stock generales
        /// </summary>
        /// <returns>DataTable con el la lista de los Articulos Stock para posteriormente poder seleccionar la deseada</returns>
        public DataTable LoadArticulosStockRefacccion(Guid sessionID, int idBranch, SearchConditionCollection conditions,
            SortOrderCollection sortOrder, int page)
        {
            this.ValidateSession(sessionID);
            DataTable dt = null;


            try
            {
                // The connection is kept in this.Connection so that SearchManager gets it together
                // with this.Transaction.
                this.Connection = DataServices.OpenConnection();

                SearchManager search = new SearchManager(sessionID, this.Connection, this.Transaction);
                search.UseLocalCache = false;
                SearchManager.SearchParameterCollection searchParameters = new SearchManager.SearchParameterCollection();
                // Runs Maintenance.fxArticulosStockRefacciones with the local cache off, an empty
                // parameter set, the caller's branch, conditions, sort and page, and a fixed 20.
                dt = search.Search("Maintenance.fxArticulosStockRefacciones", searchParameters, idBranch, conditions, sortOrder, page, 20);
            }
            catch (Exception e)
            {
                // If HandlException returns instead of throwing, dt is still null and the method
                // returns null.
                HandlException(e);
            }
            finally { DataServices.CloseConnection(this.Connection); }

            return dt;
        }

		#region Constructors

		/// <summary>
		/// Uses the internal service constructor, which has a Guid.Empty session and no connection.
		/// </summary>
		public RefaccionFacade()
            : base(new RefaccionService())
        {
        }

		#endregion
	}
}
