/*
 * Catalog facade for EmpresaAdam records, adding a branch-filtered table for combo lists.
 */
using System;
using Miratix.Kernel.Business;
using System.Data;
using Miratix.Data;

namespace Miratix.Business.RH
{
    public class EmpresaAdamFacade : CatalogFacade<EmpresaAdamInfo, EmpresaAdamService>
    {
        #region "Constructors"
        public EmpresaAdamFacade() : base(new EmpresaAdamService()) { }
        #endregion

        public DataTable LoadEmpresasCbo(Guid sessionID, Int32 idSucursal)
        {
            this.ValidateSession(sessionID);

            // The result starts as an empty table, so a failure that HandlException handles
            // without throwing still returns an empty table rather than null.
            DataTable result = new DataTable();

            try
            {

                this.Connection = DataServices.OpenConnection();

                this.Service = new EmpresaAdamService(sessionID, this.Connection, this.Transaction);

                // The service also filters by the session user, so the same branch can give
                // different rows for different users.
                result = this.Service.LoadEmpresasCbo(idSucursal);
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
