/*
 * Extends the settlement-type catalog with load-list, which returns the facade's DataTable
 * directly to the client instead of mapping it to item objects.
 */
using System;
using Miratix.Business.General;
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System.Data;

namespace Miratix.Web.Controllers.General
{
	[ Route( "api/kernel/general/tipos-asentamiento" )]
	public class TiposAsentamientoController : CatalogController<TipoAsentamientoFacade, TipoAsentamientoService, TipoAsentamientoInfo>
	{
		public TiposAsentamientoController()
			: base( new TipoAsentamientoFacade() )
		{ }


		[ HttpGet ]
		[ Route( "load-list" )]
		public DataTable LoadList()
		{
            try
            {
                var list = Facade.LoadList(SessionID);
                return list;
            }
            catch (Exception ex)
            {
                // HandleException receives the Spanish message, and the action then returns null
                // if the handler returns.
                this.HandleException("Error al consultar los tipos de asentamiento", ex);
                return null;
            }
		}
		
	}
}
