/*
 * Carries a report request and its result. The caller sets Path, Format and Parametros, and
 * ReportService fills Content and FileExtension.
 */
using System.Collections.Generic;

namespace Miratix.Kernel.Reports
{
    public class ParametroInfo
    {
        public string Name { get; set; }
        public List<string>  Values { get; set; }
        /// <summary>
        /// Values is left unset here, so it stays null unless the caller assigns it, yet
        /// ReportService reads it for every entry.
        /// </summary>
        public ParametroInfo()
        {
            Name = string.Empty;
        }
    }

    public class ReporteInfo
    {
        public string Path { get; set; }
        public string Format { get; set; }
        //Parametro contiene el nombre del campo y el listado de valores asociados a dicho campo
        public List<ParametroInfo> Parametros { get; set; }
        public string FileExtension { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Each string starts empty and Parametros starts as an empty list, so a report without
        /// parameters still renders without a null check.
        /// </summary>
        public ReporteInfo() {

            Path = string.Empty;

            Format = string.Empty;

            Parametros = new List<ParametroInfo>();

            FileExtension = string.Empty;

            Content = string.Empty;

        }

    }
}
