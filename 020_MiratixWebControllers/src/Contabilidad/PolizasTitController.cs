/*
 * Exposes PolizaInfo/PolizaDetail documents as a web API under api/contabilidad/polizas-tit. The
 * inherited DocumentController supplies the standard document operations over a PolizaFacade. The
 * actions here add export marking, logs, associations, profile lists and contabilización runs.
 * Each added action builds its own facade, passes the caller's SessionID with the request values,
 * and returns the facade's result as is. Failures go to HandleException, after which the action
 * returns the value it started with: false, an empty DataTable, a new PolizaInfo, or null for the
 * by-document lookup.
 */
using Miratix.Business;
using Miratix.Business.Contabilidad;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/polizas-tit")]
    public class PolizasTitController : DocumentController<PolizaInfo, PolizaDetail, PolizaService, PolizaFacade>
    {


        /// <summary>
        /// The base class gets this one facade instance, but none of the actions below use it; each
        /// creates its own facade per call.
        /// </summary>
        public PolizasTitController() : base(new PolizaFacade())
        {
        }

        [HttpPost]
        [Route("marcar-exportacion")]
        public bool MarcarExportacion(string IdPolizaTit,ExportacionStatusEnum status, string mensaje)
        {
            // Starts as false, so a call that throws reports false if HandleException returns
            // rather than rethrowing.
            bool response = false;
            try
            {
                PolizaFacade facade = new PolizaFacade();
                // status and mensaje are passed through unchanged, and the facade's boolean is the
                // whole response.
                response = facade.MarcarExportacion(this.SessionID, IdPolizaTit,status,mensaje);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }

        [HttpGet]
        [Route("load-log")]
        public DataTable LoadList(String IdPolizaTit)
        {
            // Starts as an empty table rather than null, so a failed load still returns a table if
            // HandleException returns.
            DataTable response = new DataTable();
            try
            {
                PolizaFacade facade = new PolizaFacade();
                // The route is load-log even though the method is named LoadList; it returns the
                // facade's log table for one IdPolizaTit.
                response = facade.LoadLog(this.SessionID, IdPolizaTit);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }

        [HttpGet]
        [Route("load-asociaciones")]
        public DataTable LoadAsociaciones(String IdPolizaTit)
        {
            DataTable response = new DataTable();
            try
            {
                PolizaFacade facade = new PolizaFacade();
                // Same shape and fallback as load-log, but it reads the associations kept for the
                // given IdPolizaTit.
                response = facade.LoadAsociaciones(this.SessionID, IdPolizaTit);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }





        [HttpGet]
        [Route("load-perfiles-by-lote")]
        public DataTable LoadPerfilesByLote(int idSucursal, int IdUsuario)
        {
            DataTable response = new DataTable();
            try
            {
                // Uses PolizaPerfilFacade, not PolizaFacade, and passes idSucursal and IdUsuario
                // through untouched.
                PolizaPerfilFacade facade = new PolizaPerfilFacade();
                response = facade.loadPolizasByLote(this.SessionID, idSucursal,IdUsuario);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }



        [HttpGet]
        [Route("load-perfiles")]
        public DataTable LoadPerfiles(int idSucursal,int IdUsuario)
        {
            DataTable response = new DataTable();
            try
            {
                PolizaPerfilFacade facade = new PolizaPerfilFacade();
                // Calls the same loadPolizasByLote with the same arguments as
                // load-perfiles-by-lote, so both routes return the same table.
                response = facade.loadPolizasByLote(this.SessionID, idSucursal,IdUsuario);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }
        [HttpGet]
        [Route("load-types")]
        public DataTable Loadtypes()
        {
            DataTable response = new DataTable();
            try
            {
                PolizaFacade facade = new PolizaFacade();
                // Needs only the session; the list of tipos comes entirely from the facade.
                response = facade.loadPolizaTipos(this.SessionID);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }




        [HttpGet]
        [Route("load-contabilizacion-by-lote")]
        public PolizaInfo LoadContabilizacionByLote(int IdSucursal, int IdPerfil, DateTimeOffset FechaIni, DateTimeOffset FechaFin)
        {
            // A fresh PolizaInfo, not null, is what the caller receives if the run throws and
            // HandleException returns.
            PolizaInfo response = new PolizaInfo();
            try
            {
                PolizaFacade facade = new PolizaFacade();
                // Both ends of the range reach the facade as full DateTimeOffset values, keeping
                // their time and offset.
                response = facade.ContabilizarByLote(this.SessionID, IdSucursal, IdPerfil, FechaIni, FechaFin);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }

        [HttpGet]
        [Route("load-contabilizacion-by-mapa")]
        public PolizaInfo LoadContabilizacionByMapa(int IdSucursal, int IdPerfil, DateTimeOffset FechaIni, DateTimeOffset FechaFin)
        {
            PolizaInfo response = new PolizaInfo();
            try
            {
                PolizaFacade facade = new PolizaFacade();
                // Only FechaIni reaches the facade, and DateTimeOffset.Date turns it into a
                // DateTime at midnight of its own calendar day with the offset dropped; for
                // example, a start at 18:30 -06:00 becomes 00:00 of that day. FechaFin is accepted
                // but not passed on.
                response = facade.ContabilizarMapaByPerfil(this.SessionID, IdSucursal, IdPerfil, FechaIni.Date);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }

        [HttpGet]
        [Route("get-poliza-by-perfil")]
        public PolizaInfo getPolizaByPerfil(int IdSucursal,int IdPerfil,DateTimeOffset Fecha)
        {
            PolizaInfo response = new PolizaInfo();
            try
            {
                PolizaFacade facade = new PolizaFacade();
                // Fecha is passed as a full DateTimeOffset with no truncation, unlike the by-mapa
                // action.
                response = facade.getPolizaByPerfil(this.SessionID, IdSucursal, IdPerfil, Fecha);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }

        [HttpGet]
        [Route("get-poliza-by-documento")]
        public PolizaInfo LoadPolizaByDocumento(string idDocumento, int idPolizaPerfil,int idSucursal)
        {
                // No default is built up front here; the catch assigns null so the variable is set
                // on both paths.
                PolizaInfo response;
            try
            {
                var facade = new PolizaFacade();
                // The argument order is idDocumento, then idPolizaPerfil, then idSucursal, which
                // differs from the order in the query string.
                response = facade.ContabilizarMapaByDocumento(this.SessionID, idDocumento, idPolizaPerfil,idSucursal);
            }
            catch (Exception ex)
            {
                // Uses the HandleException overload without a message text.
                this.HandleException(ex);
                response = null;
            }

            return response;
        }

        [HttpPost]
        [Route("add-asociacion")]
        public bool AddAsociacion(string IdPolizaTit,DateTime FechaSys, int IdCuenta,int Consecutivo, string uuid,int IdCFDSerie,long Folio)
        {
            bool response = false;
            try
            {
                PolizaFacade facade = new PolizaFacade();
                // IdCFDSerie and Folio are taken only by this route; remove-asociacion takes the
                // other five values but not these two.
                response = facade.AddAsociacion(this.SessionID, IdPolizaTit, FechaSys, IdCuenta, Consecutivo, uuid,IdCFDSerie,Folio);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }

        [HttpPost]
        [Route("remove-asociacion")]
        public bool RemoveAsociacion(string IdPolizaTit, DateTime FechaSys, int IdCuenta, int Consecutivo, string uuid)
        {
            bool response = false;
            try
            {
                PolizaFacade facade = new PolizaFacade();
                // Takes the same IdPolizaTit, FechaSys, IdCuenta, Consecutivo and uuid as
                // add-asociacion, and the facade's boolean is returned as the result.
                response = facade.RemoveAsociacion(this.SessionID, IdPolizaTit, FechaSys, IdCuenta, Consecutivo, uuid);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }





    }
}
