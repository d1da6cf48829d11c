/*
 * Exposes cash register operations: lists, user access grants, Abrir and Cerrar of cuts, and a PDF
 * of a cut. Every method validates the session, opens a connection into the facade's Connection
 * property, builds a CajaService on it for that call, and closes the connection in finally.
 * InsertarAcceso, RemoverAcceso, Abrir and Cerrar run the service call in a transaction that is
 * committed on success and rolled back on error. Errors go to HandlException, and the returning
 * methods yield null if it returns without throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Reports;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Facade para el manejo de la entidad Caja: accesos de usuarios y cortes de caja
    /// </summary>
    public class CajaFacade : CatalogFacade<CajaInfo, CajaService>
    {
        /// <summary>
        /// The base class gets a CajaService with no session or connection; each method below
        /// builds its own service instead.
        /// </summary>
        public CajaFacade()
            : base(new CajaService()) { }

        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            // It starts as null, so a caught error leaves null as the return value.
            DataTable result = null;
            try
            {
                // The connection is stored on the facade rather than in a local, and the finally
                // block closes that same property.
                Connection = DataServices.OpenConnection();
                // The service is built without a transaction, so this read is not grouped with any
                // write.
                CajaService service = new CajaService(sessionID, Connection);
                result = service.LoadList(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // This runs whether the load succeeded or failed.
                DataServices.CloseConnection(Connection);
            }
            return result;
        }

        /// <summary>
        /// This differs from LoadList only in calling the service's LoadListByUser with the same
        /// idSucursal.
        /// </summary>
        public DataTable LoadListByUser(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CajaService service = new CajaService(sessionID, Connection);
                result = service.LoadListByUser(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return result;
        }

        public DataTable LoadCajasAccesos(Guid sessionID, int idCaja)
        {
            ValidateSession(sessionID);
            DataTable result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CajaService service = new CajaService(sessionID, Connection);
                result = service.LoadCajasAccesos(idCaja);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return result;
        }

        /// <summary>
        /// Lists cuts by branch; the overload below instead lists one cash register's cuts between
        /// fechaIni and fechaFin.
        /// </summary>
        public DataTable LoadCortes(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CajaService service = new CajaService(sessionID, Connection);
                result = service.LoadCortes(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return result;
        }

        public DataTable LoadCortes(Guid sessionID, int idCaja, DateTime fechaIni, DateTime fechaFin)
        {
            ValidateSession(sessionID);
            DataTable result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CajaService service = new CajaService(sessionID, Connection);
                result = service.LoadCortes(idCaja, fechaIni, fechaFin);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return result;
        }

        public void InsertarAcceso(Guid sessionID, int idCaja, int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                // The outer catch handles a failure while opening the connection and anything
                // HandlException throws from the inner catch.
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    // The service receives the transaction so that its commands run inside it.
                    CajaService service = new CajaService(sessionID, Connection, Transaction);
                    service.InsertarAcceso(idCaja, idUsuario);
                    // The commit happens only after the service call returns; if that call throws,
                    // control goes to Rollback instead.
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback runs before HandlException, so the work is undone before the error
                    // is handled.
                    Transaction.Rollback();
                    HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Closing in finally covers success, rollback and errors raised while opening the
                // connection.
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Follows the same connection, transaction and error pattern as InsertarAcceso, calling
        /// the service's RemoverAcceso.
        /// </summary>
        public void RemoverAcceso(Guid sessionID, int idCaja, int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    CajaService service = new CajaService(sessionID, Connection, Transaction);
                    service.RemoverAcceso(idCaja, idUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    HandlException(ex);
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

        /// <summary>
        /// Same transaction pattern; the service receives the cash register, cashier and shift ids.
        /// </summary>
        public void Abrir(Guid sessionID, int idCaja, int idCajero, int idTurno)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    CajaService service = new CajaService(sessionID, Connection, Transaction);
                    service.Abrir(idCaja, idCajero, idTurno);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    HandlException(ex);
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

        /// <summary>
        /// Same transaction pattern; here a cut is identified by a Guid, while GenerarPdfCorte
        /// takes the id as a string.
        /// </summary>
        public void Cerrar(Guid sessionID, Guid idCorte)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    CajaService service = new CajaService(sessionID, Connection, Transaction);
                    service.Cerrar(idCorte);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    HandlException(ex);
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

        /// <summary>
        /// PDF del corte: el informe de Reporting Services cuya ruta está en la configuración
        /// Configuracion/Credito/Cortes:Reporte, con el parámetro IdCorte.
        /// </summary>
        public FileLink GenerarPdfCorte(Guid sessionID, string idCorte)
        {
            ValidateSession(sessionID);
            FileLink result = null;
            try
            {
                // The connection serves the report and file services, and no transaction is begun
                // here.
                Connection = DataServices.OpenConnection();
                ReporteInfo reporte = new ReporteInfo();
                reporte.Path = Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Credito/Cortes", "Reporte");
                reporte.Format = "PDF";
                ParametroInfo parametro = new ParametroInfo();
                parametro.Name = "IdCorte";
                // The report receives idCorte as the single value of its IdCorte parameter.
                parametro.Values = new List<string>() { idCorte };
                reporte.Parametros.Add(parametro);
                reporte = new ReportService(sessionID, Connection).LoadReporte(reporte);

                TemporaryFileInfo temporaryFile = new TemporaryFileInfo();
                // Convert.FromBase64String throws FormatException if Content is not valid Base64,
                // and the catch below passes that to HandlException.
                temporaryFile.Content = Convert.FromBase64String(reporte.Content);
                temporaryFile.ContentType = "pdf";
                temporaryFile.Extension = "pdf";
                // The link below uses FileUri from the saved file returned by Save, not from the
                // temporary object.
                TemporaryFileInfo file = new FileService(sessionID, Connection).Save(temporaryFile);

                result = new FileLink();
                // For example, an idCorte of "abc" gives the file name Corte-abc.pdf.
                result.FileName = "Corte-" + idCorte + ".pdf";
                result.Uri = file.FileUri;
                result.ContentType = "application/pdf";
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            // This stays null if any step failed and HandlException returned without throwing.
            return result;
        }
    }
}
