/*
 * Converts an Alreza remittance table into one collection record. It first sums the negative
 * "Importe" rows into a single credit, then walks the positive rows in file order and deducts that
 * credit from them until it is used up. Each row's invoice is looked up by folio, payment date and
 * receiver RFC, and attached with the amount that remains. Row-level problems are appended to an
 * error text instead of stopping the import, and that text is passed to UpdateCobranza. The base
 * class's Connection is opened lazily inside the loop and closed in the finally block.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using Miratix.Business.Translator;
using Miratix.Kernel;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Business;
using System;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel.Security;
using System.Text.RegularExpressions;
using System.Globalization;

namespace FensaLin.Custom.Credito
{
    /// <summary>
    /// Import format for Alreza CSV remittances. Negative amounts are added up as one credit and
    /// offset against positive rows in file order.
    /// </summary>
    public class CobranzaAlreza : Formato, ITranspilator
    {
        /// <summary>
        /// Trasformador de archivo CSV a objeto de cobranza
        /// </summary>
        /// <param name="transpiler">Diccionario de datos</param>
        public void Transpiler(TranspilerInfo transpiler)
        {
            Miratix.Kernel.Tracing.EventLog.WriteEntry("Transpiler data input", EventLogType.Debug);
            try
            {
                // Becomes true once the credit total has been fully consumed. From then on,
                // positive rows pass through with their full amount.
                bool flagImporteTotalValido = false;
                DataTable data = transpiler.DatasetInput.Data;
                decimal totalImportes = default(decimal);
                // Collects one message per rejected row. It is handed to UpdateCobranza at the end
                // rather than thrown.
                string errorProcess = "";

                if (data == null || data.Rows.Count == 0)                
                    throw new BusinessException("Conjunto de datos vacío");
               
                // Checked with the format key "ALREZA" before any offsetting, so an invalid file
                // fails before any invoice is touched.
                if (!ValidarSumaCantidadesNegativas(data, "ALREZA"))
                    throw new BusinessException("Importe total negativo supera el importe total negativo");

                // Rows are grouped by the Importe text itself, so identical negative values share
                // one group and are summed with the minus removed: two "-100.00" rows give one
                // group worth 200.
                var cantidadesNegativas = from row in data.AsEnumerable()
                                          .Where(r => r["Importe"].ToString().Contains("-"))
                                          group row by new
                                          {
                                              Encabezado = row["Importe"]
                                          }
                                            into result
                                          select new
                                          {
                                              Encabezado = result.Key.Encabezado,
                                              Importe = result.Sum(r => decimal.Parse(r["Importe"].ToString().Replace("-", string.Empty)))
                                          };

                // The credit is the total over all groups: rows "-100", "-100" and "-50" give 250.
                foreach (var item in cantidadesNegativas)
                {
                    totalImportes += item.Importe;
                }

                SessionInfo session = Sessions.GetSystemSession();

                LoadDefaultParamters(transpiler.DatasetInput);

                foreach (DataRow row in data.Rows)
                {
                    // Every whitespace character is stripped from the document number before it is
                    // used as the lookup folio.
                    string folio = Regex.Replace((string)row["Documento"], @"\s", "");
                    string fecha = (string)row["Fecha de documento"];
                    string importe = (string)row["Importe"];
                    decimal importeAnticipoParcial = default(decimal);

                    // An unparsable amount leaves 0, and the row is then skipped silently at the
                    // positive-amount check.
                    decimal.TryParse(importe, out importeAnticipoParcial);

                    // Only 10-character dates pass, matching "yyyy/MM/dd". A 10-character value
                    // with dashes still reaches ParseExact, which throws, and the outer catch
                    // wraps that as a format error.
                    if (fecha == string.Empty || fecha.Length != 10)
                    {
                        errorProcess += "-Fecha no definida para folio: " + folio;
                        continue;
                    }

                    // Negative rows were already counted in the credit total, so they are skipped
                    // here along with zero and unparsable amounts.
                    if (importeAnticipoParcial <= decimal.Zero)
                        continue;


                    if (this.Connection == null || this.Connection.State != System.Data.ConnectionState.Open)
                        this.Connection = Miratix.Data.DataServices.OpenConnection();

                    // Snapshot of the credit state. It is restored when the row later fails (no
                    // invoice, no detail, or a BusinessException), so a rejected row never
                    // consumes credit.
                    decimal totalImportesPrevio = totalImportes;
                    bool flagImporteTotalValidoPrevio = flagImporteTotalValido;
                    if (importeAnticipoParcial > decimal.Zero && totalImportes > decimal.Zero)
                    {
                        // The first row at least as large as the credit absorbs all of it: with a
                        // credit of 250, a 400 row is attached with 150 and the flag is set.
                        if (importeAnticipoParcial >= totalImportes && !flagImporteTotalValido)
                        {
                            importeAnticipoParcial -= totalImportes;
                            flagImporteTotalValido = true;
                        }
                        else
                        {
                            // The row is smaller than the remaining credit: with a credit of 250,
                            // a 100 row gives -150, so the credit drops to 150 and the row is
                            // attached with 0. A following 300 row then takes the first branch and
                            // is attached with 150.
                            if (!flagImporteTotalValido)
                            {
                                importeAnticipoParcial -= totalImportes;

                                if (string.Format("{0:0.00}", importeAnticipoParcial).Contains("-") || importeAnticipoParcial == decimal.Zero)
                                {
                                    // Removing the minus sign turns the negative remainder into
                                    // the credit still left to apply.
                                    totalImportes = decimal.Parse(importeAnticipoParcial.ToString().Replace("-", string.Empty));
                                    importeAnticipoParcial = default(decimal);
                                }
                                else
                                {
                                    totalImportes = default(decimal);
                                }

                                if (totalImportes == decimal.Zero)
                                    flagImporteTotalValido = true;
                            }
                        }
                    }

                    var dateCulture = CultureInfo.InvariantCulture;
                    DateTime fechaPago = DateTime.ParseExact(fecha, "yyyy/MM/dd", dateCulture); 

                    var comprobante = GetComprobante(folio.Replace(" ", string.Empty), fechaPago, RfcReceptor);

                    //ingresar cobranza y agregar comprobante

                    if (comprobante == null)
                    {
                        errorProcess += "-No se encontró comprobante para el folio: " + folio;
                        totalImportes = totalImportesPrevio;
                        flagImporteTotalValido = flagImporteTotalValidoPrevio;
                        continue;

                    }


                    try
                    {
                        // A new service is built per row on the shared connection, so it sees the
                        // connection that was just reopened if needed.
                        var comprobanteService = new ComprobanteFiscalService(Sessions.GetSystemSession().SessionID, Connection);
                        var comprobanteFiscalInfo = comprobanteService.GetDetail(comprobante);

                        if (comprobanteFiscalInfo != null)
                        AddComprobante(comprobanteFiscalInfo, importeAnticipoParcial);
                        else
                        {
                            totalImportes = totalImportesPrevio;
                            flagImporteTotalValido = flagImporteTotalValidoPrevio;
                        }

                    }
                    catch (BusinessException exApplicant)
                    {
                        errorProcess += " " + exApplicant.Message + " En Folio: " + folio;
                        totalImportes = totalImportesPrevio;
                        flagImporteTotalValido = flagImporteTotalValidoPrevio;
                    }
                 
                }

                // Runs once, after every row has been handled. Its JSON and identity become the
                // transpiler's output and result.
                CobranzaInfo info = UpdateCobranza(errorProcess);

                transpiler.DataOuput = info.GetJSON();
                transpiler.Result = info.Identity;
            }
            catch (BusinessException exs)
            {
                // Business errors propagate unchanged. Any other exception is wrapped as a generic
                // format error.
                throw exs;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al procesar el formato", ex);
            }
            finally
            {
                // Runs on success and on failure, so the connection opened lazily in the loop does
                // not stay open.
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }
        }
    }
}
