/*
 * Reads fixed-width text into a DataTable. Read decodes the Base64 FileContent parameter to a
 * temporary file and reads its lines. For each field it cuts the characters from ColumnStart up to
 * ColumnEnd out of every line from StartRow on and stores them in a column named by field.Name.
 * Fields share table rows by position, and GetText does the cutting.
 */
using System;
using System.Data;
using System.Linq;
using Miratix.Kernel.Business;
using System.IO;

namespace Miratix.Business.Translator
{
    public class TextLineDriver: IDriver
    {
        /// <summary>
        /// Set by Read only when a FileContent parameter is present, so a later call that omits it
        /// reuses this value.
        /// </summary>
        public string FileContent;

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
                    }
                });

                if (FileContent == null)
                {
                    throw new BusinessException("File not found. Please add content to parameters collection");
                }
              
                var bytes = Convert.FromBase64String(FileContent);
                var tempFile = Path.GetTempPath() + Guid.NewGuid();
                File.WriteAllBytes(tempFile, bytes);

                string[] textLineas = System.IO.File.ReadAllLines(tempFile);

                var dataTable = new DataTable();

                fields.ToList().ForEach(field => dataTable.Columns.Add(new System.Data.DataColumn(field.Name)));

                fields.ToList().ForEach(field =>
                {
                    int i = 0;
                    int counter = 0;
                    foreach  (string linea in textLineas)
                    {
                        // counter is the 1-based line number; lines before StartRow are skipped,
                        // and row i counts lines from StartRow on.
                        if (++counter < field.StartRow)
                        {
                            continue;
                        }

                        DataRow dataRow;
                        var existRow = dataTable.Rows.Count >= i + 1;

                        if (existRow)
                        { 
                            dataRow = dataTable.Rows[i];
                        }
                        else
                        {
                            dataRow = dataTable.NewRow();
                        }

                        var data  = linea.ToCharArray();
                        // Turns a 1-based ColumnStart (inclusive) and ColumnEnd (exclusive) into
                        // 0-based inclusive bounds. Example: for the line "ABCDEFG", ColumnStart 2
                        // and ColumnEnd 5 give GetText(1, 3) = "BCD"; a shorter line yields only
                        // the characters it has.
                        dataRow[field.Name] = GetText(field.ColumnStart - 1, field.ColumnEnd - 2, data);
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
        /// Recursively appends cadena[start] and then the text after it, one call per character,
        /// until start passes end or the end of the array. A start beyond the line, or a start
        /// greater than end, gives an empty string. A negative start, which comes from ColumnStart
        /// 0, throws, and Read reports it as "Error reading data".
        /// </summary>
        public string GetText(int start, int end, char[] cadena)
        {
            string largeText=string.Empty;
            if (start <= end && start < cadena.Length)
            {
                largeText = cadena[start].ToString();
                largeText += GetText(++start, end, cadena);
            }
            return largeText;
        }
    }
}
