/*
 * Catalog facade for payment methods that adds a session-checked list of the methods for one
 * branch, returned as a DataTable.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.Credito
{
    public class FormaPagoFacade : CatalogFacade<FormaPagoInfo, FormaPagoService>
    {
        public FormaPagoFacade() : base(new FormaPagoService()) { }

        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            this.ValidateSession(sessionID);
            DataTable dt = null;
            try
            {
                this.Connection = DataServices.OpenConnection();

                // Service is reassigned to one bound to the connection just opened. The finally
                // block closes that connection even when the load throws, and dt is null if
                // HandlException does not rethrow.
                Service = new FormaPagoService(sessionID, this.Connection);
                dt = Service.LoadList(idSucursal);
            }
            catch (Exception e)
            {
                this.HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dt;
        }
    }
}
