/*
 * Saves a survey document instance in one transaction. It validates the session, opens a
 * connection and transaction, lets EncuestaService store the instance and its related records,
 * then commits. On failure it rolls back, passes a BusinessException through unchanged and wraps
 * anything else with its message appended. The connection is closed in finally on every path.
 */
using System;

using Newtonsoft.Json.Linq;

using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.BPM;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue.Services;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using Miratix.Business.Analytic;
using Newtonsoft.Json;

namespace FensaLin.Custom.Geomarketing
{
    public class EncuestaFacade : Facade
    {
        public DocumentInstance SaveInstanceJsonAppEncuesta(Guid sessionID, DocumentInstance instance)
        {
            DocumentInstance inst = null;

            // Validar sesión
            ValidateSession(sessionID);

            try
            {
                // Apertura de conexión
                this.Connection = DataServices.OpenConnection();
                try
                {
                    // Apertura de transacción
                    this.Transaction = DataServices.BeginTransaction(this.Connection);

                    // Instanciar service
                    EncuestaService service = new EncuestaService(sessionID, this.Connection, this.Transaction);

                    // Guardarmos informacion de la instancia del documento
                    inst = service.SaveInstanceJsonAppEncuesta(instance);

                    // Commit de datos
                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The rollback undoes every write EncuestaService made on this transaction,
                    // including both stored procedure calls, not only the document save.
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // The original message is copied into the new text and the exception is kept as
                // inner exception.
                throw new BusinessException("Error al registrar el documento: " + ex.Message, ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return inst;
        }
    }
}
