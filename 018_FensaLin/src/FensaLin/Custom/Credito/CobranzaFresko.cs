/*
 * Converts a Fresko table in which "Factura" holds an invoice UUID. Rows whose folio does not
 * parse as a GUID, or whose amount is not positive, are skipped silently. Invoices are found by
 * UUID alone, with no RFC or date, and attached with the row amount. The collection's JSON and
 * identity become the transpiler output and result.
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
    public class CobranzaFresko : Formato, ITranspilator
    {
        public void Transpiler(TranspilerInfo transpiler)
        {
            Miratix.Kernel.Tracing.EventLog.WriteEntry("Transpiler data input", EventLogType.Debug);
            try
            {
                var data = transpiler.DatasetInput.Data;

                if (data == null || data.Rows.Count == 0)
                    throw new BusinessException("Conjunto de datos vacío");


                SessionInfo session = Sessions.GetSystemSession();

                LoadDefaultParamters(transpiler.DatasetInput);

                
                foreach (DataRow row in data.Rows)
                {
                    string folio = (string)row["Factura"];
                    string importe = (string)row["Importe"];                   

                    decimal importeAnticipoParcial = default(decimal);
                    Guid folioAnticipo = Guid.Empty;

                    // Parse failures leave the defaults (0 and Guid.Empty), which the following
                    // checks reject.
                    decimal.TryParse(importe, out importeAnticipoParcial);
                    Guid.TryParse(folio, out folioAnticipo);

                    // Catches both unparsable folios and a literal all-zero GUID.
                    if (folioAnticipo == Guid.Empty)                    
                        continue;                    

                    if (importeAnticipoParcial <= decimal.Zero)
                        continue;


                    if (this.Connection == null || this.Connection.State != System.Data.ConnectionState.Open)
                        this.Connection = Miratix.Data.DataServices.OpenConnection();

                    // Guid.ToString gives the lowercase hyphenated form, so folios written with
                    // braces or uppercase letters are normalized before the lookup.
                    var comprobante = GetComprobanteByUUID(folioAnticipo.ToString());

                    if (comprobante == null)
                    {
                        continue;
                    }


                    var comprobanteService = new ComprobanteFiscalService(Sessions.GetSystemSession().SessionID, Connection);
                    var comprobanteFiscalInfo = comprobanteService.GetDetail(comprobante);

                    // Each valid row adds its own invoice and amount. Duplicated UUIDs are
                    // attached once per row.
                    AddComprobante(comprobanteFiscalInfo, importeAnticipoParcial);
                    

                }


                // An empty error text is passed, since this format records no row messages.
                CobranzaInfo info = UpdateCobranza("");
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
