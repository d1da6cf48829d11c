/*
 * Extends the generic CatalogController for debtors with two actions. One lists the blocked
 * entries for an empresa on a date, and the other unblocks one debtor for a date. The list action
 * builds a new DeudorFacade per call, while the unblock action goes through the inherited Facade.
 */
using Miratix.Business.Credito;
using Miratix.Web.Controllers.Kernel;
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Credito
{
    [Route("api/credito/deudores")]
    public class DeudoresController
        : CatalogController<DeudorFacade, DeudorService, DeudorInfo>
    {
        #region Constructors

        /// <summary>
        /// Constructor del controlador.
        /// </summary>
        public DeudoresController()
            : base(new DeudorFacade())
        { }

        #endregion

        #region Métodos REST

        [HttpGet]
        [Route("load-bloqueados")]
        public List<DeudorItem> LoadBloqueados(int idEmpresa, DateTime fecha)
        {
            // Null, not an empty list, is returned when the lookup throws and HandleException
            // returns.
            List<DeudorItem> lista = null;
            try
            {
                DeudorFacade facade = new DeudorFacade();
                lista = facade.LoadBloqueados(SessionID, idEmpresa, fecha);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener la lista de empleados bloqueados", ex);
            }
            return lista;

        }

        /// <summary>
        /// Exposed at route desbloquear although the method is named Reprocesar; it calls
        /// Desbloquear with the debtor id and date and returns no body.
        /// </summary>
        [HttpPost]
        [Route("desbloquear")]
        public void Reprocesar(int IdDeudor, DateTime Fecha)
        {
            try
            {
                Facade.Desbloquear(SessionID, IdDeudor, Fecha);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        #endregion
    }
}
