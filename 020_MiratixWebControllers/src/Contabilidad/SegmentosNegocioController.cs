/*
 * Serves the SegmentoNegocioInfo catalog at api/contabilidad/segmentosnegocio and adds a load-list
 * GET that passes IdEmpresa to the facade.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.Contabilidad;
using Miratix.Business;

namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/segmentosnegocio")]
    public class SegmentosNegocioController : Kernel.CatalogController<SegmentoNegocioFacade, SegmentoNegocioService, SegmentoNegocioInfo>
    {
        public SegmentosNegocioController() : base(new SegmentoNegocioFacade())
        {
        }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int IdEmpresa)
        {
            DataTable response = new DataTable();
            try
            {
                // Unlike its sibling controllers, this action uses the inherited Facade given in
                // the constructor instead of creating one per call; the empty table above is the
                // result if loading throws and HandleException returns.
                response = Facade.LoadList(this.SessionID, IdEmpresa);

            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }

            return response;
        }


    }
}
