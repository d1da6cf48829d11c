/*
 * Serves the taxpayer (contribuyente) catalog through CatalogController and adds three actions: an
 * RFC registration check, an EFO list lookup by RFC and company, and the CFDI uses for a company.
 * Each action forwards SessionID to ContribuyenteFacade and turns an exception into a neutral
 * result after HandleException.
 */
using System;
using System.Data;
using Miratix.Business.Contabilidad;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/contribuyentes")]
    public class ContribuyentesController : CatalogController<ContribuyenteFacade, ContribuyenteService, ContribuyenteInfo>
    {
        public ContribuyentesController() : base(new ContribuyenteFacade())
        { }

        [HttpGet()]
        [Route("consultar-rfc-inscrito")]
        public bool ConsultarRfcInscrito(int idContribuyente )
        {
            try
            {
                // Assigns a new facade to the inherited Facade property before the call, replacing
                // the instance passed to the base constructor.
                Facade = new ContribuyenteFacade();
                return this.Facade.ConsultaRfcInscrito(this.SessionID, idContribuyente);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
                return false;
            }
        }

        /// <summary>
        /// Reuses the method name ConsultarRfcInscrito but calls InListaNegraEFO; the two are told
        /// apart by route path. False is returned both for a negative lookup and for a failure.
        /// </summary>
        [HttpGet()]
        [Route("in-lista-negra-efo")]
        public bool ConsultarRfcInscrito(string RFC, int IdEmpresa)
        {
            try
            {
                Facade = new ContribuyenteFacade();
                return this.Facade.InListaNegraEFO(this.SessionID, RFC, IdEmpresa);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
                return false;
            }
        }

        [HttpGet()]
        [Route("load-usos-cfdi")]
        public DataTable LoadList(int IdEmpresa) {
            DataTable dataTable = new DataTable();
            try {
                ContribuyenteFacade contribuyenteFacade = new ContribuyenteFacade();
                dataTable = contribuyenteFacade.LoadUsosCFDI(this.SessionID, IdEmpresa);
            } catch (Exception ex) {
                this.HandleException("Mensaje de error", ex);
            }
            return dataTable;
        }
    }
}
