/*
 * Extends HierarchyController for despiece records and adds a query for the pieces under a given
 * parent, within a company and an equipment group.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/despiece")]
    public class DespieceController : HierarchyController<DespieceFacade, DespieceService, DespieceInfo>
    {
        public DespieceController() : base(new DespieceFacade()) { }

        [HttpGet, Route("load-piezas")]
        public List<DespieceInfo> LoadPiezas(int idEmpresa, int idPadre, int idEquipoGrupo)
        {
            List<DespieceInfo> piezasDepiece = null;

            try
            {
                DespieceFacade fac = new DespieceFacade();
                // Passes the company, parent and group ids straight through to a new
                // DespieceFacade. On failure the list stays null rather than empty.
                piezasDepiece = fac.LoadPiezas(this.SessionID, idEmpresa, idPadre, idEquipoGrupo);
            }
            catch(Exception ex)
            {
                this.HandleException("Error al obtener el listado de piezas", ex);
            }
            return piezasDepiece;
        }


    }
}
