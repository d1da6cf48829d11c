/*
 * Builds a collection from a SAP export in which one document number can span several rows of
 * positive and negative net amounts. The whole table is first checked so that negative amounts do
 * not exceed positive ones. Each row with an amount is then matched to an invoice by document
 * number, document date and the receptor RFC loaded from the parameters. For each row, the net of
 * all rows sharing its document number is computed, and AddComprobante is called only on the rows
 * chosen by the rule below; DocOld carries the previous row's document number for that rule.
 * Errors are collected and passed to UpdateCobranza, whose saved collection fills the output.
 */
namespace FensaLin.Custom.Credito
{
    using System;
    using System.Linq;
    using Miratix.Kernel.Business;
    using Miratix.Business.Credito;
    using static Miratix.Kernel.Server;
    using Miratix.Kernel.Security;
    using Miratix.Kernel.Tracing;
    using Miratix.Data;
    using System.Data;
    using Miratix.Business.Translator;
    using Miratix.Business.Contabilidad;
    using System.Globalization;

    /// <summary>
    /// Transpilador de los comprobantes SAP
    /// </summary>
    public class CobranzaSAP : Formato, ITranspilator
    {
        /// <summary>
        /// Validation order matters: an empty table or a failed sign check throws before the
        /// parameters are even loaded.
        /// </summary>
        public void Transpiler(TranspilerInfo transpiler)
        {
            EventLog.WriteEntry("Transpiler data input", EventLogType.Information);
            try
            {
                DataTable DataInput = transpiler.DatasetInput.Data;

                if (DataInput == null || DataInput.Rows.Count == 0)
                    throw new BusinessException("Conjunto de datos vacío");

                // The check spans the whole table across all documents, and "SAP" selects the
                // IMPORTE NETO column. Equal positive and negative totals also fail it.
                if(!ValidarSumaCantidadesNegativas(DataInput, "SAP"))
                        throw new BusinessException("Importe negativo supera la cantidad en positivo");

                SessionInfo sessionInfo = Sessions.GetSystemSession();

                LoadDefaultParamters(transpiler.DatasetInput);

                string DocOld = "";
                string ErrorMSG = "";
                decimal importe = 0;
                decimal importeDecimal = 0;
                string restaFolio = "";
                decimal importeResta = 0;
                // Counts every row, including those skipped for a missing amount, so it equals the
                // row's position in the table. It is used both in error messages and as the Skip
                // count that looks for later rows.
                int numLineaExcel = 0;
                
                foreach (DataRow row in DataInput.Rows)
                {
                    numLineaExcel++;
                    object IMPORTE = row["IMPORTE NETO"];

                    // Rows with no amount are skipped entirely and do not update DocOld.
                    if (IMPORTE == DBNull.Value) continue;

                    string DOCUMENTO = (string)row["No DOCUMENTO"];
                    String FechaDoc = (string)row["FECHA DEL DOC"];

                    // The document date must be eight digits in year-month-day order. Any other
                    // text throws FormatException, which the outer handler turns into "Error al
                    // procesar el formato", stopping the import.
                    DateTime fechaConvert = DateTime.ParseExact(FechaDoc, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);   
                        
                    if (DOCUMENTO == null)
                    {
                        ErrorMSG = ErrorMSG + "-No se definio folio o fecha documento en registro No. " + numLineaExcel.ToString();
                        continue;
                    }

                    if (Connection == null || Connection.State != ConnectionState.Open)
                        Connection = DataServices.OpenConnection();

                    string comprobante = GetComprobante(DOCUMENTO, fechaConvert, RfcReceptor);

                    if (comprobante == null)
                    {
                        ErrorMSG = ErrorMSG + "-No se encontró comprobante para el folio: " + DOCUMENTO;
                        continue;
                    }

                    string noDoc = "";
                    int CantidadDocumentos = 0;

                    noDoc = (string)row["No DOCUMENTO"];

                    // The query is deferred, so it scans the whole table again for Count and for
                    // the loop. The net below therefore always covers every row of the document,
                    // not just the current one; rows whose amount is null contribute nothing.
                    var importes = from importe_ in DataInput.AsEnumerable()
                                   where importe_.Field<string>("No DOCUMENTO") == noDoc
                                   select new { importes_ = importe_.Field<string>("IMPORTE NETO"), noDoc_ = importe_.Field<string>("No DOCUMENTO") };

                    CantidadDocumentos = importes.Count();
                    importeDecimal = 0;
                    importeResta = 0;

                    foreach (var importes_ in importes)
                    {
                        if (importes_.importes_ != null)
                        {
                            // A minus anywhere in the text marks a deduction: the sign is stripped
                            // and the value is added to importeResta. For example, rows "1000" and
                            // "-200" for the same document give importeDecimal 1000, importeResta
                            // 200 and importe 800.
                            if (importes_.importes_.Contains("-"))
                            {
                                restaFolio = importes_.importes_.Replace("-", string.Empty);
                                importeResta += Convert.ToDecimal(restaFolio);
                            }
                            else if (!importes_.importes_.Contains("-"))
                            {
                                importeDecimal += Convert.ToDecimal(importes_.importes_);
                            }
                        }
                    }

                    // A deduction larger than the document's positive amount stops the
                    // whole import.
                    if (importeResta > importeDecimal)
                    {
                        throw new BusinessException("El importe a descontar del docto. " + DOCUMENTO + " es mayor al importe positivo");
                    }

                    importe = importeDecimal - importeResta;

                    // A document is added when it appears once, when it repeats the previous
                    // row's number, or on its last row with an amount. For two consecutive rows
                    // it is added on the second row, once both amounts are known.
                    bool ultimaFilaDoc = !DataInput.AsEnumerable().Skip(numLineaExcel).Any(r => r["IMPORTE NETO"] != DBNull.Value && r.Field<string>("No DOCUMENTO") == noDoc);
                    if(noDoc.Equals(DocOld) || CantidadDocumentos == 1 || ultimaFilaDoc)
                    {
                        try
                        {
                            ComprobanteFiscalService service = new ComprobanteFiscalService(Sessions.GetSystemSession().SessionID, Connection);
                            ComprobanteFiscalInfo data = service.GetDetail(comprobante);

                            if (data != null) AddComprobante(data, importe);
                        }
                        catch (BusinessException exception)
                        {
                            // A rejected document is recorded and the loop continues. Because of
                            // continue, DocOld is not updated for this row.
                            ErrorMSG = ErrorMSG + " " + exception.Message + " En Folio: " + DOCUMENTO;
                            continue;
                        }
                    }
                    
                    // Set after the add decision, so the next row compares against this row's
                    // document number.
                    DocOld = (string)row["No DOCUMENTO"];
                }

                // Receives every recorded row error. UpdateCobranza includes them in its message
                // only when no collection was ever created.
                CobranzaInfo cobranza = UpdateCobranza(ErrorMSG);

                transpiler.DataOuput = cobranza.GetJSON();
                transpiler.Result = cobranza.Identity;
            }
            catch (BusinessException exception)
            {
                throw exception;
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al procesar el formato", exception);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
    }
}
