using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Fachada de licencias.
    /// </summary>
    public class LicenciaFacade : CatalogFacade<LicenciaInfo, LicenciaService>
    {
        #region Constructors

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="LicenciaFacade"></see>.
        /// </summary>
        public LicenciaFacade()
            : base(new LicenciaService())
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Cargar documentos asociados a una licencia.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        /// <param name="idLicencia">Identificador de la licencia.</param>
        /// <returns>Documentos asociados a la licencia.</returns>
        public List<Documento> LoadDocumentos(Guid sessionID, int idLicencia)
        {
            // Session validation runs before a connection is opened, so a rejected session never
            // touches the database.
            this.ValidateSession(sessionID);

            // Starts as null, so if HandlException returns instead of rethrowing, callers receive
            // null rather than an empty list.
            List<Documento> documentos = null;

            try
            {
                Connection = DataServices.OpenConnection();
                // Read-only call: the service gets the connection but no transaction.
                LicenciaService eService = new LicenciaService(sessionID, Connection);

                documentos = eService.LoadDocumentos(idLicencia);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                // Runs on success and on failure, so the connection opened above is always handed
                // back to DataServices.
                DataServices.CloseConnection(Connection);
            }

            return documentos;
        }
        /// <summary>
        /// Crear documento recibiendo un json.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        /// <param name="json">Información del documento.</param>
        /// <returns>Documento creado.</returns>
        public FileInfo CrearDocumento(Guid sessionID, string json)
        {
            this.ValidateSession(sessionID);

            // Stays null if the service call fails and HandlException returns.
            FileInfo documento = null;

            try
            {
                Connection = DataServices.OpenConnection();
                LicenciaService eService = new LicenciaService(sessionID, Connection);

                documento = eService.CrearDocumento(json);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return documento;
        }
        /// <summary>
        /// Agregar un documento.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        /// <param name="idLicencia">Identificador de la licencia.</param>
        /// <param name="idTipoDocumento">Identificador del tipo de documento.</param>
        /// <param name="documento">Documento.</param>
        public void AgregarDocumento(Guid sessionID, int idLicencia, int idTipoDocumento, FileInfo documento)
        {
            this.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                // The inner try covers only the transactional work; anything it rethrows is passed
                // to the outer handler.
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    LicenciaService eService = new LicenciaService(sessionID, Connection, Transaction);

                    eService.AgregarDocumento(idLicencia, idTipoDocumento, documento);
                    // The commit is the last step, so an exception from AgregarDocumento skips it.
                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    Transaction.Rollback();
                    throw e;
                }
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
        /// <summary>
        /// Eliminar un documento.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        /// <param name="idLicencia">Identificador de la licencia.</param>
        /// <param name="idTipoDocumento">Identificador del tipo de documento.</param>
        /// <param name="idArchivo">Identificador del archivo.</param>
        public void EliminarDocumento(Guid sessionID, int idLicencia, int idTipoDocumento, Guid idArchivo)
        {
            this.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    LicenciaService eService = new LicenciaService(sessionID, Connection, Transaction);

                    eService.EliminarDocumento(idLicencia, idTipoDocumento, idArchivo);

                    Transaction.Commit();
                }
                catch (Exception e)
                {
                    // Undoes any partial delete before the exception reaches the outer handler.
                    Transaction.Rollback();
                    throw e;
                }
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                // The connection is closed whether the transaction was committed or rolled back.
                DataServices.CloseConnection(Connection);
            }
        }

        #endregion
    }
}
