/*
 * Provides company catalog endpoints plus the fiscal years and periods of a company: tax regimes,
 * the current period, year and period lists, creating a fiscal year, and opening or closing years
 * and periods. Each action forwards SessionID and an id to EmpresaFacade. The list actions start
 * from an empty DataTable so failures return no rows, while the regimes action returns null. The
 * create, open and close actions return nothing, so any failure is handled only by
 * HandleException.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Web.Controllers.Contabilidad {
    
    [Route("api/contabilidad/empresas")]
    public class EmpresasController : CatalogController<EmpresaFacade, EmpresaService, EmpresaInfo> {

        public EmpresasController() : base(new EmpresaFacade()) {

        }

        [HttpGet()]
        [Route("load-regimenes-fiscales")]
        public List<RegimenFiscal> LoadRegimenesFiscales(int IdEmpresa) {
            try {
                // Returns null on failure, unlike the DataTable actions in this controller, which
                // return an empty table.
                List<RegimenFiscal> regimenFiscales = Facade.LoadRegimenesFiscales(SessionID, IdEmpresa);
                return regimenFiscales;
            } catch (Exception ex) {
                this.HandleException("Mensaje de error", ex);
                return null;
            }
        }

        [HttpGet()]
        [Route("get-periodo-actual")]
        public DataTable getPeriodoActual(int IdEmpresa) {
            DataTable dataTable = new DataTable();
            try {
                EmpresaFacade empresaFacade = new EmpresaFacade();
                // Uses a new EmpresaFacade instead of the inherited Facade, and cerrar-periodo
                // does the same.
                dataTable = empresaFacade.getPeriodoActual(this.SessionID, IdEmpresa);
            } catch (Exception ex) {
                this.HandleException("Mensaje de error", ex);
            }
            return dataTable;
        }

        [HttpGet()]
        [Route("load-list-ejercicios")]
        public DataTable EjerciciosList(int IdEmpresa, bool SoloAbiertos)
        {
            DataTable dataTable = new DataTable();
            try
            {
                // SoloAbiertos is passed through to the facade unchanged.
                dataTable = this.Facade.EjerciciosList(this.SessionID, IdEmpresa, SoloAbiertos);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }
            return dataTable;
        }

        [HttpPost()]
        [Route("nuevo-ejercicio")]
        public void nuevoEjercicio(int IdEmpresa) {
            try {
                // Creates a fiscal year for the company given by IdEmpresa; the fiscal year and
                // period ids below are strings, while company ids are ints.
                this.Facade.nuevoEjercicio(this.SessionID, IdEmpresa);
            } catch(Exception ex) {
                this.HandleException("Error error al generar un nuevo ejercicio fiscal.", ex);
            }
        }

        [HttpPost()]
        [Route("abrir-ejercicio")]
        public void abrirEjercicio(string IdEjercicio)
        {
            try {
                // Opening and closing a fiscal year take its string id, and like the other state
                // changes here they return nothing.
                this.Facade.abrirEjercicio(this.SessionID, IdEjercicio);
            } catch(Exception ex)
            {
                this.HandleException("Error error al intentar abir el ejercicio fiscal.", ex);
            }
        }
        
        [HttpPost()]
        [Route("cerrar-ejercicio")]
        public void cerrarEjercicio(string IdEjercicio)
        {
            try
            {
                this.Facade.cerrarEjercicio(this.SessionID, IdEjercicio);
            } catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }
        }

        [HttpGet()]
        [Route("cargar-periodos")]
        public DataTable cargaPeriodo(string IdEjercicio, bool SoloAbiertos)
        {
            DataTable dataTable = new DataTable();
            try
            {
                // Lists the periods of one fiscal year, passing SoloAbiertos through just as
                // load-list-ejercicios does.
                dataTable = this.Facade.cargaPeriodo(this.SessionID, IdEjercicio, SoloAbiertos);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }
            return dataTable;
        }
        
        [HttpPost()]
        [Route("abrir-periodo")]
        public void abrirPeriodo(string IdPeriodo)
        {
            try
            {
                this.Facade.abrirPeriodo(this.SessionID, IdPeriodo);
            } catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }
        }
        
        [HttpPost()]
        [Route("cerrar-periodo")]
        public void cerrarPeriodo(string IdPeriodo)
        {
            try
            {
                EmpresaFacade empresaFacade = new EmpresaFacade();
                empresaFacade.cerrarPeriodo(this.SessionID, IdPeriodo);
            } catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }
        }
    }
}
