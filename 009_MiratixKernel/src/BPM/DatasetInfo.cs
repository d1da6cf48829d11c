/*
 * Catalog definition of a dataset: its scope, owning document and version, type, expression,
 * object number, offline expression and Agrupador flag. It also holds lists of parameters, fixed
 * values, column names, entity fields and entity filters. The constructor fills every string and
 * list, so a caller can add to any list at once without a null check.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Kernel.BPM
{
    public class DatasetInfo : CatalogInfo
    {
        public string Nombre { get; set; }
        public string Ambito { get; set; }
        public int IdDocumento { get; set; }
        public int Version { get; set; }
        public string Tipo { get; set; }
        public string Expresion { get; set; }
        public int Objeto { get; set; }
        public string OfflineExpression { get; set; }
        public bool Agrupador { get; set; }
        public List<DatasetParametro> Parametros { get; set; }
        public List<DatasetValor> Valores { get; set; }
        public List<string> Columnas { get; set; }
        public List<DatasetCampo> CamposEntidad { get; set; }
        public List<DatasetFiltro> FiltrosEntidad { get; set; }

        public DatasetInfo() : base()
        {
            Nombre = string.Empty;
            // Ambito is the only string given a non-empty default, so any code that tests the
            // scope sees "G" on a new instance rather than an empty string.
            Ambito = "G";
            Tipo = string.Empty;
            Expresion = string.Empty;
            OfflineExpression = string.Empty;
            Parametros = new List<DatasetParametro>();
            Valores = new List<DatasetValor>();
            Columnas = new List<string>();
            CamposEntidad = new List<DatasetCampo>();
            FiltrosEntidad = new List<DatasetFiltro>();
        }
    }
}
