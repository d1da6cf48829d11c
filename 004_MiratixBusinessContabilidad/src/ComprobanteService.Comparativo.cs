/*
 * Renders the fiscal-receipt comparison as an Excel workbook from an embedded report definition,
 * saves it in the file server's excel folder and returns the generated file name.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Search;
using System.IO;
using Miratix.Business.Utils;
using Microsoft.Reporting.WebForms;

namespace Miratix.Business.Contabilidad
{
    public partial class ComprobanteService : Miratix.Kernel.Service
    {

        #region "===== Métdodos ====="

       
        /// <summary>
        /// Rows come from LoadComprobanteComparativo, which sends no page or row count. The caller
        /// gets only the bare name, such as "&lt;guid&gt;.xls", and must prefix it with
        /// FileServerPath plus "\excel\" to reach the file. Any failure surfaces as a
        /// BusinessException wrapping the cause.
        /// </summary>
        public string GetComparativoComprobanteFiscal(string compania, DateTime fechaIni, DateTime fechaFin, bool tienPoliza, bool noTienePoliza, bool existSiSatNoDorrivan, bool existNoSatSiDorrivan, bool cancSiSatNoDorrivan, bool cancNoSatSiDorrivan, bool docEmitido, bool docRecibido, int idBranch, SearchConditionCollection conditions)
        {
            try
            {
                string reportPath = "Miratix.Business.Contabilidad.Reportes.ComparativoComrobanteFiscal.rdlc";

                 DataTable dataTable = LoadComprobanteComparativo(compania, fechaIni, fechaFin, tienPoliza, noTienePoliza, existSiSatNoDorrivan, existNoSatSiDorrivan, cancSiSatNoDorrivan, cancNoSatSiDorrivan,idBranch,conditions);
                
                LocalReport report = new LocalReport();

                report.ReportEmbeddedResource = reportPath;

                // "Comprobantes" must match the dataset name the report definition expects for its
                // table.
                report.DataSources.Add(new ReportDataSource("Comprobantes", dataTable));

                report.Refresh();

                byte[] bytes = report.Render("Excel");

                report.Dispose();


                // A fresh GUID per call keeps concurrent exports from writing over each other's
                // files.
                String nomImagenRepo = Guid.NewGuid().ToString() + ".xls";

                string filePath = Miratix.Kernel.Server.FileServerPath + "\\excel\\";

                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                using (FileStream fs = new FileStream(filePath + nomImagenRepo, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }


                return nomImagenRepo;

               
            }
            catch (Exception ex)
            {
                throw new Kernel.Business.BusinessException("Error al generar el comparativo de comprobantes", ex);
            }
        }



        #endregion

    }
}
