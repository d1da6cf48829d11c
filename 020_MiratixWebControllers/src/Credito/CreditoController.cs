/*
 * Serves taxpayer deduplication for a company. Two GETs list taxpayers whose RFC appears more than
 * once, either overall or for one RFC. Two more actions merge the duplicates under a chosen
 * taxpayer, one directly and one returning async task info. Each action creates its own
 * CreditoFacade and passes the session ID first.
 */
using Miratix.Business.Credito;
using Miratix.Kernel;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Search;
using Miratix.Web;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Credito
{
    [Route("api/custom/zalteza/credito/mantenimientoCredito")]
    public class CreditoController : BaseController
    {
        #region Métodos Públicos

        [HttpGet]
        [Route("contribuyentes-repetidos-listar")]
        public List<ContribuyentesRfcMultiplicado> ListarContribuyentesRfcMultiplicado(int idEmpresa)
        {
            // Starts as null, so a failed facade call leaves null as the result once
            // HandleException returns.
            List<ContribuyentesRfcMultiplicado> contribuyentes = null;
            try
            {
                var facade = new CreditoFacade();
                contribuyentes = facade.ListarContribuyentesRfcMultiplicado(SessionID, idEmpresa);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener listado de contribuyentes", ex);
            }
            return contribuyentes;
        }

        [HttpGet]
        [Route("contribuyente-repetido")]
        public List<ContribuyenteRfcMultiplicado> ContribuyenteRfcMultiplicado(string rfc, int idEmpresa)
        {
            List<ContribuyenteRfcMultiplicado> contribuyente = null;
            try
            {
                var facade = new CreditoFacade();
                contribuyente = facade.ContribuyentesRfcMultiplicado(SessionID, rfc, idEmpresa);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener listado de contribuyentes", ex);
            }
            return contribuyente;
        }

        [HttpPost]
        [Route("unificar-contribuyentes")]
        public void UnificarContribuyentes(int idContribuyente, int idEmpresa)
        {
            try
            {
                var facade = new CreditoFacade();
                // On success this POST returns no body; failures go only through HandleException.
                facade.UnificarContribuyentes(SessionID, idContribuyente, idEmpresa);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return;
            }
        }

        [HttpGet]
        [Route("async-unificar-contribuyentes")]
        public AsyncTaskInfo AsyncUnificarContribuyentes(int idContribuyente, int idEmpresa)
        {
            // Initialised to an empty AsyncTaskInfo rather than null, so a failure still yields a
            // default object instead of null.
            AsyncTaskInfo info = new AsyncTaskInfo();
            try
            {
                var facade = new CreditoFacade();
                // Unlike UnificarContribuyentes, the facade's result is returned, giving the
                // caller an AsyncTaskInfo for the merge started under this session.
                info = facade.AsyncUnificarContribuyentes(SessionID, idContribuyente, idEmpresa);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return info;
        }

        #endregion
    }
}
