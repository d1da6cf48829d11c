/*
 * Extends the generic catalog facade for TipoRequisicionInfo with a LoadList keyed by IdSucursal.
 * It opens a connection, queries through a local TipoRequisicionService and closes the connection
 * in finally.
 */
using System;
using System.Data;

using Miratix.Business.Compras;
using Miratix.Data;
using Miratix.Kernel.General;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Compras {
	public class TipoRequisicionFacade : CatalogFacade<TipoRequisicionInfo, TipoRequisicionService> {
        public TipoRequisicionFacade() : base(new TipoRequisicionService()) { }

        public DataTable LoadList(Guid sessionID, int IdSucursal)
        {
            ValidateSession(sessionID);
            // Unlike ProveedorTipoFacade, result starts as null, so a handled failure returns null
            // and callers need to check for it.
            DataTable result = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                TipoRequisicionService svcProyecto = new TipoRequisicionService(sessionID, Connection);
                result = svcProyecto.LoadList(IdSucursal);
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
