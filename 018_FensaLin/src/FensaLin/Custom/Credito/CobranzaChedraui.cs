/*
 * Converts a Chedraui remittance table into one collection record. The credit comes from the rows
 * whose "Factura." contains "COBRO PORTAL", summed by absolute "Importe.". Rows of type VF or MH
 * are then netted per invoice, so each folio is handled once with its signed total. The credit is
 * deducted from those totals in order until it is used up, the same way as a running offset. Each
 * invoice is looked up by folio and receiver RFC without a date, and per-folio problems are
 * collected into the error text passed to UpdateCobranza.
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

namespace FensaLin.Custom.Credito
{
    public class CobranzaChedraui : Formato, ITranspilator
    {
        /// <summary>
        /// Método que se encarga de ealizar la transformación de recibos de cobranza
        /// </summary>
        /// <param name="transpiler">Proveyó de diccionario de datos</param>
        public void Transpiler(TranspilerInfo transpiler)
        {
            Miratix.Kernel.Tracing.EventLog.WriteEntry("Transpiler data input", EventLogType.Debug);
            try
            {
                var data = transpiler.DatasetInput.Data;
                decimal totalImportes = default(decimal);
                decimal importeAnticipoParcial = default(decimal);
                bool flagImporteTotalValido = false;
                string errorResult = "";

                if ( data == null || data.Rows.Count == 0)
                    throw new BusinessException("Conjunto de datos vacío");


                SessionInfo session = Sessions.GetSystemSession();

                // Here the defaults are loaded before the negative-sum validation, which runs with
                // the key "CHEDRAUI".
                LoadDefaultParamters(transpiler.DatasetInput);

                if (!ValidarSumaCantidadesNegativas(data, "CHEDRAUI"))
                    throw new BusinessException("El importe total negativo es mayor al importe total positivo.");

                // Groups by "Tipo Mov." and strips the minus sign from each amount, so portal rows
                // of -300 and 300 both add 300 to the credit.
                var cantidadesNegativas = from row in data.AsEnumerable()
                                          .Where(r => r["Factura."].ToString().Contains("COBRO PORTAL"))
                                          group row by new {
                                                Encabezado = row["Tipo Mov."]
                                            }
                                            into result
                                            select new
                                            {
                                                Encabezado = result.Key.Encabezado,
                                                Importe = result.Sum(r => decimal.Parse(r["Importe."].ToString().Replace("-", string.Empty )))
                                            };

                foreach (var item in cantidadesNegativas)
                {
                    totalImportes += item.Importe;
                }

                // Only VF and MH rows are netted, keeping their signs: an invoice with rows 1000
                // and -200 yields 800.
                var query = from row in data.AsEnumerable()
                           .Where(r =>  (string)r["Tipo Mov."] == "VF" || (string)r["Tipo Mov."] == "MH")
                            group row by new
                            {
                                Folio = row["Factura."]
                            }
                                into result
                            select new
                            {
                                Folio = result.Key.Folio,
                                Suma = result.Sum(r => decimal.Parse(r["Importe."].ToString()))
                            };
                

                foreach(var result in query)
                {
                    var folio = (string)result.Folio;
                    var sumaImporte = result.Suma;

                    // A negative net total aborts the whole import, not just this folio. The
                    // BusinessException is rethrown unchanged by the outer catch.
                    if (sumaImporte.ToString().Contains("-"))
                    {
                        throw new BusinessException("El descuento es mayor al saldo deudor de la cuenta");
                    }

                    // Only a zero net total reaches this point. It is logged and skipped.
                    if (sumaImporte <= decimal.Zero)
                    {
                        errorResult +=  "-Importe incorrecto para el folio: -" + folio;
                        continue;
                    }

                    if (this.Connection == null || this.Connection.State != System.Data.ConnectionState.Open)
                        this.Connection = Miratix.Data.DataServices.OpenConnection();

                    // A null date makes the lookup rely on folio and RFC alone.
                    var comprobante = GetComprobante(folio, null, RfcReceptor);

                    if (comprobante == null)
                    {
                        errorResult += "-No se encontró comprobante para el folio: -" + folio;
                        continue;
                    }

                    // The snapshot is taken after the lookup, so a folio without an invoice never
                    // touches the credit. Later failures restore both values.
                    decimal totalImportesPrevio = totalImportes;
                    bool flagImporteTotalValidoPrevio = flagImporteTotalValido;
                    if (sumaImporte > decimal.Zero && totalImportes > decimal.Zero)
                    {
                        // With a credit of 500, a folio netting 800 is attached with 300. A folio
                        // netting 200 is attached with 0, leaving a credit of 300 for the next
                        // folio.
                        if (sumaImporte >= totalImportes && !flagImporteTotalValido)
                        {
                            sumaImporte -= totalImportes;
                            flagImporteTotalValido = true;
                        }
                        else
                        {
                            if (!flagImporteTotalValido)
                            {
                                sumaImporte -= totalImportes;

                                // The remainder's sign is read from its two-decimal text. Zero
                                // also marks the credit as exhausted.
                                if (string.Format("{0:0.00}", sumaImporte).Contains("-") || sumaImporte == decimal.Zero)
                                {
                                    totalImportes = decimal.Parse(sumaImporte.ToString().Replace("-", string.Empty));
                                    sumaImporte = default(decimal);
                                }
                                else
                                {
                                    totalImportes = default(decimal);
                                }

                                if (totalImportes == decimal.Zero)
                                    flagImporteTotalValido = true;
                            }
                        }

                        importeAnticipoParcial = sumaImporte;

                    }

                    // The amount attached is always the folio total after any deduction, whichever
                    // branch ran.
                    importeAnticipoParcial = sumaImporte;

                    try
                    {
                        var comprobanteService = new ComprobanteFiscalService(Sessions.GetSystemSession().SessionID, this.Connection);                    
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
                        errorResult += " " + exApplicant.Message + " En Folio: " + folio;
                        totalImportes = totalImportesPrevio;
                        flagImporteTotalValido = flagImporteTotalValidoPrevio;
                    }
                }

                // Called after all folios are handled, with the accumulated messages.
                CobranzaInfo info = UpdateCobranza(errorResult);

                transpiler.DataOuput = info.GetJSON();
                transpiler.Result = info.Identity;
            }
            catch (BusinessException exs)
            {
                throw exs;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al procesar el formato", ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }
        }
    }
}
