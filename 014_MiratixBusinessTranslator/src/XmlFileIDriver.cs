/*
 * Reads an XML document, passed as base64 text in the FileContent parameter, into a DataTable
 * whose columns are the fields' names. Read decodes the content and round-trips it through a
 * temporary file. For each field it then collects matching values with the recursive GetElements
 * and puts the nth value in row n. Fields therefore line up by position, not by shared parent
 * element. Only Read is implemented; the other IDriver members throw NotImplementedException.
 */
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Miratix.Business.Translator
{
    public class XmlFileIDriver : IDriver
    {
        /// <summary>
        /// Set only from the parameters in Read and never cleared, so a call without a FileContent
        /// parameter reuses the content from the previous call on the same instance.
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
            DataTable result;

            try
            {
                // Only a parameter whose Field is "FileContent" is used; if several match, the
                // last one wins.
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

                // Invalid base64 throws a FormatException here, which the general catch wraps in a
                // BusinessException.
                byte[] bytes = Convert.FromBase64String(FileContent);
                var fileName = Path.GetTempPath() + Guid.NewGuid().ToString();

                File.WriteAllBytes(fileName, bytes);
                var stream = File.ReadAllText(fileName);
                XDocument xDoc = XDocument.Parse(stream);
                DataTable dataTable = new DataTable();

                fields.ToList().ForEach(field =>
                {
                    // Columns take field.Name, while values are located by field.Field; a
                    // duplicate Name throws, which is wrapped as "Error reading data".
                    dataTable.Columns.Add(new DataColumn(field.Name));
                });

                fields.ToList().ForEach(field =>
                {
                    List<string> elements = new List<string>();

                    //Seek elements
                    foreach (XElement item in xDoc.Elements())
                    {
                        GetElements(item, field.Field, elements);
                    }

                    int i = 0;
                    foreach (var element in elements)
                    {
                        // Row i is reused if an earlier field already created it, otherwise a new
                        // row is appended. If field A finds 3 values and field B finds 2, the
                        // table has 3 rows and B is DBNull in row 3.
                        bool hasExistingRowInBuffer = dataTable.Rows.Count >= i + 1;
                        var buffer_row = (hasExistingRowInBuffer) ? dataTable.Rows[i] : dataTable.NewRow();

                        buffer_row[field.Name] = element;

                        if (!hasExistingRowInBuffer)
                        {
                            dataTable.Rows.Add(buffer_row);
                        }

                        i++;
                    }

                });

                File.Delete(fileName);
                result = dataTable;
            }
            catch (BusinessException ex)
            {
                // Rethrown as is, so messages like "File not found" are not wrapped as "Error
                // reading data".
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error reading data ", ex);
            }

            return result;

        }

        public void Write(ParameterInfo[] parameters, FieldInfo[] fields, DataTable data)
        {
            throw new NotImplementedException();
        }

        private void GetElements(XElement xElement, string path, List<string> elements)
        {
            string[] nodes = path.Split('/');
            XAttribute attribute;

            //Seek by elements
            if (xElement.HasElements && xElement.Name.LocalName == nodes[0])
            {
                // Follows only children whose local name is the second segment, passing the path
                // without its first segment.
                xElement.Elements().Where(x => x.Name.LocalName == nodes[1]).ToList().ForEach(item => GetElements(item, path.Substring(nodes[0].Length + 1), elements));
            }
            //Seek by attribute
            else if((attribute = xElement.Attribute(nodes[0].StartsWith("@") ? nodes[0].Substring(1) : nodes[0])) != null)
            {
                elements.Add(attribute.Value ?? string.Empty);
            }
            //Seek by name
            else if(nodes.Length == 1 && !nodes[0].StartsWith("@") && xElement.Name.LocalName == nodes[0])
            {
                // XElement.Value concatenates all descendant text.
                elements.Add(xElement.Value);
            }
            //Level up
            else if(nodes.Length == 2)
            {
                GetElements(xElement, path.Substring(nodes[0].Length + 1), elements);
            }
        }
    }
}
