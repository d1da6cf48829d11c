/*
 * Catalog facade for deposit types that adds a per-branch list query returning a DataTable.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;

using Miratix.Kernel.Security;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Implementación del Facades sobre DepositoTipo
    /// </summary>
    public class DepositoTipoFacade : CatalogFacade<DepositoTipoInfo, DepositoTipoService>
    {
        public DepositoTipoFacade()
            : base(new DepositoTipoService())
        {
        }

        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            // Session validation runs outside the try, so anything it throws reaches the caller
            // rather than HandlException.
            base.ValidateSession(sessionID);
            DataTable dt = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                DepositoTipoService ORM = new DepositoTipoService(sessionID, this.Connection);
                // A local service bound to this call's connection runs the query. dt stays null if
                // the query fails and HandlException returns.
                dt = ORM.LoadList(idSucursal);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dt;
        }
    }
}
