/*
 * Adds two read endpoints to the generic CatalogController for debtor groups. One returns the
 * groups as a DataTable for the session, and the other returns the debtors of one group as a list.
 * Each endpoint builds its own GrupoDeudorFacade. Each falls back to an empty result when the
 * facade call throws and HandleException returns.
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
    [Route("api/credito/grupos-deudores")]
    public class GruposDeudoresController
        : CatalogController<GrupoDeudorFacade, GrupoDeudorService, GrupoDeudorInfo>
    {
        #region Constructors

        /// <summary>
        /// Constructor del controlador.
        /// </summary>
        public GruposDeudoresController()
            : base(new GrupoDeudorFacade())
        { }

        #endregion

        #region Métodos

        /// <summary>
        /// Obtiene Grupo Deudor.
        /// </summary>
        /// <returns>Data Table con los Grupo Deudores.</returns>
        [HttpGet]
        [Route("get-grupo-deudor")]
        public DataTable GetGrupoDeudor()
        {
            // The endpoint takes no parameters beyond the session, so the facade alone decides
            // which groups are returned.
            DataTable dto = new DataTable();
            try
            {
                GrupoDeudorFacade facade = new GrupoDeudorFacade();
                dto = facade.GetGrupoDeudor(SessionID);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los grupo deudores.", ex);
            }
            return dto;
        }

        /// <summary>
        /// Obtiene Deudores.
        /// </summary>
        /// <returns>Lista con los deudores del grupo deudor.</returns>
        [HttpGet]
        [Route("list-deudores")]
        public System.Collections.Generic.List<DeudorItem> DeudoresList(int idGrupoDeudor)
        {
            // Starts as an empty list rather than null, unlike the search endpoints in the other
            // controllers here, so a handled failure still returns a list object.
            System.Collections.Generic.List<DeudorItem> dto = new System.Collections.Generic.List<DeudorItem>();
            try
            {
                GrupoDeudorFacade facade = new GrupoDeudorFacade();
                // The group id is passed as given; the facade decides what an unknown group
                // yields.
                dto = facade.DeudoresLST(SessionID, idGrupoDeudor);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los deudores del grupo deudor.", ex);
            }
            return dto;
        }

        #endregion
    }
}
