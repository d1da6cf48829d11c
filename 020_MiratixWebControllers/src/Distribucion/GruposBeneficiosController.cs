/*
 * Serves the benefit-group catalog at api/distribucion/gruposbeneficios plus a per-branch list,
 * which returns an empty DataTable when loading fails.
 */
using System;
using System.Data;
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/gruposbeneficios")]
    public class GruposBeneficiosController : CatalogController<GrupoBeneficiosFacade, GrupoBeneficiosService, GrupoBeneficiosInfo>
    {
        public GruposBeneficiosController() : base(new GrupoBeneficiosFacade()) { }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idSucursal)
        {
            // This empty table is the fallback result: if the facade throws, it is what the client
            // receives.
            DataTable dt = new DataTable();
            try
            {
                dt = Facade.LoadList(SessionID, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar las Listas de Grupos de Beneficio.", ex);
            }
            return dt;
        }
    }
}
