/*
 * Converts a Fresko spreadsheet in which each row's "DD" column holds a whole comma-separated
 * line. Only lines with exactly 14 fields whose ninth field is "ENTRADA LINEA" are processed. The
 * folio and amount are taken from fields 11 and 13. Each folio is looked up by folio and receiver
 * RFC without a date and attached with its full amount, with no credit offsetting. Missing folios,
 * bad amounts, missing invoices and business errors are appended to a message text that is passed
 * to UpdateCobranza.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using Miratix.Business.Translator;
using Miratix.Kernel;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Business;
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Security;

namespace FensaLin.Custom.Credito
{
    public class CobranzaFreskoXls : Formato, ITranspilator
    {
        public void Transpiler(TranspilerInfo transpiler)
        {
            Miratix.Kernel.Tracing.EventLog.WriteEntry("Transpiler data input", EventLogType.Debug);
            try
            {
	            var data = transpiler.DatasetInput.Data;
	            if ( data == null || data.Rows.Count == 0)
		            throw new BusinessException("Conjunto de datos vacío");

	            SessionInfo session = Sessions.GetSystemSession();

	            LoadDefaultParamters(transpiler.DatasetInput);

                // Counts every table row, including ones filtered out, so the record number in
                // messages is the row's 1-based position in the table.
                int invoiceLine = 0;
                string folioString = "";

                foreach (DataRow dr in data.Rows)
                {

                    // Incremented before any filter, so skipped rows still advance the count.
                    invoiceLine++;

                    string folioFactura = (string)dr["DD"];

                    // A plain comma split means a field containing a comma changes the count, and
                    // that row is skipped silently by the 14-field check.
                    var dataFolioFactura = folioFactura.Split(',');
                    if (dataFolioFactura.Length == 14)
                    {
                        if (dataFolioFactura[8].Equals("ENTRADA LINEA"))
                        {

                            string folio = "";
                            string fechaVencimiento = "";
                            string codigoUsuario = "";
                            string importe = "";
                            decimal importeAnticipoParcial = default(decimal);
                            fechaVencimiento = dataFolioFactura[0];
                            folio = dataFolioFactura[11];
                            importe = dataFolioFactura[13];

                            // An unparsable amount leaves 0, which is reported below as an
                            // incorrect amount for that folio.
                            decimal.TryParse(importe, out importeAnticipoParcial);

                            if (folio == string.Empty)
                            {
                                folioString += "-No se encontró Folio para el registro No. " + invoiceLine.ToString();

                                continue;
                            }


                            if (importeAnticipoParcial <= decimal.Zero)
                            {
                                folioString += "- Importe incorrecto para el folio: " + folio;

                                continue;
                            }

                            if (this.Connection == null || this.Connection.State != System.Data.ConnectionState.Open)
                                this.Connection = Miratix.Data.DataServices.OpenConnection();

                            // A null date makes the lookup depend on folio and RFC only.
                            var comprobante = GetComprobante(folio, null, RfcReceptor);


                            if (comprobante == null)
                            {
                                folioString += "-No se encontró comprobante para el folio: " + folio;
                                continue;
                            }


                            try
                            {
                                var comprobanteService = new ComprobanteFiscalService(Sessions.GetSystemSession().SessionID, Connection);
                                var comprobanteFiscalInfo = comprobanteService.GetDetail(comprobante);

                                // A null detail skips the row without adding a message.
                                if (comprobanteFiscalInfo != null)
                                    AddComprobante(comprobanteFiscalInfo, importeAnticipoParcial);
                            }
                            catch (BusinessException exApplicant)
                            {
                                // A business error from the lookup or the attachment is recorded
                                // with its folio, and the loop moves on to the next row.
                                folioString += " " + exApplicant.Message + " En Folio: " + folio;
                                continue;
                            }
                        }
                    }
                }

                // Runs after all rows, with every accumulated message. Its JSON and identity
                // become the transpiler's output and result.
                CobranzaInfo infoResult = UpdateCobranza(folioString);

                transpiler.DataOuput = infoResult.GetJSON();
                transpiler.Result = infoResult.Identity;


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
