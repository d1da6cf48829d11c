/*
 * Extends the TiposDescuentos catalog endpoints with a keyword search of discount items by tipo
 * and branch, and a per-employee discount table for a branch. Both use a fresh facade with
 * SessionID, start from a null result, and return null when the facade throws and HandleException
 * returns.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/tipos-descuentos")]
    public class TiposDescuentosController : CatalogController<TiposDescuentosFacade, TiposDescuentosService, TiposDescuentosInfo>
    {
        public TiposDescuentosController() : base(new TiposDescuentosFacade())
        {
        }

        [HttpGet]
        [Route("search-descuento")]
        public List<TiposDescuentoItem> SearchKeyword(String tipo, String keyWord, Int32 idBranch)
        {
            List<TiposDescuentoItem> tiposItem = null;
            try
            {
                TiposDescuentosFacade fac = new TiposDescuentosFacade();
                // The facade takes the branch before the keyword, which is a different order from
                // this action's parameters.
                tiposItem = fac.BuscarTiposDescuentos(SessionID, tipo, idBranch, keyWord);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener listado de equipos", ex);
            }
            return tiposItem;
        }
         
        [HttpGet]
        [Route("descuento-empleado")]
        public DataTable InfoDescuentosEmpleadoADAM(Int32 idEmpleado, Int32 idSucursal) {
            // Stays null unless the facade call succeeds.
            DataTable dtbTiposDesc = null;
            try {
                TiposDescuentosFacade fac = new TiposDescuentosFacade();
                dtbTiposDesc = fac.InfoDescuentosEmpleadoADAM(SessionID, idEmpleado, idSucursal);
            }
            catch (Exception ex)
            {
                // Both actions in this controller pass the same message text to HandleException.
                HandleException("Error al obtener listado de equipos", ex);
            }
            return dtbTiposDesc;
        }
    }
}
