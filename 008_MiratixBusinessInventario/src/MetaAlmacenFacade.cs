/*
 * Manages the warehouses grouped under a meta-warehouse. One method reads the sucursal entries of
 * a meta-warehouse within a company; the other adds a branch's warehouse to it inside a
 * transaction. Both follow the session-check, open, delegate and close pattern.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;


namespace Miratix.Business.Inventario
{
    public class MetaAlmacenFacade : CatalogFacade<MetaAlmacenInfo, MetaAlmacenService>
    {
        public MetaAlmacenFacade() : base(new MetaAlmacenService())
        { }

        /// <summary>
        /// Reads the entries of a meta-warehouse for one company without beginning a transaction.
        /// It returns null after a handled failure.
        /// </summary>
        public List<MetaAlmacenSucursalItem> LoadMetaAlmacenesSucursales(Guid sessionID, int idMetaAlmacen, int idEmpresa)
        {
            ValidateSession(sessionID);
            List<MetaAlmacenSucursalItem> items = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new MetaAlmacenService(sessionID, Connection, Transaction);
                items = Service.LoadMetaAlmacenesSucursales(idMetaAlmacen, idEmpresa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return items;
        }

        /// <summary>
        /// Adds warehouse idAlmacen of sucursal idSucursal to the meta-warehouse, committing only
        /// after the service returns. On failure the handler runs and the transaction is rolled
        /// back.
        /// </summary>
        public void AddAlmacen(Guid sessionID, int idMetaAlmacen, int idSucursal, int idAlmacen)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new MetaAlmacenService(sessionID, Connection, Transaction);
                    Service.AddAlmacen(idMetaAlmacen, idSucursal, idAlmacen);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        
    }
}
