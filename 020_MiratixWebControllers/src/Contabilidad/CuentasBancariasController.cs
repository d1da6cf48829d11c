/*
 * Manages bank-account catalog entries and the users allowed to access each account. Beyond the
 * inherited catalog actions, it lists accounts by branch for the session user and lists, adds and
 * removes account members, all through the inherited Facade with SessionID.
 */
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Miratix.Business.Contabilidad;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/cuentas-bancarias")]
    public class CuentasBancariasController : CatalogController<CuentaBancariaFacade, CuentaBancariaService, CuentaBancariaInfo>
    {
        public CuentasBancariasController() : base(new CuentaBancariaFacade())
        {

        }

        [HttpGet()]
        [Route("load-list-by-user")]
        public DataTable LoadListByUser(int IdSucursal) {
            // Starts as an empty table, so a failure returns no rows rather than null.
            DataTable data = new DataTable();

            try {
                data = Facade.LoadListByUser(SessionID, IdSucursal);
            } catch (System.Exception ex) {
                HandleException(ex);
            }

            return data;
        }

        [HttpGet()]
        [Route("members")]
        public List<UsuarioItem> GetMembers(int idCuentaBancaria)
        {
            try
            {
                // LoadAccesos returns a DataTable, which DataTableUtils.ToList maps to UsuarioItem
                // objects; null is returned on failure.
                var list = DataTableUtils.ToList<UsuarioItem>(this.Facade.LoadAccesos(this.SessionID, idCuentaBancaria));
                return list;
            } catch (System.Exception ex)
            {
                this.HandleException(ex);
                return null;
            }
        }

        [HttpPost()]
        [Route("add-members")]
        public void AddMembers(int idCuentaBancaria, [FromBody()] List<UsuarioItem> users)
        { 
            try {
                // Inserts one access per user in list order, using only each user's ID. The first
                // exception stops the loop, so later users are not processed, and a null body
                // throws before any insert.
                users.ForEach(user => {
                    Facade.InsertarAcceso(SessionID, idCuentaBancaria, user.ID);
                });
            } catch (System.Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpDelete()]
        [Route("remove-member")]
        public void DeleteMember(int idCuentaBancaria, int idUser)
        {
            try
            {
                Facade.RemoverAcceso(SessionID, idCuentaBancaria, idUser);
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
