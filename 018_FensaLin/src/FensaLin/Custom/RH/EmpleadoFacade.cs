/*
 * Signs an employee in without a caller session. It opens a connection, takes the system session
 * from the server, and passes the number, date and password to the custom EmpleadoService, which
 * picks the check and wraps the result. The connection is closed in finally whether or not the
 * lookup throws.
 */
using System;
using Miratix.Business.RH;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;

using Newtonsoft.Json;

namespace FensaLin.Custom.RH
{
    public class EmpleadoFacade : Facade
    {
        public EmpleadoInfo LoginEmpleado(string numEmpleado, DateTime fecha, string contrasena)
        {
            EmpleadoInfo _EmpleadoInfo = null;
            try
            {
                Connection = DataServices.OpenConnection();

                SessionInfo sessionS = Miratix.Kernel.Server.Sessions.GetSystemSession();
                EmpleadoService empleadosS = new EmpleadoService(sessionS.SessionID, Connection, Transaction);
                _EmpleadoInfo = empleadosS.LoginEmpleado(numEmpleado, fecha, contrasena);
               
            }
            catch (Exception ex)
            {
                // If HandlException returns instead of throwing, the method returns null.
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return _EmpleadoInfo;
        }
    }
}
