/*
 * Adds a per-sucursal list of payment forms to the generic CatalogController, served from a new
 * FormaPagoFacade on each call under api/credito/formaspago.
 */
using Miratix.Business.Credito;
using Miratix.Web.Controllers.Kernel;
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Credito
{
    [Route("api/credito/formaspago")]
    public class FormasPagoController
        : CatalogController<FormaPagoFacade, FormaPagoService, FormaPagoInfo>
    {
        #region Constructors

        /// <summary>
        /// Constructor del controlador.
        /// </summary>
        public FormasPagoController()
            : base(new FormaPagoFacade())
        { }

        #endregion

        #region Métodos

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idSucursal)
        {
            // Empty-table default, so a failed load returns an empty DataTable after the message
            // is passed to HandleException, as long as that call does not throw.
            DataTable dt = new DataTable();
            try
            {
                FormaPagoFacade facade = new FormaPagoFacade();
                dt = facade.LoadList(SessionID, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar las Formas de Pago.", ex);
            }
            return dt;
        }
        #endregion

    }
}
