/*
 * Public entry points that check the session, open a connection, run one TranspilerService
 * operation on it and close the connection in a finally block. Each call stores the new connection
 * in the facade's Connection property and passes the facade's Transaction along. Exceptions go to
 * HandlException; if that returns without throwing, LoadCbo and GetLastHist return null.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.Translator
{
    /// <summary>Clase fachada para la gestión de transpiladores</summary>
    public class TranspilerFacade : CatalogFacade<TranspilerInfo, TranspilerService>
    {
        #region Constructores
        /// <summary>Constructor de la clase</summary>
        public TranspilerFacade() : base(new TranspilerService()) { }
        #endregion

        #region Cargar combo
        /// <summary>Permite la carga de información para combos</summary>
        public DataTable LoadCbo(Guid sessionD)
        {
            // The session is checked before any connection is opened, so a failed check touches no
            // database resource.
            ValidateSession(sessionD);

            DataTable dataTable = null;
            try
            {
                // The open connection is kept in the facade's Connection so the finally block can
                // close it.
                Connection = DataServices.OpenConnection();
                TranspilerService service = new TranspilerService(sessionD, Connection, Transaction);
                dataTable = service.LoadCbo();
            }
            catch (Exception ex)
            {
                // If HandlException returns instead of throwing, dataTable stays null and null is
                // returned.
                HandlException(ex);
            }
            finally
            {
                // Runs on success and failure alike.
                DataServices.CloseConnection(Connection);
            }

            return dataTable;
        }
        #endregion

        #region Transpilar
        /// <summary>Ejecuta la transpilación basada en la información de entrada</summary>
        public void Transpiler(Guid sessionID, TranspilerInfo transpiler)
        {
            // The same session id is passed to the service for its nested lookups.
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                var service = new TranspilerService(sessionID, Connection, Transaction);
                // The info object is changed in place, including dates and datasets, so the caller
                // sees the run's results on it.
                service.Transpiler(transpiler);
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
        #endregion

        #region Historico
        /// <summary>Obtiene el último registro del histórico</summary>
        public TranspilerHistItem GetLastHist(Guid sessionID, string referencia)
        {
            ValidateSession(sessionID);

            TranspilerHistItem item = null;

            try
            {
                Connection = DataServices.OpenConnection();
                var service = new TranspilerService(sessionID, Connection, Transaction);
                // The result is null when no history row matches the reference.
                item = service.GetLastHist(referencia);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return item;
        }
        #endregion
    }
}
