/*
 * Exposes concept operations to callers. Each operation validates the session, opens a connection
 * for that call alone and closes it in finally. Reads use a ConceptoService without a transaction.
 * SaveImpuestos and DeleteImpuesto do their work inside a transaction that is committed on success
 * and rolled back when the inner work fails. Errors go to HandlException, so a read returns null
 * if that handler does not rethrow. Connection, Transaction and Service are inherited members that
 * each call reassigns.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Facade para el manejo de la entidad Concepto
    /// </summary>
    public class ConceptoFacade : CatalogFacade<ConceptoInfo, ConceptoService>
    {
        public DataTable LoadImpuestos(Guid sessionID, int idConcepto)
        {
            ValidateSession(sessionID);

            DataTable dt = null;
            try
            {
                // Se abre la connection
                Connection = DataServices.OpenConnection();

                ConceptoService conceptoService = new ConceptoService(sessionID, Connection);
                dt = conceptoService.LoadImpuestos(idConcepto);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Se cierra la connection
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        public void SaveImpuestos(Guid sessionID, string conceptoImpuestos)
        {
            ValidateSession(sessionID);

            try
            {
                // The outer try catches failures in opening the connection or starting the
                // transaction, which happen before there is anything to roll back.
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    // The JSON text is turned into a table inside the transaction, so malformed
                    // JSON also leads to a rollback. Each row becomes one update call; for
                    // example, an array of two objects gives two calls.
                    DataTable impuestos = JsonConvert.DeserializeObject<DataTable>(conceptoImpuestos);
                    // Unlike DeleteImpuesto, the service is stored in the inherited Service
                    // member, replacing whatever it held before.
                    Service = new ConceptoService(sessionID, Connection, Transaction);
                    Service.SaveImpuestos(impuestos);
                    // Reached only after every row has been saved; one failing row skips the
                    // commit and goes to the rollback.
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

        public void DeleteImpuesto(Guid sessionID, int idConceptoImpuesto)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    ConceptoService service = new ConceptoService(sessionID, Connection, Transaction);
                    // Removes a single concept-tax link by the link's own key, not by the concept
                    // id.
                    service.DeleteImpuesto(idConceptoImpuesto);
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

        public DataTable GetConceptos(Guid sessionID)
        {
            ValidateSession(sessionID);

            DataTable dt = null;
            try
            {
                // Se abre la connection
                Connection = DataServices.OpenConnection();

                ConceptoService conceptoService = new ConceptoService(sessionID, Connection);
                dt = conceptoService.GetConceptos();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Se cierra la connection
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        public ConceptoFacade()
            : base(new ConceptoService())
        {
        }
    }
}
