/*
 * Exposes reception operations. Deserialize hands JSON to the service on the facade's current
 * connection. SaveAndActive saves, activates and applies a reception in one transaction, then
 * reloads it. GenerarPdf builds a PDF link on a plain connection.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using Miratix.Data;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Compras
{
    public class RecepcionFacade : DocumentFacade<RecepcionInfo, RecepcionDetail,
        RecepcionService>
    {
        public RecepcionFacade()
            : base(new RecepcionService())
        {
        }

        /// <summary>
        /// Deserialize validates no session and opens no connection; it uses whatever Connection
        /// and Transaction the facade holds.
        /// </summary>
        public RecepcionInfo Deserialize(Guid sessionID, JObject recepcionJson)
        {
            RecepcionService service = new RecepcionService(sessionID, Connection, Transaction);
            RecepcionInfo recepcion = service.Deserialize(recepcionJson);
            return recepcion;
        }

        #region Funciones directas

        public RecepcionInfo SaveAndActive(Guid sessionID, RecepcionInfo Recepcion)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);

                    RecepcionService Service = new RecepcionService(sessionID, Connection, Transaction);
                    // Activate and NextStep use the Identity of the object that Update returns, so
                    // the save must come first.
                    Recepcion = Service.Update(Recepcion);
                    Service.Activate(Recepcion.Identity);
                    Service.NextStep(Recepcion.Identity, "APPLY");

                    // Reloading with GetDetail inside the transaction returns the reception as
                    // stored after the apply step, not the object that was sent in.
                    Recepcion = Service.GetDetail(Recepcion.Identity);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any exception rolls back the save, the activation and the apply together, so
                    // none of them persists alone.
                    DataServices.RollbackTransaction(Transaction);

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

            // If HandlException returns, the caller gets the Recepcion it passed in, or the saved
            // object if the failure came after Update.
            return Recepcion;
        }

        #endregion


        // Metodo para generar el pdf de la Recepcion
        public FileLink GenerarPdf(Guid sessionID, string idRecepcion)
        {

            ValidateSession(sessionID);
            FileLink file = null;

            try
            {
                Connection = DataServices.OpenConnection();
                RecepcionService service = new RecepcionService(sessionID, Connection);
                file = service.GenerarPdf(idRecepcion);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return file;
        }
        
    }
  }
