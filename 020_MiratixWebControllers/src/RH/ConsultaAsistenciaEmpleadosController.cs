using Miratix.Business.RH.Catalogos.Facades;
using Miratix.Business.RH.Catalogos.Services;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Http;
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Miratix.Business.RH.Catalogos.Models;

namespace Miratix.Web.Controllers.RH
{
    /// <summary>
    /// Controlador para consulta de asistencia de empleados
    /// </summary>
    [Route("api/rh/consultaasistenciaempleados")]
    public class ConsultaAsistenciaEmpleadosController : CatalogController<ConsultaAsistenciaEmpleadoFacade, ConsultaAsistenciaEmpleado, ConsultaAsistenciaEmpleadoInfo>
    {
        /// <summary>
        /// The service type parameter is ConsultaAsistenciaEmpleado; the info type is
        /// ConsultaAsistenciaEmpleadoInfo.
        /// </summary>
        public ConsultaAsistenciaEmpleadosController() : base(new ConsultaAsistenciaEmpleadoFacade())
        {
        }

        /// <summary>
        /// Método que se encarga de cargar las Asistencian del empleado 
        /// </summary>
        /// <param name="Codigo">Código de empreado</param>
        /// <param name="fechaInicial">Fecha inicial de asistencia del empleado</param>
        /// <param name="fechaFinal">Fecha Final de asistencia del empleado</param>
        [HttpGet]
        [Route("cargar-asistencias-empleados")]
        public DataTable CargarAsistenciasEmpleado(string Codigo, DateTime  fechaInicial, DateTime fechaFinal)
        {
            DataTable dt = null;
            try
            {
                // The employee is selected by code string, not by numeric id. Both dates are
                // passed to the facade as received.
                dt = Facade.LoadList(SessionID, Codigo, fechaInicial, fechaFinal);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar la información del empleado", ex);
            }
            // Null when the load fails. Otherwise it holds the table returned by the facade.
            return dt;
        }
    }
}
