/*
 * Serves the cédula de finiquito catalogue. The CatalogController base gets one
 * CedulaFiniquitoFacade for its generic catalogue actions, while each extra action here creates
 * its own CedulaFiniquitoFacade and forwards base.SessionID with the request values. Data actions
 * return the facade's object, document actions return the facade's byte array, and GetTaskComision
 * returns an AsyncTaskInfo. Every action catches exceptions, passes them to HandleException with a
 * Spanish message, and falls through to null or 0.0M if that call returns.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/cedulasfiniquitos")]
    public class CedulasFiniquitosController: CatalogController<CedulaFiniquitoFacade, CedulaFiniquitoService, CedulaFiniquitoInfo>
    {
        /// <summary>
        /// The base catalogue actions use this facade instance. None of the actions below read it.
        /// </summary>
        public CedulasFiniquitosController() :base(new CedulaFiniquitoFacade()) { }

        /// <summary>
        /// The calcualr flag is forwarded unchanged. This action adds no logic of its own, so the
        /// flag's effect lies entirely in the facade's LoadIngresoInformacion.
        /// </summary>
        [HttpGet, Route("load-ingreso-informacion")]
        public CedulaFiniquitoInfo LoadIngresoInformacion(int idEmpleado, bool calcualr)
        {
            try
            {
                CedulaFiniquitoFacade _facade = new CedulaFiniquitoFacade();
                var response = _facade.LoadIngresoInformacion(base.SessionID, idEmpleado, calcualr);
                return response;
            }
            catch (Exception ex)
            {
                base.HandleException("Ocurrió un problema al cargar la información de la cedula", ex);
            }
            // Reached only when HandleException returns after a failure, so the client receives
            // null instead of a cédula.
            return null;
        }

        [HttpGet, Route("load-rescisiones")]
        public List<RescisionLaboral> LoadRescisiones()
        {
            try
            {
                CedulaFiniquitoFacade _facade = new CedulaFiniquitoFacade();
                var response = _facade.LoadRescisiones(base.SessionID);
                return response;
            }
            catch (Exception ex)
            {
                base.HandleException("Ocurrió un problema al cargar la información de la cedula", ex);
            }
            return null;
        }

        /// <summary>
        /// idCompania and importe go to the facade unchanged. This action checks neither range nor
        /// rounding on the amount, so zero or negative values arrive exactly as sent.
        /// </summary>
        [HttpGet, Route("get-tarifa-provicional")]
        public TarifaPagoProvicional GetTarifaPagoProvicional(int idCompania, decimal importe)
        {
            try
            {
                CedulaFiniquitoFacade _facade = new CedulaFiniquitoFacade();
                var response = _facade.GetTarifaPagoProvicional(base.SessionID, idCompania, importe);
                return response;
            }
            catch (Exception ex)
            {
                base.HandleException("Ocurrió un problema al cargar la tarifa provicional", ex);
            }
            return null;
        }

        [HttpGet, Route("get-subsidio-empleo")]
        public SubsidioEmpleo GetSubsidioEmpleo(int idCompania, decimal importe)
        {
            try
            {
                CedulaFiniquitoFacade _facade = new CedulaFiniquitoFacade();
                var response = _facade.GetSubsidioEmpleo(base.SessionID, idCompania, importe);
                return response;
            }
            catch (Exception ex)
            {
                base.HandleException("Ocurrió un problema al cargar la tarifa provicional", ex);
            }
            return null;
        }

        /// <summary>
        /// The facade's byte array is returned directly as the result and is serialized by the
        /// response formatter; the JSON formatter writes a byte array as a Base64 string. The
        /// result is null after a caught failure.
        /// </summary>
        [HttpGet, Route("generar-cedula-finiquito")]
        public byte[] GenerarCedulaFiniquito(int idCedulaFiniquito)
        {
            try
            {
                CedulaFiniquitoFacade _facade = new CedulaFiniquitoFacade();
                var response = _facade.GenerarCedulaFiniquito(base.SessionID, idCedulaFiniquito);
                return response;
            }
            catch (Exception ex)
            {
                base.HandleException("Ocurrió un problema al generar la cédula de finquito", ex);
            }
            return null;
        }

        [HttpGet, Route("load-cedula-finiquito-adeudo")]
        public byte[] LoadCedulaFiniquitoAdeudo(int idEmpleado)
        {
            try
            {
                CedulaFiniquitoFacade _facade = new CedulaFiniquitoFacade();
                var response = _facade.LoadCedulaFiniquitoAdeudo(base.SessionID, idEmpleado);
                return response;
            }
            catch (Exception ex)
            {
                base.HandleException("Ocurrió un problema al generar la cédula de finquito", ex);
            }
            return null;
        }

        /// <summary>
        /// empleado is a string here, unlike the integer IDs in the other actions. The date range
        /// is forwarded without checking that fechaIni comes before fechaFin.
        /// </summary>
        [HttpGet, Route("load-kardex-asistencia")]
        public byte[] LoadKardexAsistencia(string empleado, DateTime fechaIni, DateTime fechaFin)
        {
            try
            {
                CedulaFiniquitoFacade _facade = new CedulaFiniquitoFacade();
                var response = _facade.LoadKardexAsistencia(base.SessionID, empleado, fechaIni, fechaFin);
                return response;
            }
            catch (Exception ex)
            {
                base.HandleException("Ocurrió un problema al generar el Kardex de asistencia", ex);
            }
            return null;
        }

        /// <summary>
        /// Looks up an AsyncTaskInfo by idTask through the facade. This action does not start any
        /// work itself.
        /// </summary>
        [HttpGet, Route("get-task-comision")]
        public AsyncTaskInfo GetTaskComision(int idTask)
        {
            try
            {
                CedulaFiniquitoFacade _facade = new CedulaFiniquitoFacade();
                var response = _facade.GetTaskComision(base.SessionID, idTask);
                return response;
            }
            catch (Exception ex)
            {
                base.HandleException("Ocurrió un problema al consultar la comsión del empleado", ex);
            }
            return null;
        }

        /// <summary>
        /// A separate POST route for saving a cédula. It calls the facade's Update with the body
        /// and returns the object the facade hands back, or null after a caught failure.
        /// </summary>
        [HttpPost, Route("update-cedula")]
        public CedulaFiniquitoInfo UpdateCedula([FromBody] CedulaFiniquitoInfo catalogInfo)
        {
            try
            {
                CedulaFiniquitoFacade _facade = new CedulaFiniquitoFacade();
                var response = _facade.Update(SessionID, catalogInfo);
                return response;
            }
            catch (Exception ex)
            {
                base.HandleException("Ocurrió un problema al acualizar la cédula", ex);
            }
            return null;
        }

        /// <summary>
        /// The lookup uses the controller's SessionID together with compania, numEmpleado and
        /// fechaBaja.
        /// </summary>
        [HttpGet, Route("get-adeudo-empleado")]
        public decimal LoadAdedudosEmpleado(Guid sessionID, string compania, string numEmpleado, DateTime fechaBaja)
        {
            try
            {
                CedulaFiniquitoFacade _cedulaFacade = new CedulaFiniquitoFacade();
                var response = _cedulaFacade.LoadAdedudosEmpleado(SessionID, compania, numEmpleado, fechaBaja);
                return response;
            }
            catch (Exception ex)
            {
                base.HandleException("Error al consultar el adeudo del empleado", ex);
            }
            // After a caught failure the action returns 0.0M, which is the same value a zero
            // balance would produce.
            return 0.0M;
        }
    }
}
