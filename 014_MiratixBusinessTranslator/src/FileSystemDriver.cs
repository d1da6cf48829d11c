/*
 * Parses delimited text into a DataTable. Read takes the file as Base64 text and a delimiter from
 * the parameter list, decodes the file to a temporary file and reads its lines. It fills one
 * column per field, named by field.Name, in the order the fields are given. Each field walks the
 * lines from its StartRow and takes its 1-based OrderColumn from each line as split by Split,
 * which keeps quoted sections whole; fields share table rows by position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using Miratix.Kernel.Business;

namespace Miratix.Business.Translator
{
    public class FileSystemDriver: IDriver
    {
        /// <summary>
        /// Set by Read from matching parameters and kept on the instance, so a later call that
        /// omits a parameter reuses the earlier value.
        /// </summary>
        public string FileContent;
        public string Delimiter;

        public void Execute(string sentence, ParameterInfo[] parameters, FieldInfo[] fields)
        {
            throw new NotImplementedException();
        }

        public DataTable ExecuteRead(string sentence, ParameterInfo[] parameters, FieldInfo[] fields)
        {
            throw new NotImplementedException();
        }

        public DataTable Read(ParameterInfo[] parameters, FieldInfo[] fields)
        {
            try
            {
                parameters.ToList().ForEach(parameter =>
                {
                    switch (parameter.Field)
                    {
                        case "FileContent":
                            FileContent = parameter.Value;
                            break;
                        case "Delimiter":
                            // Falls back to DefaultValue when Value is null. Only the first
                            // character is used for splitting, and an empty string makes First()
                            // throw, which is reported as "Error reading data".
                            Delimiter = parameter.Value ?? parameter.DefaultValue;
                            break;
                    }
                });

                if (FileContent == null)
                {
                    throw new BusinessException("File not found. Please add content to parameters collection");
                }
                if (Delimiter == null)
                {
                    throw new BusinessException("Delimiter text not found. Please add content to parameters collection");
                }

                var bytes = System.Convert.FromBase64String(FileContent);
                var tempFile = Path.GetTempPath() + Guid.NewGuid();
                File.WriteAllBytes(tempFile, bytes);

                var textLineas = System.IO.File.ReadAllLines(tempFile);

                var dataTable = new DataTable();

                fields.ToList().ForEach(field => dataTable.Columns.Add(new System.Data.DataColumn(field.Name)));

                fields.ToList().ForEach(field =>
                {
                    int i = 0;
                    int counter = 0;
                    foreach (string linea in textLineas)
                    {
                        if (++counter < field.StartRow)
                        {
                            continue;
                        }

                        DataRow dataRow;
                        // Row i holds the i-th line from this field's StartRow, so fields with
                        // different StartRow values put different source lines into the same row.
                        var existRow = dataTable.Rows.Count >= i + 1;

                        if (existRow)
                        {
                            dataRow = dataTable.Rows[i];
                        }
                        else
                        {
                            dataRow = dataTable.NewRow();
                        }

                        string[] columns = Split(linea, Delimiter.ToCharArray().First(), new char[] { '\"', '\'' });

                        if (columns.Length > 0)
                        {
                            // OrderColumn is 1-based; a line with too few columns leaves this cell
                            // null, but the row is still added.
                            if ((field.OrderColumn - 1) < columns.Length)
                            {
                                dataRow[field.Name] = columns[field.OrderColumn - 1];    
                            }
                        }

                        if (!existRow)
                        {
                            dataTable.Rows.Add(dataRow);
                        }

                        i++;
                    }

                });

                File.Delete(tempFile);

                return dataTable;
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error reading data ", e);
            }
        }

  

        public void Write(ParameterInfo[] parameters, FieldInfo[] fields, DataTable data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Splits on separator except inside a run that is opened by any character of separators
        /// and closed by that same character; the quote characters stay in the output. Example:
        /// "a,'b,c',d" with ',' gives "a", "'b,c'" and "d". A trailing separator yields a final
        /// empty element, and an empty string yields one empty element.
        /// </summary>
        public static string[] Split(String cadena, char separator, char[] separators = null)
        {
            // ini is where the current piece starts in cadena and lon is its length so far.
            int ini = 0;
            int lon = 0;
            var logicalSeparator = false;
            char? logicalSep = null;
            var lista = new List<String>();
            foreach (char letra in cadena.ToCharArray())
            {
                if (separators != null && Array.IndexOf(separators, letra) != -1 && !logicalSeparator)
                {
                    logicalSep = letra;
                    logicalSeparator = true;
                    lon++;
                }
                else if (letra == separator && !logicalSeparator)
                {
                    lista.Add(GetCadena(cadena, ini, lon));
                    ini = ini + lon + 1;
                    lon = 0;
                }
                else
                {
                    // Only the character that opened the run closes it; the other quote character
                    // inside the run is kept as text.
                    if (separators != null && letra == logicalSep)
                    {
                        logicalSeparator = !logicalSeparator;
                    }
                    lon++;
                }
            }
            lista.Add(GetCadena(cadena, ini, lon));
            return lista.ToArray();
        }

        /// <summary>
        /// fin goes straight to Substring as a length, not as an end index.
        /// </summary>
        public static string GetCadena(string cadena, int ini, int fin)
        {
            var myHello = cadena.Substring(ini, fin);
            return myHello;
        }

    }
}
