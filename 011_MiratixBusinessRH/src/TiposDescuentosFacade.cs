/*
 * Catalog facade for discount types. It adds a keyword search by type and branch, and a read of
 * one employee's discount data for a branch. Both methods check the session, open a connection,
 * call the service and close the connection in finally.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Data;

namespace Miratix.Business.RH
{
    public class TiposDescuentosFacade : CatalogFacade<TiposDescuentosInfo, TiposDescuentosService> {
        public TiposDescuentosFacade()
            : base(new TiposDescuentosService())
        {

        }

        #region "Methods"
        public List<TiposDescuentoItem> BuscarTiposDescuentos(Guid sessionID, String tipo, Int32 idBranch, String keyWord) {
            this.ValidateSession(sessionID);

            List<TiposDescuentoItem> result = null;

            try {
                this.Connection = DataServices.OpenConnection();

                TiposDescuentosService service = new TiposDescuentosService(sessionID, this.Connection);

                // A null tipo becomes an empty string before reaching the service; keyWord is
                // passed through unchanged, even when null.
                if(tipo == null)
                    tipo = "";

                // The service's argument order differs from this method's, with keyWord before
                // idBranch.
                result = service.BuscarTipoDescuento(tipo, keyWord, idBranch);
            }
            catch (Exception ex) {
                this.HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        public DataTable InfoDescuentosEmpleadoADAM(Guid sessioID, Int32 idEmpleado, Int32 idSucursal)
        {
            this.ValidateSession(sessioID);

            DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                // This read runs inside a transaction that is committed once the service returns.
                // The connection is closed in finally either way.
                this.Transaction = this.Connection.BeginTransaction();

                TiposDescuentosService service = new TiposDescuentosService(sessioID, this.Connection, this.Transaction);

                result = service.InfoDescuentosEmpleadoADAM(idEmpleado, idSucursal);

                this.Transaction.Commit();
            }
            catch (System.Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }
        #endregion

    }
}
