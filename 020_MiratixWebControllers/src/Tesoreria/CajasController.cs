/*
 * Web API endpoints under api/tesoreria/cajas. Catalog operations come from CatalogController,
 * which is bound to a new CajaFacade. This class adds a per-branch list and lets callers manage
 * which users may access a caja. Every action passes the caller's SessionID to the facade and
 * sends any exception to HandleException. If control returns from that handler, the action returns
 * a fallback value instead of a result.
 */
using Miratix.Business.Tesoreria;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Miratix.Kernel.Common;

namespace Miratix.Web.Controllers.Tesoreria
{
	[Route("api/tesoreria/cajas")]
	public class CajasController : CatalogController<CajaFacade, CajaService, CajaInfo>
	{

        public CajasController()
            : base(new CajaFacade()) { }

        [Route("load-list")]
        [HttpGet]
        public DataTable LoadListByUser(int IdSucursal)
        {
            // Starts as an empty table, so a failed query still returns an empty DataTable rather
            // than null.
            DataTable Respuesta = new DataTable();
            try
            {
                // The query runs on a freshly built CajaFacade rather than the inherited Facade.
                CajaFacade obj = new CajaFacade();
                Respuesta = obj.LoadListByUser(SessionID, IdSucursal);
                return Respuesta;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return Respuesta;
            }
        }

		[HttpGet]
		[Route("members")]
		public List<UsuarioItem> GetMembers(int idCaja)
		{
			try
			{
				// The access rows for the caja are turned into a list; on failure the caller gets
				// null.
				var result = Facade.LoadCajasAccesos(SessionID,idCaja).ToList<UsuarioItem>();

				return result;
			}
			catch (Exception ex)
			{
				HandleException(ex);

				return null;
			}
		}

		[HttpPost]
		[Route("add-members")]
		public void AddMembers(
			int idCaja,
			[FromBody]List<UsuarioItem> users
			)
		{
			try
			{
				// Inserts one access per user, in list order. The first failing insert ends the
				// loop, and inserts already made are not undone here. A null body makes the
				// ForEach call throw, and that exception is handled the same way.
				users.ForEach(user => Facade.InsertarAcceso(SessionID, idCaja, user.ID));

				return;
			}
			catch (Exception ex)
			{
				HandleException(ex);

				return ;
			}
		}

		[HttpDelete]
		[Route("remove-member")]
		public void DeleteMember(
			int idCaja,
			int idUser
				)
		{
			try
			{
				// Removes a single user's access to the caja, identified by both ids.
				Facade.RemoverAcceso(SessionID, idCaja, idUser);
				return;
			}
			catch (Exception ex)
			{
				HandleException(ex);

				return;

			}
		}
	}
}
