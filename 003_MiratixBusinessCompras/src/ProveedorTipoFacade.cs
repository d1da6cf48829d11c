/*
 * Adds to the generic catalog facade for ProveedorTipoInfo a LoadList filtered by idSucursal,
 * using the same sequence as the other facades: session check, open the connection, call the
 * service, close the connection.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using System.Data;

namespace Miratix.Business.Compras
{
    public class ProveedorTipoFacade : CatalogFacade<ProveedorTipoInfo, ProveedorTipoService>
    {
        public ProveedorTipoFacade()
            : base(new ProveedorTipoService())
        { }

        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            // Because result starts as an empty DataTable, a failure handled by HandlException
            // returns an empty table rather than null.
            DataTable result = new DataTable();
            try
            {
                this.Connection = DataServices.OpenConnection();
                ProveedorTipoService svc = new ProveedorTipoService(sessionID, this.Connection);
                result = svc.LoadList(idSucursal);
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
