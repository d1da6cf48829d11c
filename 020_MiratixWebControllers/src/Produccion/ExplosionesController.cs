/*
 * Produces a PDF that compares explosiones for a branch over a date range, and reads and saves the
 * insumo conversion list for a branch, alongside the inherited catalog actions. The report
 * combines branch data from SucursalFacade with comparison rows from ExplosionFacade in an RDLC
 * LocalReport rendered by ReportRenderer. After HandleException, the report returns null, the
 * conversion list returns an empty list and the save returns false.
 */
using Miratix.Business.Produccion;
using Miratix.Kernel.Business;
using Miratix.Kernel.Business.Services;
using Miratix.Kernel.Security;
using Miratix.Kernel.Utility;
using Miratix.Web.Controllers.Kernel;
using Miratix.Web.Report;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Produccion
{
    [Route("api/produccion/explosiones")]
    public class ExplosionesController : CatalogController<ExplosionFacade, ExplosionService, ExplosionInfo>
    {
        public ExplosionesController()
            : base(new ExplosionFacade())
        {
        }

        [HttpGet, Route("printComparativo")]
        public byte[] printComparativo(int IdSucursal, DateTime FechaIni, DateTime FechaFin)
        {
            byte[] reportFile = null;

            try
            {
                SucursalFacade facSuc = new SucursalFacade();
                // Branch data feeds the report's SystemInfo data source and the comparison rows
                // feed Comparativo. Both names must match the datasets declared in the .rdlc for
                // the report to bind them.
                System.Data.DataTable dt = facSuc.GetReportParameters(SessionID, IdSucursal);
                ExplosionFacade facExplosion = new ExplosionFacade();
                System.Data.DataTable dtComparativo = facExplosion.LoadComparativo(SessionID, IdSucursal,FechaIni,FechaFin);

                LocalReport report = new LocalReport();
                // The report definition is read from the Reportes folder under the application's
                // base directory, so the .rdlc file must be deployed there at runtime.
                report.ReportPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Reportes", "ExplosionesComparativo.rdlc");
                report.DataSources.Add(new ReportDataSource("Comparativo", dtComparativo));
                report.DataSources.Add(new ReportDataSource("SystemInfo", dt));
                List<ReportParameter> param = new List<ReportParameter>();
                // The dates go in as short date strings, formatted by the server's current
                // culture, under parameter names the report must define.
                param.Add(new ReportParameter("FechaIni", FechaIni.ToShortDateString()));
                param.Add(new ReportParameter("FechaFin", FechaFin.ToShortDateString()));
                report.SetParameters(param);
                // Parameters are set before rendering, and the rendered PDF bytes become the
                // response.
                reportFile = ReportRenderer.Render(report, FormatReport.PDF);

            }
            catch (Exception ex)
            {
                this.HandleException("Problemas al generar el informe", ex);
            }

            return reportFile;
        }

        [HttpGet, Route("load-insumos-conversion")]
        public List<InsumoConversion> LoadInsumosConversion(int IdSucursal)
        {
            // Starts as an empty list, so a failed load returns no items rather than null.
            List<InsumoConversion> conversiones = new List<InsumoConversion>();
            try
            {
                conversiones = this.Facade.InsumosConversionList(this.SessionID, IdSucursal);
            }
            catch(Exception ex)
            {
                this.HandleException("Mensaje de error", ex);
            }
            return conversiones;
        }

        [HttpPost, Route("save-insumos-conversion")]
        public bool SaveInsumosConversion([FromBody] List<InsumoConversion> conversiones)
        {
            try
            {
                // The facade's own bool is returned on success; an exception maps to false.
                return this.Facade.SaveInsumosConversion(this.SessionID, conversiones);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al guardar la información",ex);
                return false;
            }
        }
    }
}
