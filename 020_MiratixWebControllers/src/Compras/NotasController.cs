/*
 * Serves Nota documents through DocumentController and adds one query that returns the NotaDetail
 * lines the facade builds for a given idProveedor in the current session.
 */
using Miratix.Business.Compras;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/notas")]
    public class NotasController : DocumentController<NotaInfo, NotaDetail, NotaService, NotaFacade>
    {
        public NotasController() : base(new NotaFacade())
        {

        }

        [HttpGet("detalle-new")]
        public List<NotaDetail> LoadDetailNew(int idProveedor)
        {
            try
            {
                // Replaces the inherited Facade with a fresh NotaFacade before each call to this
                // endpoint.
                Facade = new NotaFacade();
                return Facade.DetailNew(SessionID, idProveedor);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            // Reached only if HandleException returns, which gives a null response.
            return null;
        }
    }
}
