/*
 * Exposes HTTP endpoints over ADAMFacade that read the ADAM payroll catalogues and import pólizas.
 * Every action builds a new ADAMFacade, passes the controller's SessionID along with the request
 * values, and returns the facade's result unchanged. The parameters narrow step by step: tipo de
 * nómina needs a clase de nómina, años need compania and tipoNomina, periodos add the year, and
 * cuentas faltantes take all of these plus a periodo. Failures go to HandleException with a
 * Spanish message, and if that call returns, the action returns its default value.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/adam")]
    public class AdamController : BaseController
    {
        [HttpGet, Route("load-compania")]
        public DataTable LoadCompania(int idEmpresaAdam)
        {
            // Stays null unless the facade call completes. After a caught failure the client
            // therefore gets null, provided HandleException does not rethrow; the other read
            // actions follow the same pattern.
            DataTable response = null;
            try
            {
                ADAMFacade adamFacade = new ADAMFacade();
                response = adamFacade.LoadCompaniasAdam(SessionID, idEmpresaAdam);
            }
            catch (Exception ex)
            {
                base.HandleException("Error al cargar las compañías de Adam", ex);
            }
            return response;
        }

        [HttpGet, Route("load-clase-nomina")]
        public DataTable LoadClaseNomina(int idEmpresaAdam)
        {
            DataTable response = null;
            try
            {
                ADAMFacade adamFacade = new ADAMFacade();
                response = adamFacade.LoadClaseNominaAdam(SessionID, idEmpresaAdam);
            }
            catch (Exception ex)
            {
                base.HandleException("Error al cargar las clases de nómina", ex);
            }
            return response;
        }

        [HttpGet, Route("load-tipo-nomina")]
        public DataTable LoadTipoNomina(int idEmpresaAdam, string claseNomina)
        {
            DataTable response = null;
            try
            {
                ADAMFacade adamFacade = new ADAMFacade();
                response = adamFacade.LoadTipoNominaAdam(SessionID, idEmpresaAdam, claseNomina);
            }
            catch (Exception ex)
            {
                base.HandleException("Error al cargar los tipos de nómina", ex);
            }
            return response;
        }

        [HttpGet, Route("load-anio")]
        public DataTable LoadAnio(int idEmpresaAdam, string compania, string tipoNomina)
        {
            DataTable response = null;
            try
            {
                ADAMFacade adamFacade = new ADAMFacade();
                response = adamFacade.LoadAnios(SessionID, idEmpresaAdam, compania, tipoNomina);
            }
            catch (Exception ex)
            {
                base.HandleException("Error al cargar los años", ex);
            }
            return response;
        }

        [HttpGet, Route("load-periodo")]
        public DataTable LoadPeriodo(int idEmpresaAdam, string compania, string tipoNomina, int anio)
        {
            DataTable response = null;
            try
            {
                ADAMFacade adamFacade = new ADAMFacade();
                response = adamFacade.LoadPeriodos(SessionID, idEmpresaAdam, compania, tipoNomina, anio);
            }
            catch (Exception ex)
            {
                base.HandleException("Error al cargar los periodos", ex);
            }
            return response;
        }

       
        /// <summary>
        /// The liquidation number and póliza type are bound from the query or route values, and the
        /// AdamNominaInfo is bound from the JSON body. Returns true only when ImportarPolizas
        /// finishes without throwing, and false after a caught exception.
        /// </summary>
        [HttpPost, Route("interfas-poliza-adam")]
        public bool InterfasPolizaAdam(int numero_liquidacion, string tipoPoliza, [FromBody]AdamNominaInfo adamNomina)
        {
            try
            {
                ADAMFacade _adamFacadeRH = new ADAMFacade();
                _adamFacadeRH.ImportarPolizas(SessionID, numero_liquidacion, tipoPoliza, adamNomina);
                return true;
            }
            catch (Exception ex)
            {
                base.HandleException("Error al guardar documento del equipo", ex);
                return false;
            }
        }

        [HttpGet, Route("load-cuentas-faltantes")]
        public List<CuentaFaltanteADAM> LoadCuentasFaltantes(int idEmpresaAdam, string compania, string claseNomina, string tipoNomina, int anio, int periodo)
        {
            List<CuentaFaltanteADAM> response = null;
            try
            {
                ADAMFacade adamFacade = new ADAMFacade();
                // The year reaches the facade as text, so anio 5 becomes "5". The last two
                // arguments are the fixed strings "0" and "N", so callers cannot vary them through
                // this endpoint.
                response = adamFacade.CuentasFaltantes(SessionID, idEmpresaAdam, compania, claseNomina, tipoNomina, anio.ToString(), periodo, 0.ToString(), "N");
            }
            catch (Exception ex)
            {
                base.HandleException("Error al cargar las cuentas faltantes", ex);
            }
            return response;
        }
    }
}
