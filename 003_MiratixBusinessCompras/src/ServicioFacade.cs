/*
 * Session-checked entry points for supplier- and branch-scoped service catalog queries, plus cost
 * calculation. Each method validates the session, opens a connection, builds a ServicioService on
 * it, calls the matching service method and closes the connection in finally. Errors go to
 * HandlException; if that returns, the method yields 0 or null.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Compras
{
    public class ServicioFacade : CatalogFacade<ServicioInfo, ServicioService>
    {
    	/// <summary>
    	/// The parameterless service handed to the base is replaced in the count, page and search
    	/// methods by one bound to the open connection.
    	/// </summary>
    	public ServicioFacade() : base (new ServicioService())
    	{
    	}

        public int GetTotalRecordsServiciosProveedor(Guid sessionID, int idProveedor, int idBranch, SearchConditionCollection conditions)
        {
            // Runs before the try, so if it throws, no connection is opened and the exception
            // bypasses HandlException.
            base.ValidateSession(sessionID);

            int totalRecords = 0;

            try
            {
                base.Connection = DataServices.OpenConnection();

                // Overwrites the inherited Service with one bound to this connection and to the
                // inherited Transaction as it stands. No transaction is started here.
                Service = new ServicioService(sessionID, Connection, Transaction);

                totalRecords = Service.GetTotalRecordsServiciosProveedor(idProveedor, idBranch, conditions);
            }
            catch(Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            // Stays 0 when the query fails and HandlException returns.
            return totalRecords;
        }

        public int GetNumberOfPagesServiciosProveedor(Guid sessionID, int idProveedor, int idBranch, SearchConditionCollection conditions)
        {
            base.ValidateSession(sessionID);

            int number = 0;

            try
            {
                base.Connection = DataServices.OpenConnection();

                Service = new ServicioService(sessionID, Connection, Transaction);

                // Callers should pass the same supplier, branch and conditions here as to
                // SearchServiciosProveedor, so the page count matches the rows that are searched.
                number = Service.GetNumberOfPagesServiciosProveedor(idProveedor, idBranch, conditions);
            }
            catch(Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return number;
        }

        public DataTable SearchServiciosProveedor(Guid sessionID, int idProveedor, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            base.ValidateSession(sessionID);

            DataTable dt = null;

            try
            {
                base.Connection = DataServices.OpenConnection();

                Service = new ServicioService(sessionID, Connection, Transaction);

                // page and pageSize are passed to the service unchecked.
                dt = Service.SearchServiciosProveedor(idProveedor, idBranch, conditions, sortOrder, page, pageSize);
            }
            catch(Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            // Null if the search failed and HandlException returned.
            return dt;
        }

        /// <summary>
        /// costoBruto defaults to 0 and reaches the service unchanged.
        /// </summary>
        public CostoInfo CalcularCosto(Guid sessionID, int idServicio, int idProveedor, int idEmpresa, decimal costoBruto = 0)
        {
            CostoInfo costo = null;

            base.ValidateSession(sessionID);

            try
            {
                base.Connection = DataServices.OpenConnection();

                // Uses a local service with no transaction instead of replacing the inherited
                // Service, so the facade's Service is left as it was.
                ServicioService service = new ServicioService(sessionID, Connection);

                costo = service.CalcularCosto(idServicio, idProveedor, idEmpresa, costoBruto);
            }
            catch(Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            // Null if the calculation failed and HandlException returned.
            return costo;
        }
    }
}
