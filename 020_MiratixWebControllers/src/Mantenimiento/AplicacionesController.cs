/*
 * Serves links for application versions and a QR-related file built from a list of configuration
 * items, alongside the catalog actions inherited for aplicaciones. Each action forwards SessionID
 * to the inherited Facade and returns its result directly, or null after HandleException when the
 * call fails.
 */
using Miratix.Business.Mantenimiento;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Mantenimiento
{
    [Route("api/mantenimiento/aplicaciones")]
    public class AplicacionesController : CatalogController<AplicacionFacade, AplicacionService, AplicacionInfo>
    {
        public AplicacionesController() : base(new AplicacionFacade()) { }

        [HttpGet, Route("get-link-version")]
        public string LoadLinkVersion(int idVersion)
        {
            try
            {
                // The facade's string becomes the response; the null below is reached only when
                // this call throws.
                return this.Facade.LoadLinkVersion(this.SessionID, idVersion);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
            return null;
        }

        [HttpGet, Route("get-link-version-qr")]
        public string LoadLinkVersionQr(int idVersion)
        {
            try
            {
                return this.Facade.LoadLinkVersionQr(this.SessionID, idVersion);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
            return null;
        }

        [HttpPost, Route("get-file-configuraciones-qr")]
        public FileLink LoadFileConfoguracionesQr(string key, [FromBody] List<AplicacionConfiguracionItem> configuraciones)
        {
            try
            {
                // The key from the query string and the configuration items from the body are
                // passed through unchanged.
                return this.Facade.LoadFileConfiguracionesQr(this.SessionID, key, configuraciones);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return null;
            }
        }
    }
}
