using Miratix.Business.Contabilidad;
using System;
using System.Data;
using Miratix.Web;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Contabilidad
{
    /// <summary>
    /// Controlador para consultar/administrar la infromacion de los certificados de comprobantes fiscales digitales
    /// </summary>
    [Route("api/contabilidad/cfd-certificados")]
    public class CFDCertificadosController : CatalogController<CFDCertificadoFacade, CFDCertificadoService, CFDCertificadoInfo>
    {
        /// <summary>
        /// Este constructor inicializa el controlador de la tabla erp.ComprobantesFiscalesDigitales y establece la relacion con la fachada de negocio.
        /// </summary>
        public CFDCertificadosController() : base(new CFDCertificadoFacade())
        {
        }

        /// <summary>
        /// Lists certificate validity for one company and returns null if the facade throws, so the
        /// UI has to handle a missing table.
        /// </summary>
        [HttpGet]
        [Route("vigencias")]
        public DataTable LoadVigencias(int idEmpresa)
        {
            try
            {
                // Facade here is the CFDCertificadoFacade given to the base constructor.
                DataTable dtCertificados = Facade.LoadVigencias(SessionID, idEmpresa);
                return dtCertificados;
            }
            catch(Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
