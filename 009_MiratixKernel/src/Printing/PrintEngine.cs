using System;
using System.Data;
using System.Globalization;
using System.Text;

namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Procesa una plantilla para una impresora matricial
    /// </summary>
    public class PrintEngine
    {

        /// <summary>
        /// Reporte
        /// </summary>
        private Report Report
        {
            get;
            set;
        }

        /// <summary>
        /// Datos
        /// </summary>
        private DataTable Data
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PrintEngine()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="report"></param>
        public PrintEngine(Report report)
        {
            Report = report;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="report"></param>
        /// <param name="data"></param>
        public PrintEngine(Report report, DataTable data)
        {
            Report = report;
            Data = data;
        }

        /// <summary>
        /// Verifica si se puede ejecutar el proceso de impresión
        /// </summary>
        /// <returns></returns>
        private bool IsValid()
        {

            if (Report == null)
                throw new PrintingException("No se establecido la propiedad Report.");

            if (Data == null)
                throw new PrintingException("No se especificó el dataset para el informe.");
            
            return true;

        }

        /// <summary>
        /// Formatea un valor, envolviéndolo entre comillan simples si es una cadena
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string FormatValue(object value)
        {
            // Strings are quoted with embedded quotes doubled so they can be used in DataView and
            // Compute filter expressions, for example O'Neil becomes 'O''Neil'.
            if (value is string)
                return "'" + value.ToString().Replace("'", "''") + "'";
            else if (value is DateTime)
                return "#" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "#";
            else
                return Convert.ToString(value, CultureInfo.InvariantCulture);

        }

        /// <summary>
        /// Obtiene la alienación del texto a partir de una cadena
        /// </summary>
        /// <param name="alignment"></param>
        /// <returns></returns>
        private Alignment GetAlignment(string alignment)
        {
            switch (alignment)
            {
                case "left": return Alignment.Left;
                case "right": return Alignment.Right;
                case "center": return Alignment.Center;
                // Unknown or missing values fall back to left alignment.
                default: return Alignment.Left;
            }
        }

        /// <summary>
        /// Inserta golpes de línea en StringBuilder
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="cantidad"></param>
        private void InsertLines(StringBuilder sb, int cantidad)
        {
            // Zero or a negative count appends nothing.
            for (int i = 1; i <= cantidad; i++)
            {
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Formatea y ajusta el tamaño de un valor, de acuerdo a su tipo, el formato y la alineación
        /// </summary>
        /// <param name="value"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private string FormatValue(object value, ReportObject obj)
        {

            // Value must not be null; DBNull and missing rows are turned into an empty string
            // earlier by GetFieldValue.
            string strValue = value.ToString();
            
            // formatear
            if (obj is IFormattableField)
            {

                IFormattableField fieldObject = (IFormattableField)obj;

                // verificar si el valor es un numérico
                if (value is decimal | value is int | value is double)
                {
                    // Integers and doubles are widened to decimal so one format string works for
                    // all numeric types.
                    strValue = Convert.ToDecimal(value).ToString(fieldObject.Format);
                }
                else if (value is DateTime)
                {
                    strValue = ((DateTime)value).ToString(fieldObject.Format);
                }
                else if (value is string)
                {
                    strValue = (string)value;
                }

            }

            // verificar longitud
            if (strValue.Length > obj.Lenght)
                strValue = strValue.Substring(0, obj.Lenght);

            switch (obj.TextAlign)
            {
                case Alignment.Left:
                    strValue = strValue.PadRight(obj.Lenght);
                    break;
                case Alignment.Right:
                    strValue = strValue.PadLeft(obj.Lenght);
                    break;
                case Alignment.Center:
                    // An odd leftover space goes on the left, for example length 7 and "abcd" give
                    // 2 spaces then "abcd" then 1 space.
                    int dif = obj.Lenght - strValue.Length;
                    int izq = 0;
                    int der = 0;
                    if (dif > 0)
                    {
                        izq = dif / 2;
                        der = dif / 2;
                    }
                    // When the text already fills the field, dif is 0 and no padding is added.
                    if (dif % 2 > 0)
                        izq++;
                    string s1 = String.Empty.PadLeft(izq);
                    string s2 = String.Empty.PadLeft(der);
                    strValue = s1 + strValue + s2;
                    break;
                default:
                    // An undefined alignment value prints nothing at all for the object.
                    return String.Empty;
            }


            return strValue;
        }

        /// <summary>
        /// Obtiene el valor de un campo, evitando arrojar una excepción si no existe
        /// </summary>
        /// <param name="field"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        private object GetFieldValue(ReportField field, int row)
        {
            // Rows past the end of the data give an empty string instead of throwing, so header
            // and footer can use row 0 even with no data.
            if ((row + 1) <= Data.Rows.Count)
            {
                DataRow dr = Data.Rows[row];
                // A missing column, unlike a missing row, still throws.
                if (!Data.Columns.Contains(field.FieldName))
                    throw new PrintingException("El campo '" + field.FieldName + "' no existe en el origen de datos proporcionado.");
                else if (dr[field.FieldName] != System.DBNull.Value)
                    return dr[field.FieldName];
                else
                    return String.Empty;
            }
            else
                return String.Empty;
        }

        /// <summary>
        /// Obtiene el valor de un agregado
        /// </summary>
        /// <param name="aggregate"></param>
        /// <returns></returns>
        private decimal GetAggregateValue(ReportAggregate aggregate)
        {

            // Compute runs over the whole table, not the current group, unless the template's
            // filter restricts it.
            object val = Data.Compute(aggregate.Expression, aggregate.Filter);

            // si no existe el campo, evitar que se arrojen excepciones
            if (val == DBNull.Value)
                val = (double)0;

            return Convert.ToDecimal(val);
        }

        /// <summary>
        /// Obtiene el código de escape para un objeto de código de impresión
        /// </summary>
        /// <param name="escapeCode"></param>
        /// <returns></returns>
        private string GetEscapeCode(ReportEscapeCode escapeCode)
        {
            // Only the first character of each comma-separated piece is used, for example "C,X"
            // becomes ESC C X.
            string[] cods = escapeCode.Code.Split(new char[] { ',' });
            string sec = string.Empty;
            foreach (string cod in cods)
            {
                sec += cod[0].ToString();
            }
            return "\x1B" + sec;
        }

        /// <summary>
        /// Imprime los elementos de una sección
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="sb"></param>
        /// <param name="row"></param>
        /// <param name="sectionHeight"></param>
        private void PrintObjects(ReportObjectCollection objects, StringBuilder sb, int row, int sectionHeight)
        {
            if (objects.Count > 0)
            {
                // Objects are ordered by line then column through the collection's sorting, so the
                // first and last keys bound the section.
                int ln = objects.Keys[0].Line;
                int lastLine = objects.Keys[objects.Count - 1].Line;
                int currentLine = ln;
                int col = 0;

                // Blank lines fill from the top of the section down to the first used line.
                InsertLines(sb, ln);

                for (int j = 0; j <= objects.Count - 1; j++)
                {
                    ReportObject obj = objects.Keys[j];

                    // insertar líneas
                    if (obj.Line > currentLine)
                    {
                        InsertLines(sb, obj.Line - currentLine);
                        currentLine = obj.Line;
                        // Column tracking restarts at 0 on each new line so spaces are counted
                        // from the left margin.
                        col = 0;
                    }

                    // insertar espacios
                    if (obj.Column > col)
                    {
                        int lenSpace = obj.Column - col;
                        string s = String.Empty.PadLeft(lenSpace);
                        sb.Append(s);
                    }
                    col = obj.Column + obj.Lenght;

                    if (obj is ReportLabel)
                    {
                        ReportLabel rl = (ReportLabel)obj;
                        sb.Append(FormatValue(rl.Text, rl));
                    }
                    else if (obj is ReportField)
                    {
                        ReportField rf = (ReportField)obj;
                        object val = GetFieldValue(rf, row);
                        sb.Append(FormatValue(val, rf));
                    }
                    else if (obj is ReportAggregate)
                    {
                        ReportAggregate agg = (ReportAggregate)obj;
                        decimal val = GetAggregateValue(agg);
                        sb.Append(FormatValue(val, agg));
                    }
                    else if (obj is ReportEscapeCode)
                    {
                        ReportEscapeCode ec = (ReportEscapeCode)obj;
                        string val = GetEscapeCode(ec);
                        sb.Append(FormatValue(val, ec));
                    }

                }

                // Pads the section to its height; the number of lines appended assumes Line is
                // counted from 0 within the section. An empty section adds blank lines for its height.
                for (int i = 1; i <= sectionHeight - lastLine; i++)
                {
                    sb.AppendLine();
                }
            }
            else
                InsertLines(sb, sectionHeight);
        }

        /// <summary>
        /// Genera el encabezado del informe
        /// </summary>
        /// <param name="sb"></param>
        private void GenerateHeader(StringBuilder sb)
        {
                        
            // Each control sequence is followed by a space, which prints as a blank at the start
            // of the output.
            sb.Append(EscapeCodes.Reset + " ");

            // establecer el tamaño del tipo de letra
            switch (Report.FontSize)
            {
                case 5:
                    sb.Append(EscapeCodes.CPI5 + " ");
                    break;
                case 6:
                    sb.Append(EscapeCodes.CPI06 + " ");
                    break;
                case 10:
                    sb.Append(EscapeCodes.CPI10 + " ");
                    break;
                case 12:
                    sb.Append(EscapeCodes.CPI12 + " ");
                    break;
                case 15:
                    sb.Append(EscapeCodes.CPT15 + " ");
                    break;
                default:
                    // Any size not listed falls back to 12 characters per inch, the constructor
                    // default.
                    sb.Append( EscapeCodes.CPI12 + " ");
                    break;
            }

            // ajustar el espaciado entre líneas
            if (Report.LineSpacing != "")
            {
                switch (Report.LineSpacing)
                {
                    case "1/8":
                        sb.Append(EscapeCodes.LineSpace_1_8 + " ");
                        break;
                    case "1/6":
                        sb.Append(EscapeCodes.LineSpace_1_6 + " ");
                        break;
                    case "1/3":
                        sb.Append(EscapeCodes.LineSpace_1_6especial + " ");
                        break;
                    default:
                        
                        // Any value other than the three fractions must be an integer; other text
                        // makes Convert.ToInt32 throw.
                        if(Convert.ToInt32(Report.LineSpacing)>0)
                        {
                            int espaciado = Convert.ToInt32(Report.LineSpacing);
                            // The number is appended as decimal digits, not as a single byte.
                            sb.Append(EscapeCodes.LineSpacing + espaciado + " ");
                        }
                        break;
                }
            }
            PrintObjects(Report.Header.Objects, sb, 0, Report.Header.Height);
        }

        /// <summary>
        /// Obtiene el valor del grupo
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="groupFields"></param>
        /// <returns></returns>
        private string GetGroupValue(string[] groupFields, DataRow dr)
        {
            string value = String.Empty;
            foreach (string s in groupFields)
            {
                if (value.Length > 0) value += "|";
                // Group keys join field values with "|"; every group field must exist as a column
                // or the indexer throws.
                value += dr[s.Trim()].ToString();
            }
            return value;
        }

        /// <summary>
        /// Obtiene un filtro para los grupos
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="groupFields"></param>
        /// <returns></returns>
        private string GetGroupFilter(string[] groupFields, DataRow dr)
        {
            string filter = String.Empty;
            foreach (string s in groupFields)
            {
                if (filter.Length > 0) filter += " AND ";
                // Builds a DataView filter such as Campo1='A' AND Campo2=5; values are written in
                // the invariant culture and nulls use IS NULL.
                object v = dr[s.Trim()];
                if (v == DBNull.Value)
                    filter += s.Trim() + " IS NULL";
                else
                    filter += s.Trim() + "=" + FormatValue(v);
            }
            return filter;
        }

        /// <summary>
        /// Imprime los elementos del informe agrupados
        /// </summary>
        /// <param name="sb"></param>
        private void GenerateGroup(StringBuilder sb)
        {
            string grupo = Report.GroupHeader.Field;
            System.Collections.ArrayList registros = new System.Collections.ArrayList();
            
            // es posible utilizar esta función para agrupar por varios campos
            string[] grupos = grupo.Split(new char[] { ',' });

            // Groups print in order of their first row in the table, each group once, tracked by
            // its joined key.
            foreach (DataRow dr in Data.Rows)
            {
                string grupoValue = GetGroupValue(grupos, dr);

                // verificar si ya se generó el informe para este grupo
                if (!registros.Contains(grupoValue))
                {


                    int currentRow = Data.Rows.IndexOf(dr);

                    // obtener un filtro que defina el grupo
                    string grupoFilter = GetGroupFilter(grupos, dr);

                    // contar el número de observaciones que satisfacen el filtro
                    DataView dv = new DataView(Data, grupoFilter, String.Empty, DataViewRowState.CurrentRows);

                    // establecer cuánto hay disponible para detalles
                    int alturaDetail = Report.PaperHeight - Report.GroupHeader.Height - Report.GroupFooter.Height;
                    int alturaFila = Math.Max(1, Report.Detail.Height);
                    int filasPorPagina = alturaDetail / alturaFila;

                    // calcular cuántos reportes debemos obtener, pues puede pasar que el grupo rebase el tamaño de página
                    int reportes = (int)Math.Ceiling((decimal)dv.Count / (decimal)filasPorPagina);

                    // imprimir reportes para el grupo
                    for (int i = 1; i <= reportes; i++)
                    {

                        // encontrar la cantidad de registros detalle
                        int detalles = 0;

                        if ((i * filasPorPagina) > dv.Count)
                        {
                            // On the last page only the remainder is printed, for example 50 rows
                            // with 39 per page gives 39 then 11.
                            detalles = dv.Count % filasPorPagina;
                        }
                        else
                        {
                            detalles = filasPorPagina;
                        }

                        // establecer el studio inicial
                        int inicioIndice = filasPorPagina * (i - 1) + 1;
                        int finIndice = inicioIndice + detalles - 1;

                        // imprimir encabezado del grupo
                        PrintObjects(Report.GroupHeader.Objects, sb, currentRow, Report.GroupHeader.Height);

                        // generar detalles para este grupo
                        GenerateGroupDetail(sb, grupoFilter, inicioIndice, finIndice);

                        // encontrar cuántas líneas se deben insertar entre la última fila del detalle y el pie del grupo
                        int insert = Report.PaperHeight - Report.GroupHeader.Height - detalles * alturaFila - Report.GroupFooter.Height;

                        // si el número de hojas es mayor al actual, el espacio del pie del grupo se deja en blanco
                        if (i < reportes)
                            insert += Report.GroupFooter.Height;

                        // insertar líneas intermedias
                        InsertLines(sb, insert);

                        // imprimir pie del grupo
                        if (i == reportes)
                            PrintObjects(Report.GroupFooter.Objects, sb, currentRow, Report.GroupFooter.Height);

                        // añadir a la lista de registros procesados
                        registros.Add(grupoValue);
                        
                    }
                }
            }
        }

        /// <summary>
        /// Genera los datos a imprimir
        /// </summary>
        /// <param name="sb"></param>
        private void GenerateDetail(StringBuilder sb)
        {

            // Grouping is used when either group section has objects, even if the template has no
            // group field.
            if (Report.GroupHeader.Objects.Count > 0 | Report.GroupFooter.Objects.Count > 0)
                GenerateGroup(sb);
            else
                for (int i = 0; i <= Data.Rows.Count - 1; i++)
                {
                    PrintObjects(Report.Detail.Objects, sb, i, Report.Detail.Height);
                }

        }

        /// <summary>
        /// Imprime los elementos de detalle de un grupo
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="groupFilter"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        private void GenerateGroupDetail(StringBuilder sb, string groupFilter, int startIndex, int endIndex)
        {


            int sectionHeight = Report.Detail.Height;
            ReportObjectCollection objects = Report.Detail.Objects;

            // filtrar registros de detalle para este grupo
            DataView dv = new DataView(Data, groupFilter, "", DataViewRowState.CurrentRows);

            for (int i = startIndex - 1; i <= endIndex - 1; i++)
            {
                DataRowView drv = dv[i];
                DataRow dr = drv.Row;
                // encontrar en la tabla principal el índice de esta fila
                int rowIndex = Data.Rows.IndexOf(dr);
                // imprimir
                PrintObjects(objects, sb, rowIndex, sectionHeight);
            }

        }

        /// <summary>
        /// Imprime los elementos del pie
        /// </summary>
        /// <param name="sb"></param>
        private void GenerateFooter(StringBuilder sb)
        {

            int sectionHeight = Report.Footer.Height;
            ReportObjectCollection objects = Report.Footer.Objects;

            // Footer fields read row 0, while aggregates use the whole table.
            PrintObjects(objects, sb, 0, sectionHeight);

        }

        /// <summary>
        /// Imprime el informe en un string y lo devuelve
        /// </summary>
        /// <returns></returns>
        private string GenerateString()
        {

            StringBuilder sb = new StringBuilder();
            
            GenerateHeader(sb);
            
            GenerateDetail(sb);

            GenerateFooter(sb);

            return sb.ToString();

        }

        /// <summary>
        /// Ejecuta el proceso de impresión
        /// </summary>
        public string GetReportString()
        {
            string ret = "";

            try
            {
                // IsValid throws instead of returning false, so a missing report or missing data
                // always reaches the caller as an exception.
                if (IsValid())
                {                    
                    ret = GenerateString();                    
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret;
        }

    }
}
