/*
 * Catalog facade for auto-charge profile types that adds a per-branch list query returning a
 * DataTable.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;

using Miratix.Kernel.Security;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Implementación del Facades sobre PerfilAutoCobroTipo
    /// </summary>
    public class PerfilAutoCobroTipoFacade : CatalogFacade<PerfilAutoCobroTipoInfo, PerfilAutoCobroTipoService>
    {
        public PerfilAutoCobroTipoFacade()
            : base(new PerfilAutoCobroTipoService())
        {
        }

        public DataTable LoadList(Guid sessionID, int idSucursal) 
        {
            base.ValidateSession(sessionID);
            DataTable dt = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                // A new service is bound to the connection just opened, and the finally block
                // closes that connection even if the query throws. If HandlException swallows the
                // error, the caller receives null.
                Service = new PerfilAutoCobroTipoService(sessionID, this.Connection);
                dt = Service.LoadList(idSucursal);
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
