/*
 * Exposes vacation-period lookup and generation to callers that hold only a session ID. Each
 * method validates the session, opens a connection, creates a PeriodoVacacionalService on that
 * connection and base.Transaction, and delegates to it. Errors go to HandlException, and the
 * connection is closed in finally whether or not the call succeeded. When HandlException returns
 * instead of throwing, the caller receives the empty object or list created before the try.
 */
using System;
using Miratix.Kernel;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using Miratix.Business.RH.Tiempo;
using System.Collections.Generic;

namespace Miratix.Business.RH.Tiempo
{
    public class PeriodoVacacionalFacade : Facade
    {
        /// <summary>
        /// Returns the vacation period for the employee and vacation range, as produced by the
        /// service.
        /// </summary>
        public PeriodoVacacionalInfo Obtener(Guid sessionID, int IdEmpleado, int IdRangoVacacional)
        {
            base.ValidateSession(sessionID);
            PeriodoVacacionalInfo info = new PeriodoVacacionalInfo();

            try
            {
                base.Connection = DataServices.OpenConnection();
                var srv = new PeriodoVacacionalService(sessionID, base.Connection, base.Transaction);
                info = srv.Obtener(IdEmpleado, IdRangoVacacional);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(base.Connection);
            }
            return info;
        }

        /// <summary>
        /// Generates the vacation periods for the employee between the two dates. Regenerar and
        /// Manual are passed to the service unchanged.
        /// </summary>
        public List<PeriodoVacacionalInfo> Generar(Guid sessionID, int IdEmpleado, DateTime FechaIni, DateTime FechaFin, bool Regenerar, bool Manual)
        {
            base.ValidateSession(sessionID);
            List<PeriodoVacacionalInfo> info = new List<PeriodoVacacionalInfo>();

            try
            {
                base.Connection = DataServices.OpenConnection();
                var srv = new PeriodoVacacionalService(sessionID, base.Connection, base.Transaction);
                info = srv.Generar(IdEmpleado, FechaIni, FechaFin, Regenerar, Manual);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(base.Connection);
            }
            return info;
        }

        /// <summary>
        /// Generates the single vacation period for the employee and the given vacation range,
        /// passing Regenerar and Manual through.
        /// </summary>
        public PeriodoVacacionalInfo Generar(Guid sessionID, int IdEmpleado, int IdRangoVacacional, bool Regenerar, bool Manual)
        {
            base.ValidateSession(sessionID);
            PeriodoVacacionalInfo info = new PeriodoVacacionalInfo();

            try
            {
                base.Connection = DataServices.OpenConnection();
                var srv = new PeriodoVacacionalService(sessionID, base.Connection, base.Transaction);
                info = srv.Generar(IdEmpleado, IdRangoVacacional, Regenerar, Manual);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(base.Connection);
            }
            return info;
        }
    }
}
