/*
 * Session-checked entry points for three report tasks. Each opens a connection and transaction,
 * delegates to ReporteService and commits on success. The tasks are recoloring the cells of a
 * table result, reading working days through a separately named connection, and saving route
 * statistics for a date. A BusinessException passes through unchanged, and any other exception is
 * wrapped with a message specific to the method. The connection is closed in finally.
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
    public class ReporteFacade : Facade
    {
        /// <summary>
        /// The task's Result must hold a serialized table. The object returned is the same
        /// AsyncTaskInfo that was passed in, with Result rewritten by the service.
        /// </summary>
        public AsyncTaskInfo CustomizedCellsTableInfo(Guid sessionID, AsyncTaskInfo table, int IdReportTabla)
        {
            AsyncTaskInfo tskinfo = null;
            ValidateSession(sessionID);

            try
            {
                // Apertura de conexión
                Connection = DataServices.OpenConnection();
                try
                {
                    // Apertura de transacción
                    Transaction = DataServices.BeginTransaction(Connection);

                    // Instanciar service
                    ReporteService service = new ReporteService(sessionID, Connection, Transaction);
                    tskinfo = service.CustomizedCellsTableInfo(table, IdReportTabla);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar TableInfo: " + ex.Message, ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tskinfo;
        }

        /// <summary>
        /// Unlike the other two methods, this one opens a named connection rather than the default
        /// one. It returns the working-days table as JSON text.
        /// </summary>
        public string getDiasHabiles(Guid sessionID)
        {
            string listDates = "";
            ValidateSession(sessionID);
            try
            {
                // Apertura de conexión
                Connection = DataServices.OpenConnection("DorrivanZalteza");
                try
                {
                    // Apertura de transacción
                    Transaction = DataServices.BeginTransaction(Connection);

                    // Instanciar service
                    ReporteService service = new ReporteService(sessionID, Connection, Transaction);
                    listDates = service.getDiasHabiles();
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            { 
                throw new BusinessException("Error al obtener fechas: " + ex.Message, ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return listDates;
        }

        /// <summary>
        /// Fecha must be yyyyMMdd text, since the service parses it exactly. The method returns
        /// true when the procedure ran; every failure ends in an exception, so it never returns
        /// false.
        /// </summary>
        public bool saveReporteEstadisticas(Guid sessionID, int IdRuta, string Fecha)
        {
            bool guardado = false;
            ValidateSession(sessionID);

            try
            {
                // Apertura de conexión
                Connection = DataServices.OpenConnection();
                try
                {
                    // Apertura de transacción
                    Transaction = DataServices.BeginTransaction(Connection);

                    // Instanciar service
                    ReporteService service = new ReporteService(sessionID, Connection, Transaction);
                    guardado = service.saveReporteEstadisticas(IdRuta, Fecha);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar la informacion: " + ex.Message, ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return guardado;
        }
    }
}
