/*
 * Reads one worksheet of an Excel workbook into a DataTable through Excel COM automation. Read
 * takes the workbook as Base64 text, plus a file extension and sheet name, from the parameter
 * list. It writes the bytes to a temporary file, opens that file in a hidden Excel instance and
 * fills one table column per field in OrderResult order. Each field reads its spreadsheet column
 * downward from StartRow and shares table rows by position with the fields before it; GetLetter
 * turns the field's column number into the letter that addresses the range.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Miratix.Kernel.Business;
using Excel = Microsoft.Office.Interop.Excel;

namespace Miratix.Business.Translator
{
    public class ExcelDriver: IDriver
    {
        /// <summary>
        /// These three fields are set by Read only when a matching parameter is present and are
        /// kept on the instance, so a later call that omits one reuses the earlier value.
        /// </summary>
        public string FileContent;
       
        public string Extension;
        public string Sheet;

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
                        case "Extension":
                            Extension = parameter.Value;
                            break;
                        case "Sheet":
                            Sheet = parameter.Value;
                            break;

                    }
                });

                if (FileContent == null)
                {
                    throw new BusinessException("File not found. Please add content to parameters collection");
                }
                if (Extension == null)
                {
                    throw new BusinessException("Extension file not found. Please add content to parameters collection");
                }
                if (Sheet == null)
                {
                    throw new BusinessException("Parameter Sheet not found. Please add content to parameters collection");
                }

                var bytes = Convert.FromBase64String(FileContent);
                // GetTempPath ends with a directory separator, so Extension "xlsx" gives a path
                // such as <temp>\<new guid>.xlsx; GetFileName drops any directory part of
                // Extension.
                var tempFile = Path.GetTempPath() + Guid.NewGuid() + "." + Path.GetFileName(Extension);
                File.WriteAllBytes(tempFile, bytes);

               
                Excel.Application xlApp = null;
                Excel.Workbook xlWorkbook = null;
                Excel.Worksheet xlWorksheet = null;
                var dataTable = new DataTable();
                try
                {
                    // Starts a new Excel instance through COM by class ID; alerts and visibility
                    // are turned off so no prompt appears during automation.
                    xlApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                    xlApp.DisplayAlerts = false;
                    xlApp.Visible = false;
                    xlWorkbook = xlApp.Workbooks.Open(tempFile);
                    xlWorksheet = xlWorkbook.Sheets[Sheet];
                    fields.OrderBy(f => f.OrderResult).ToList().ForEach(field => dataTable.Columns.Add(new System.Data.DataColumn(field.Name)));

                    fields.OrderBy(f => f.OrderResult).ToList().ForEach(field =>
                    {
                        int rowI = field.StartRow;
                        int i = 0;
                        var letter = GetLetter(field.OrderColumn, true);
                        // rowI only grows, so this loop ends through the return below and not
                        // through the -1 test.
                        while (rowI != -1)
                        {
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

                            var cell = xlWorksheet.Range[letter + ":" + letter].Cells[rowI].Value;
                            // A blank cell ends this field only when it falls past the last
                            // existing table row; blanks within rows an earlier field created are
                            // stored as empty strings. Example: field one has values in rows 2–4,
                            // so three rows exist; a second field blank at row 4 writes "" into
                            // row index 2, then stops at row 5 where i is 3. A later field with
                            // more values extends the table.
                            if ((cell == null) && (dataTable.Rows.Count == i))
                            {
                                // Leaves only the per-field lambda; the remaining fields still
                                // run.
                                return;
                               
                            }


                            dataRow[field.Name] = cell ?? string.Empty;
                            if (!existRow)
                            {
                                dataTable.Rows.Add(dataRow);
                            }

                            rowI++;
                            i++;
                        }

                    });

                }
                finally
                {
                    // Runs even when reading fails, so Excel is closed and the temporary file
                    // removed on every path past the file write.
                    if (xlWorkbook != null)
                        xlWorkbook.Close();

                    if (xlApp != null)
                        xlApp.Quit();

                    File.Delete(tempFile);
                }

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
        /// Turns a 1-based column number into spreadsheet letters in bijective base 26, with 65
        /// ('A') or 97 ('a') as the base character. Example: 28 becomes 27, giving 'B' and leaving
        /// 1, then 0 gives 'A', so the result is "AB"; 26 gives "Z". Zero or a negative number
        /// returns an empty string.
        /// </summary>
        private string GetLetter(int number, bool isCaps=false)
        {
            var letters = string.Empty;
            while (number > 0)
            {
                number--;
                letters = (char)((isCaps ? 65 : 97) + number % 26) + letters;
                number /= 26;
            }
            return letters;
        }
    }
}
