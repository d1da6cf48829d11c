/*
 * Exposes the vacation range calculation: it validates the session, opens the default connection,
 * asks SolicitudVacacionalService for the ranges and closes the connection in finally. No
 * transaction is begun, and the list starts empty, so the method returns a non-null list whenever
 * it reaches its return.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;
using Microsoft.Reporting.WebForms;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    public class SolicitudVacacionalFacade : DocumentFacade<SolicitudVacacionalInfo, SolicitudVacacionalDetail, SolicitudVacacionalService>
    {
        public SolicitudVacacionalFacade() : base(new SolicitudVacacionalService()) { }

        public List<SolicitudVacacionalDetail> CalcularRangoVacacional(Guid sessionID,int IdEmpleado, DateTime FechaIni, DateTime FechaFin, int IdSucursal, bool Regenerar,bool Manual)
        {
            ValidateSession(sessionID);
            List<SolicitudVacacionalDetail> rangosVacacionales = new List<SolicitudVacacionalDetail>();
            try
            {
                Connection = DataServices.OpenConnection();
                SolicitudVacacionalService Service = new SolicitudVacacionalService(sessionID, Connection, Transaction);
                // The dates, sucursal and the Regenerar and Manual flags go to the service
                // unchanged, and the service alone decides how they shape the ranges.
                rangosVacacionales = Service.CalcularRangoVacacional(IdEmpleado, FechaIni, FechaFin, IdSucursal, Regenerar,Manual);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return rangosVacacionales;
        }
    }
}
