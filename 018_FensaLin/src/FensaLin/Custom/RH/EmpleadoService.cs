/*
 * Checks an employee's credentials and builds the login result. A non-empty password selects a
 * lookup by number and password; otherwise the birth date is used, and the other value is ignored.
 * A match is wrapped together with this service's Session. No match raises a BusinessException
 * whose message names the check that failed.
 */
using System;
using Miratix.Business.RH;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Miratix.Kernel.Common;
using System.Data;

namespace FensaLin.Custom.RH
{
    public class EmpleadoService : Service
    {
        public EmpleadoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction) { }
        public EmpleadoService(Guid sessionID, IDbConnection connection)
            : base(sessionID, connection, null) { }
        public EmpleadoService(Guid sessionID)
            : base(sessionID, null, null) { }

        public EmpleadoInfo LoginEmpleado(string numEmpleado, DateTime fecha, string contrasena)
        {
            try
            {
                Miratix.Business.RH.EmpleadoFacade empleadoF = new Miratix.Business.RH.EmpleadoFacade();
                Miratix.Business.RH.EmpleadoInfo empleadoInfo = null;

                // Null and empty both fall to the birth-date branch: with contrasena "" and a date
                // given, only the date is checked. A single space counts as a password.
                if (contrasena != string.Empty && contrasena != null)
                {
                    empleadoInfo = empleadoF.GetEmpleadoByContrasena(Session.SessionID, numEmpleado, contrasena);
                    if (empleadoInfo != null)
                    {
                        EmpleadoInfo EmpleadoCustom = new EmpleadoInfo();
                        EmpleadoCustom.Empleado = empleadoInfo;
                        EmpleadoCustom.Session = Session;

                        return EmpleadoCustom;
                    }
                    else
                    {
                        throw new BusinessException("El número de empleado no existe o la contraseña es incorrecta, acuda a RH para modificarla");
                    }
                }
                else
                {
                    empleadoInfo = empleadoF.GetEmpleadoByFechaNac(Session.SessionID, numEmpleado, fecha);
                    if (empleadoInfo != null)
                    {
                        EmpleadoInfo EmpleadoCustom = new EmpleadoInfo();
                        EmpleadoCustom.Empleado = empleadoInfo;
                        EmpleadoCustom.Session = Session;
                        return EmpleadoCustom;
                    }
                    else
                    {
                        throw new BusinessException("El número de empleado no existe o la fecha de nacimiento es incorrecta");
                    }
                }
            }
            catch (BusinessException ex)
            {
                // Business errors, including the two not-found errors raised above, pass through
                // unwrapped so their message reaches the caller.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure, such as one from the core facade, is replaced by a generic
                // BusinessException that keeps the original as its inner exception.
                throw new BusinessException("Ocurrió un problema al consultar la información del empleado", ex);
            }
        }
    }
}
