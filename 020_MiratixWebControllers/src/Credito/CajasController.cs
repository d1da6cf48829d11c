/*
 * Manages cash registers: CatalogController covers the basic catalog operations, and this class
 * adds listings, member access, opening and closing, closing history and a closing PDF. Listings
 * return DataTable objects from CajaFacade, some through a new facade per call and others through
 * the inherited Facade. The DataTable actions start from an empty table, so a failure leaves
 * callers with no rows. The members and PDF actions yield null on failure instead.
 */
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Miratix.Business.Credito;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using System.Collections.Generic;
using System;
using System.Data;

namespace Miratix.Web.Controllers.Credito
{
    /// <summary>
    /// Define una clase que proporciona servicios web al recurso Cajas
    /// </summary>
    [Route("api/credito/cajas")]
    public class CajasController : CatalogController<CajaFacade, CajaService, CajaInfo>
    {

        /// <summary>
        /// Inicializa una nueva instancia de la clase CajasController
        /// </summary>
        public CajasController()
            : base(new CajaFacade())
        { }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int IdSucursal)
        {
            // The empty table is what the caller receives when the facade call throws and
            // HandleException returns. A successful call replaces it with whatever the facade
            // yields.
            DataTable list = new DataTable();
            try
            {
                CajaFacade pOSFacade = new CajaFacade();
                list = pOSFacade.LoadList(SessionID, IdSucursal);

            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return list;
        }

        [HttpGet]
        [Route("load-list-by-user")]
        public DataTable LoadListByUser(int IdSucursal)
        {
            DataTable list = new DataTable();
            try
            {
                CajaFacade pOSFacade = new CajaFacade();
                // Differs from load-list only in the facade method called. Both actions pass the
                // same session id and branch id.
                list = pOSFacade.LoadListByUser(SessionID, IdSucursal);

            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return list;
        }

        [HttpGet]
        [Route("members")]
        public List<UsuarioItem> GetMembers(int idCaja)
        {
            try
            {
                // The facade returns a table of access rows for the register, which DataTableUtils
                // maps onto UsuarioItem objects.
                List<UsuarioItem> usuarios = DataTableUtils.ToList<UsuarioItem>(Facade.LoadCajasAccesos(SessionID, idCaja));
                return usuarios;
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return null;
        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int idCaja, [FromBody] List<UsuarioItem> users)
        {
            try
            {
                // Access is inserted one user at a time in list order, using only each user's ID.
                // If one insert throws, the loop stops and inserts already made are not undone
                // here. A null list also lands in the catch.
                users.ForEach(user =>{
                    Facade.InsertarAcceso(SessionID, idCaja, user.ID );
                });
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        [HttpDelete]
        [Route("remove-member")]
        public void DeleteMember(int idCaja, int idUser)
        {
            try
            {
                Facade.RemoverAcceso(SessionID, idCaja, idUser);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }
        
        [HttpGet]
        [Route("cortes")]
        public DataTable LoadCortes(int IdSucursal)
        {
            DataTable list = new DataTable();
            try
            {
                CajaFacade pOSFacade = new CajaFacade();
                list = pOSFacade.LoadCortes(SessionID, IdSucursal);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return list;
        }

        [HttpGet]
        [Route("abrir")]
        public void abrir(int idCaja, int idCajero, int idTurno)
        {
            try
            {
                // Opening needs the register, cashier and shift ids together. Like cerrar, this
                // GET action returns no body.
                Facade.Abrir(SessionID, idCaja, idCajero, idTurno);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        [HttpGet]
        [Route("cerrar")]
        public void cerrar(Guid idCorte)
        {
            try
            {
                // Closing is addressed by the corte's Guid, not by the register id used to open
                // it.
                Facade.Cerrar(SessionID, idCorte);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        [HttpGet]
        [Route("load-cortes-historico")]
        public DataTable LoadCortesHistorico(int IdCaja, DateTime FechaIni, DateTime FechaFin)
        {
            DataTable list = new DataTable();
            try
            {
                CajaFacade pOSFacade = new CajaFacade();
                // Calls a LoadCortes overload that takes a register id and a date range. The
                // cortes endpoint instead passes a branch id.
                list = pOSFacade.LoadCortes(SessionID, IdCaja, FechaIni, FechaFin);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return list;
        }

        [HttpGet]
        [Route("pdf-corte")]
        public FileLink GenerarPdfCorte(string idCorte)
        {
            try
            {
                // Here idCorte arrives as a string, although cerrar binds it as a Guid. It is
                // passed to the facade unparsed.
                var fileLink = Facade.GenerarPdfCorte(SessionID, idCorte);
                return fileLink;
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return null;
        }
    }
}
