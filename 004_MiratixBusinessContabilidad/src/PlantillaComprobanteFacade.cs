/*
 * Facade for PlantillaComprobanteInfo entries that adds a file download. Unlike the plain list
 * readers, the download runs inside a transaction on its own connection. The transaction is
 * committed on success or rolled back and rethrown, so HandlException sees the error. The
 * connection is closed in finally.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{ 
    public class PlantillaComprobanteFacade : CatalogFacade<PlantillaComprobanteInfo, PlantillaComprobanteService>
    {
        public PlantillaComprobanteFacade() : base(new PlantillaComprobanteService()) { }

        public FileInfo DownloadFile(Guid sessionID, int idPlantillaComprobante)
        {
            ValidateSession(sessionID);
            FileInfo result = null;

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    // The service shares this transaction, so whatever the download writes or
                    // locks is committed together.
                    Transaction = Connection.BeginTransaction();
                    Service = new PlantillaComprobanteService(sessionID, Connection, Transaction);
                    result = Service.DownloadFile(idPlantillaComprobante);

                    // Committed only after the file has been loaded, so a failed load leaves
                    // nothing committed.
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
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

            // Null when the download failed and HandlException absorbed the error.
            return result;
        }
    }
}
