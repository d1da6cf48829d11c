/*
 * Handles the currency catalog and exchange rates per company: listing currencies, getting a
 * company's currency, listing rates and saving edited rates. The list actions return an empty
 * DataTable on failure, and the detail action returns null.
 */
using System;
using System.Data;
using Miratix.Business.Contabilidad;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;


namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/divisas")]
    public class DivisasController : CatalogController<DivisaFacade, DivisaService, DivisaInfo>
    {
        public DivisasController() : base(new DivisaFacade())
        { }
        
        
        [HttpGet()]
        [Route("load-list")]
        public DataTable LoadList(int IdEmpresa)
        {
            DataTable dataTable = new DataTable();
            try
            {
                DivisaFacade divisaFacade = new DivisaFacade();
                dataTable = divisaFacade.LoadList(this.SessionID, IdEmpresa);
            }
            catch (Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }
            return dataTable;
        }

        [HttpGet()]
        [Route("divisa-by-empresa")]
        public DivisaInfo GetDetailByEmpresa(int idEmpresa) {
            try {
                return this.Facade.GetDetailByEmpresa(this.SessionID, idEmpresa);
            }
            catch(Exception ex) {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet()]
        [Route("load-tipos-cambio")]
        public DataTable LoadTiposCambioLST(int IdEmpresa) {
            DataTable dataTable = new DataTable();
            try {
                DivisaFacade divisaFacade = new DivisaFacade();
                dataTable = divisaFacade.LoadTiposCambioLST(this.SessionID, IdEmpresa);
            } catch (Exception ex) {
                this.HandleException("Mensaje de error", ex);
            }
            return dataTable;
        }

        [HttpPost()]
        [Route("update-tipos-cambio")]
        public bool UpdateTiposCambio([FromBody()]TipoCambioInfo[] info) {
            // Holds only the result of the last saved item. For example, an ADDED row saving true
            // followed by a CHANGED row saving false returns false, and if no row is ADDED or
            // CHANGED the result stays false.
            bool result = false;
            try {
                var divisaFacade = new DivisaFacade();
                // A null body makes the foreach throw, so the action returns false after
                // HandleException.
                foreach (var item in info) {
                    // Rows with any other State value are skipped. Each qualifying row is saved
                    // separately by company, source and target currency, with its buy, sell and
                    // other prices.
                    if (item.State == "ADDED" || item.State == "CHANGED") {
                        result = divisaFacade.SaveTipoCambio(SessionID, item.IdEmpresa, item.IdDivisaOrigen, item.IdDivisaDestino, item.PrecioCompra, item.PrecioVenta, item.PrecioOtro);
                    }
                }
            }
            catch (Exception ex) {
                HandleException(ex);
            }
            return result;
        }
    }
}
