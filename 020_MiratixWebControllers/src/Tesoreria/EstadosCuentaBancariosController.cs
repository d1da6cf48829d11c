/*
 * Bank statement endpoints under api/tesoreria/estados-cuenta-bancarios, built on
 * DocumentController with a new EstadoCuentaBancarioFacade. Beyond the document operations, the
 * class can queue a statement file for transpiling, report a transpiler job's status by idLote,
 * reconcile income rows, and render a PDF. Reconciliation comes in three forms: a synchronous
 * list, an async task handle, and a bulk save of reconciled items. Every action forwards SessionID
 * and catches exceptions into HandleException, then returns 0, null, false or an empty list.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Tesoreria;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Queue;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Tesoreria
{
    [Route("api/tesoreria/estados-cuenta-bancarios")]
    public class EstadosCuentaBancariosController: DocumentController<EstadoCuentaBancarioInfo,EstadoCuentaBancarioDetail,EstadoCuentaBancarioService,EstadoCuentaBancarioFacade>
    {
        public EstadosCuentaBancariosController() : 
            base(new EstadoCuentaBancarioFacade()) { }

        [Route("encolar-transpiler")]
        [HttpPost]
        public int EncolarTranspiler([FromBody]EstadoCuentaBancarioFormato info)
        {
            // Keeps 0 as the value returned when queuing fails.
            int respuesta = 0;

            try
            {
                // Queuing and bulk reconciliation use fresh facade instances, while the other
                // actions use the inherited Facade.
                EstadoCuentaBancarioFacade obj = new EstadoCuentaBancarioFacade();
                respuesta = obj.EncolarTranspiler(SessionID, info);
                return respuesta;
            }
            catch (System.Exception e)
            {
                HandleException(e);
                return respuesta;
            }
        }

        [Route("transpiler-status")]
        [HttpPost]
        public Job TranspilerStatus(int idLote)
        {
            try
            {
                // Looks up the queued job for the batch id; null comes back if the lookup throws.
                var job = Facade.jobTranspilerStatus(SessionID, idLote);
                return job;
            }
            catch (System.Exception e)
            {
                HandleException(e);
                return null;
            }
        }

        [Route("conciliar-ingresos-set")]
        [HttpPost]
        public bool ConciliarIngresosSet([FromBody]List<EstadoCuentaBancarioConciliarItem> conciliado)
        {
            try
            {
                var obj = new EstadoCuentaBancarioFacade();
                // Saves every posted reconciliation item in a single facade call. True means the
                // call returned without throwing, and false means an exception was handled.
                obj.ConciliarDetalle(SessionID, conciliado);
                return true;
            }
            catch (System.Exception e)
            {
                HandleException(e);
                return false;
            }
        }

        [Route("conciliar-ingresos")]
        [HttpGet]
        public List<EstadoCuentaBancarioConciliarItem> ConciliarIngresos(string idEstadoCuenta, string origen, string cuenta)
        {
            // Pre-filled with an empty list, so a failure returns an empty result rather than
            // null.
            var item = new List<EstadoCuentaBancarioConciliarItem>();
            try
            {
                item = Facade.ConciliarIngresos(SessionID, idEstadoCuenta, origen, cuenta);

                return item;
            }
            catch (System.Exception e)
            {
                HandleException(e);
                return item;
            }
        }

        [Route("get-async-conciliar-ingresos")]
        [HttpGet]
        public AsyncTaskInfo AsyncGetConciliarIngresos(string idEstadoCuenta, string origen, string cuenta)
        {
            try
            {
                var obj = new EstadoCuentaBancarioFacade();
                // Takes the same three filters as conciliar-ingresos but returns an AsyncTaskInfo
                // handle instead of the rows themselves.
                AsyncTaskInfo item = obj.GetAsyncConciliarIngresos(SessionID, idEstadoCuenta, origen, cuenta);
                return item;
            }
            catch (System.Exception e)
            {
                // This overload also passes a fixed message along with the exception.
                HandleException("Error al obtener datos a conciliar",e);
                return null;
            }
        }

        [Route("to-pdf")]
        [HttpPost]
        public byte[] ToPdf(string idEstadoCuenta, decimal saldoEmpresa, decimal saldoEstadoCuentaBancario)
        {
            try
            {
                // Both balances are passed unchanged to the facade, which builds the PDF bytes;
                // null is returned on failure.
                byte[] file = Facade.ToPdf(SessionID, idEstadoCuenta, saldoEmpresa, saldoEstadoCuentaBancario);

                return file;
            }
            catch (System.Exception e)
            {
                HandleException(e);
                return null;
            }
        }
    }
}
