/*
 * Catalog facade for MotivoInfo records, adding a branch-filtered combo table.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.RH
{
    public class MotivoFacade : CatalogFacade<MotivoInfo, MotivoService>
    {
        #region "Constructors"
        public MotivoFacade() : base(new MotivoService()) { }
        #endregion

        #region "Methods"
        /// <summary>
        /// Loads the branch's combo table through a local service on a plain connection with no
        /// transaction. It returns null if loading fails and HandlException does not throw.
        /// </summary>
        public DataTable LoadCbo(Guid sessionID, int idSucursal)
        {
            this.ValidateSession(sessionID);

            DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                MotivoService service = new MotivoService(sessionID, this.Connection, this.Transaction);

                result = service.LoadCbo(idSucursal);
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
        #endregion
    }
}
