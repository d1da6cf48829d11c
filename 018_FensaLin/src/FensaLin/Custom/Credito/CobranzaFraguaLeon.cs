/*
 * Converts a Fragua León table into one collection record. Each row's amount is negated, so
 * negative file values become positive payments. Rows with a missing or unparsable field, or a
 * non-positive result, are skipped without any message. Invoices are found by folio with dashes
 * removed, invoice date and receiver RFC. UpdateCobranza is called with an empty error text, and
 * its result is not written back to the transpiler.
 */
using Miratix.Business.Contabilidad;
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
    public class CobranzaFraguaLeon : Formato, ITranspilator
    {
        public void Transpiler(TranspilerInfo transpiler)
        {
            Miratix.Kernel.Tracing.EventLog.WriteEntry("Transpiler data input", EventLogType.Debug);
            try
            {
                var data = transpiler.DatasetInput.Data;

                if (data == null || data.Rows.Count == 0)
                    throw new BusinessException("Conjunto de datos vacío");


                LoadDefaultParamters(transpiler.DatasetInput);

                foreach (DataRow row in data.Rows)
                {
                    string folio = (string)row["Factura"];
                    string fechaFactura = (string)row["Fecha Factura"];
                    string importe = (string)row["Importe"];

                    decimal importeAnticipoParcial = default(decimal);
                    // An unparsable amount skips the row before any other check.
                    if (!decimal.TryParse(importe, out importeAnticipoParcial))
                        continue;

                    //Se multiplica mientras cambian a que lo guarden desde layout en tibeco.
                    importeAnticipoParcial *= -1;

                    if (string.IsNullOrEmpty(folio))
                        continue;
                    
                    if (string.IsNullOrEmpty(fechaFactura))
                        continue;

                    DateTime fecha;
                    // DateTime.TryParse uses the current culture's date rules, and an unparsable
                    // date skips the row.
                    if (!DateTime.TryParse(fechaFactura, out fecha))
                        continue;


                    // Dashes are removed only after the emptiness check, so the lookup uses the
                    // folio without them.
                    folio = folio.Replace("-", string.Empty );

                    if (importeAnticipoParcial <= decimal.Zero)
                        continue;


                    if (this.Connection == null || this.Connection.State != System.Data.ConnectionState.Open)
                        this.Connection = Miratix.Data.DataServices.OpenConnection();



                    // Only the date part is used, so any time in the source value does not affect
                    // the lookup.
                    var comprobante = GetComprobante(folio, fecha.Date, RfcReceptor);

                    //ingresar cobranza y agregar comprobante

                    if (comprobante == null)                    
                        continue;


                   var comprobanteService = new ComprobanteFiscalService(Sessions.GetSystemSession().SessionID, Connection);
                   var comprobanteFiscalInfo = comprobanteService.GetDetail(comprobante);

                   

                   // Attached with the sign-flipped amount. There is no offsetting against other
                   // rows in this format.
                   AddComprobante(comprobanteFiscalInfo, importeAnticipoParcial);
                }

                // Empty error text, since every rejected row is skipped silently.
                UpdateCobranza("");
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
