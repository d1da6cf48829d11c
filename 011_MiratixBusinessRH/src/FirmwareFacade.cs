/*
 * Catalog facade for firmware records, adding a branch-filtered list.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.RH
{
    public class FirmwareFacade : CatalogFacade<FirmwareInfo, FirmwareService>
    {
        #region "Constructors"
        public FirmwareFacade() : base(new FirmwareService()) { }
        #endregion

        #region "Methods"
        /// <summary>
        /// Opens a connection without a transaction and loads the branch's firmware table. It
        /// returns null if the load fails and HandlException does not throw.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idBranch)
        {
            this.ValidateSession(sessionID);

            DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                // A local service is used, so the inherited Service field stays unchanged.
                FirmwareService service = new FirmwareService(sessionID, this.Connection, this.Transaction);

                result = service.LoadList(idBranch);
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
