/*
 * Adds two DataTable endpoints to the generic CatalogController for note types. One returns the
 * types available to a sucursal, and the other returns the conceptos of one note type within a
 * sucursal. Both create a new NotaTipoFacade per call and return an empty table on a handled
 * failure.
 */
using Miratix.Business.Credito;
using Miratix.Web.Controllers.Kernel;
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;

namespace Miratix.Web.Controllers.Credito
{
    [Route("api/credito/notas-tipos")]
    public class NotasTiposController
        : CatalogController<NotaTipoFacade, NotaTipoService, NotaTipoInfo>
    {
        #region Constructors

        /// <summary>
        /// Constructor del controlador.
        /// </summary>
        public NotasTiposController()
            : base(new NotaTipoFacade())
        { }

        #endregion

        #region Métodos REST

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int IdSucursal)
        {
            // Empty default, returned unchanged when the facade throws and HandleException
            // returns.
            DataTable lista = new DataTable();
            try
            {
                NotaTipoFacade facade = new NotaTipoFacade();
                lista = facade.LoadList(SessionID, IdSucursal);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return lista;
        }

        [HttpGet]
        [Route("load-conceptos-list")]
        public DataTable LoadConceptosList(int IdSucursal, int idNotaTipo)
        {
            DataTable lista = new DataTable();
            try
            {
                NotaTipoFacade facade = new NotaTipoFacade();
                // The sucursal and note type ids are passed through as given; the facade decides
                // what a nonexistent type returns.
                lista = facade.LoadConceptosList(SessionID, IdSucursal, idNotaTipo);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return lista;
        }

        #endregion
    }
}
