/*
 * Loads the list of data source types for a branch id through DatasourceTypeService, opening a
 * connection before the call and closing it afterwards.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Analytic
{
    public class DatasourceTypeFacade : CatalogFacade<DatasourceTypeInfo, DatasourceTypeService>
    {
        public DatasourceTypeFacade() : base(new DatasourceTypeService()) { }

        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            this.ValidateSession(sessionID);
            // The table is created empty up front, so if the load throws and HandlException
            // returns, the caller gets an empty table rather than null.
            DataTable result = new DataTable();

            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Service = new DatasourceTypeService(sessionID, this.Connection);

                result = this.Service.LoadList(idSucursal);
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
