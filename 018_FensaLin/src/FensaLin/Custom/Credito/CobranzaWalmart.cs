/*
 * Builds a collection from a payment report in which each row gives a document folio, a payment
 * date and an amount in the twelfth column. Each row is validated, matched to an invoice by
 * receptor RFC, folio and payment date, and added through the inherited AddComprobante. Rows that
 * fail are recorded in ErrorMSG and skipped without affecting the others. The collection built
 * from the accepted rows is saved by UpdateCobranza and returned as the transpiler output.
 */
namespace FensaLin.Custom.Credito
{
    using System;
    using Miratix.Business.Translator;
    using System.Data;
    using Miratix.Data;
    using Miratix.Kernel.Tracing;
    using Miratix.Kernel.Security;
    using Miratix.Business.Credito;
    using Miratix.Business.Contabilidad;
    using Miratix.Kernel.Business;
    using static Miratix.Kernel.Server;
    using System.Globalization;
    using Miratix.Kernel.Business;
    using System.Net.Http;

    /// <summary>
    /// Transpilador de datos
    /// </summary>
    public class CobranzaWalmart : Formato, ITranspilator
    {
        /// <summary>
        /// Realiza la trasnformación de los datos para llenar la información requerida
        /// </summary>
        /// <param name="transpiler">Información para realizar las transformaciones necesarias</param>
        public void Transpiler(TranspilerInfo transpiler)
        {
            EventLog.WriteEntry("Transpiler data input", EventLogType.Information);

            try
            {
                DataTable data = transpiler.DatasetInput.Data;
                // Index of the row being read, kept in step with the foreach so the amount can be
                // read by position from the same row.
                int cDoc = 0;
                string ErrorMSG = "";

                if (data == null || data.Rows.Count == 0) throw new BusinessException("Conjunto de datos vacío");

                SessionInfo sessionInfo = Sessions.GetSystemSession();

                LoadDefaultParamters(transpiler.DatasetInput);
               
                foreach (DataRow row in data.Rows)
                {
                    string doc = (string)row["Documento"];
                    string pago = (string)row["Fecha Pago"];
                    // The amount is read by column position 11 (the twelfth column), not by name,
                    // so it depends on the file's column order. A DBNull cell gives an empty
                    // string, which parses to zero.
                    string monto = data.Rows[cDoc][11].ToString();

                    cDoc++;

                    decimal importe = 0;
                    long folio = 0;

                    // Parse failures leave zero, so a non-numeric folio reports "-Folio no
                    // encontrado-" and a non-numeric amount reports "-Importe incorrecto-". Only
                    // the first failing check is reported for a row, and these messages do not
                    // name the folio.
                    decimal.TryParse(monto, out importe);
                    long.TryParse(doc, out folio);

                    if(folio == 0)
                    {
                        ErrorMSG += "-Folio no encontrado-";
                    }
                    else if (pago == string.Empty || pago.Length != 10)
                    {
                        ErrorMSG += "-Fecha no definida-";
                    }
                    else if (importe <= 0)
                    {
                        ErrorMSG += "-Importe incorrecto-";
                    }
                    else
                    {
                        if (Connection == null || Connection.State != ConnectionState.Open)
                            Connection = DataServices.OpenConnection();

                        // The date is parsed as dd/MM/yyyy regardless of the server culture. A row
                        // whose date does not parse is skipped with its error.
                        DateTime fechaConvert;
                        if (!DateTime.TryParseExact(pago, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out fechaConvert))
                        {
                            ErrorMSG += "-Fecha no definida-";
                            continue;
                        }

                        // A null result means no invoice matched all three values; the row is
                        // recorded with its document text and skipped.
                        string comprobante = GetComprobanteByRfcFolioFecha(RfcReceptor, folio, fechaConvert);

                        if (comprobante == null)
                        {
                            ErrorMSG = ErrorMSG + "-No se encontró comprobante para el folio: " + doc + "-";
                            continue;
                        }

                        try
                        {
                            ComprobanteFiscalService service = new ComprobanteFiscalService(Sessions.GetSystemSession().SessionID, Connection);
                            ComprobanteFiscalInfo data1 = service.GetDetail(comprobante);

                            if (data1 != null) AddComprobante(data1, importe);
                        }
                        catch (BusinessException exception)
                        {
                            // Rejections from AddComprobante, such as duplicates or insufficient
                            // balance, are recorded and do not stop the import.
                            ErrorMSG = ErrorMSG + " " +  exception.Message + " En Folio: " + doc;
                            continue;
                        }
                    }
                }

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
