/*
 * Loads an employee attendance list as a DataTable for one code and date range. Each call opens
 * its own data connection, builds a session-bound ConsultaAsistenciaEmpleado service on it, and
 * closes the connection afterwards.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Business.RH.Catalogos.Models;
using Miratix.Business.RH.Catalogos.Services;

namespace Miratix.Business.RH.Catalogos.Facades
{
    public class ConsultaAsistenciaEmpleadoFacade : CatalogFacade<ConsultaAsistenciaEmpleadoInfo, ConsultaAsistenciaEmpleado>
    {
        public ConsultaAsistenciaEmpleadoFacade()
            : base(new ConsultaAsistenciaEmpleado())
        {
        }

        public DataTable LoadList(Guid sessionID, string codigo, DateTime FechaInicial, DateTime FechaFinal)
        {
            // The session is checked before any connection is opened, so an invalid session never
            // reaches the database.
            ValidateSession(sessionID);
            DataTable list = null;
            try
            {
                Connection = Data.DataServices.OpenConnection();
                Service = new ConsultaAsistenciaEmpleado(sessionID, Connection);
                list = Service.LoadList(codigo,  FechaInicial,  FechaFinal);
            }
            catch (Exception ex)
            {
                // If HandlException returns without throwing, list is still null and null is
                // returned.
                HandlException(ex);
            }
            finally
            {
                Data.DataServices.CloseConnection(Connection);
            }

            return list;
        }
    }
}
