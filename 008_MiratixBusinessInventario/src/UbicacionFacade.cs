/*
 * Opens database connections for warehouse location operations and hands them to a
 * UbicacionService. Create runs inside a transaction that it commits on success and rolls back on
 * failure, while the three read methods validate the session first and use a connection without a
 * transaction. Every method closes its connection in finally, and each call opens a new one into
 * the shared Connection field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario
{
    public class UbicacionFacade : HierarchyFacade<UbicacionInfo, UbicacionService>
    {
        public UbicacionFacade() : base(new UbicacionService()) { }
        public virtual UbicacionInfo Create(Guid sessionID, int idParent, int idCompany, int idAlmacen)
        {
            UbicacionInfo info = Service.Create();
            try
            {
                Connection = DataServices.OpenConnection();
                Transaction = Connection.BeginTransaction();
                // The service takes both the connection and the open transaction, so its writes
                // commit or roll back together at the Commit or Rollback below.
                UbicacionService serv = new UbicacionService(sessionID, Connection, Transaction);
                info = serv.Create(idParent, idCompany, idAlmacen);
                Transaction.Commit();
            }
            catch (Exception exc)
            {
                Transaction.Rollback();
                throw exc;
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return info;
        }

        public DataTable LoadChildrenByAlmacen(Guid sessionID, int idCompany, int idParent, int idAlmacen)
        {
            ValidateSession(sessionID);
            DataTable resultSet = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                // This replaces the facade's Service field with a connection-bound service, so it
                // outlives the call; SearchByAlmacen uses a local service instead.
                Service = new UbicacionService(sessionID, Connection);
                resultSet = Service.LoadChildrenByAlmacen(idCompany, idParent, idAlmacen);
            }
            catch(Exception exc)
            {
                HandlException(exc);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return resultSet;
        }

        public List<UbicacionInfo> LoadJerarquia(Guid sessionID, int idSucursal, int idAlmacen)
        {
            ValidateSession(sessionID);
            // Starts as an empty list, so if HandlException returns instead of throwing, the
            // caller gets an empty list rather than null.
            List<UbicacionInfo> resultSet = new List<UbicacionInfo>();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new UbicacionService(sessionID, Connection);
                resultSet = Service.LoadJerarquia(idSucursal, idAlmacen);
            }
            catch (Exception exc)
            {
                HandlException(exc);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return resultSet;
        }

        public DataTable SearchByAlmacen(Guid sessionID, int idAlmacen, string keyword)
        {
            ValidateSession(sessionID);
            // Unlike the other two reads this starts as null, so a handled failure yields null.
            DataTable resultSet = null;
            try
            {
                Connection = DataServices.OpenConnection();
                UbicacionService service = new UbicacionService(sessionID, Connection);
                resultSet = service.SearchByAlmacen(idAlmacen, keyword);
            }
            catch (Exception exc)
            {
                HandlException(exc);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return resultSet;
        }
    }
}
