/*
 * Builds a collection (cobranza) from a statement where a row described as "COMPRAS" supplies an
 * invoice UUID and a later "PAGO FACTURA" row supplies the amount paid against that invoice. The
 * uuid, doc, folio and importes variables carry state from one row to the next, so row order
 * matters: each payment row is matched with the most recent purchase row before it. Each payment
 * is checked and added through the inherited AddComprobante, and row problems are collected in
 * ErrorMSG. The accumulated collection is then saved with UpdateCobranza, and its JSON and
 * identity become the transpiler's output and result.
 */
namespace FensaLin.Custom.Credito
{
    using System;
    using System.Linq;
    using Miratix.Business.Translator;
    using System.Data;
    using Miratix.Data;
    using Miratix.Kernel.Tracing;
    using Miratix.Kernel.Security;
    using Miratix.Business.Credito;
    using Miratix.Business.Contabilidad;
    using Miratix.Kernel.Business;
    using static Miratix.Kernel.Server;
    using Miratix.Kernel.Business;

    /// <summary>
    /// Transpilador de datos
    /// </summary>
    public class CobranzaFragua : Formato, ITranspilator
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
                string ErrorMSG = "";
                // These values survive across iterations. A COMPRAS row sets only uuid, and all
                // four are cleared after each payment row that reaches the service call.
                string uuid = "", doc = "", folio = "", importes="";

                if (data == null || data.Rows.Count == 0) throw new BusinessException("Conjunto de datos vacío");

                SessionInfo sessionInfo = Sessions.GetSystemSession();

                // Must run before the loop. It sets RfcReceptor and IdSucursal and throws when
                // either is missing, so no row is processed without a receptor and a branch.
                LoadDefaultParamters(transpiler.DatasetInput);
               
                foreach (DataRow row in data.Rows)
                {
                    string Nota = (string)row["DESCRIPCION"];
                    Console.WriteLine(Nota);

                    // Rows with any other description are ignored. The comparison is on the
                    // trimmed text and is case-sensitive.
                    if(Nota.Trim() == "COMPRAS" || Nota.Trim() == "PAGO FACTURA")
                    {
                        if(Nota.Trim().Equals("COMPRAS"))
                        {
                            uuid = (string)row["UUID"];
                        }
                        else if (Nota.Trim().Equals("PAGO FACTURA"))
                        {
                            doc = (string)row["S-NUMDOF"];
                            folio = (string)row["S-FOLIO"];
                            importes = (string)row["PAGOS"];

                            decimal importe = 0;

                            // A payment row with no preceding purchase row has no UUID, so it is
                            // recorded and skipped.
                            if(string.IsNullOrEmpty(uuid?.Trim()))
                            {
                                ErrorMSG = ErrorMSG + "-UUID no definido para el folio: -" + folio;
                                continue;
                            }


                            if (string.IsNullOrEmpty(importes?.Trim()))
                            {
                                ErrorMSG = ErrorMSG + "-Importe incorrecto para folio: -" + folio;
                                uuid = "";
                                continue;
                            }

                            // The connection is opened lazily, only once a row needs a lookup. It
                            // is reused for the following rows until the finally block closes it.
                            if (Connection == null || Connection.State != ConnectionState.Open)
                                Connection = DataServices.OpenConnection();

                            string comprobante = GetComprobanteByUUID(uuid.Trim());

                            if (comprobante == null)
                            {
                                ErrorMSG = ErrorMSG + "-No se encontró comprobante para el folio: -" + folio;
                                continue;
                            }

                            // The sign is removed rather than checked, so "-1500.00" and "1500.00"
                            // both give an amount of 1500.00.
                            importe = decimal.Parse(importes.Replace("-", string.Empty));

                            try
                            {
                                ComprobanteFiscalService service = new ComprobanteFiscalService(Sessions.GetSystemSession().SessionID, Connection);
                                ComprobanteFiscalInfo data1 = service.GetDetail(comprobante);

                                if (data1 != null) AddComprobante(data1, importe);
                            }
                            catch (BusinessException exception)
                            {
                                ErrorMSG = ErrorMSG + " " +  exception.Message + " En Folio: " + folio;
                                

                                // The check looks at the whole accumulated message. Once that
                                // message holds the insufficient-balance text raised by
                                // AddComprobante, the import stops with a message built from this
                                // row's document and folio instead of moving on.
                                if(ErrorMSG.Contains("saldo menor"))
                                {
                                    throw new BusinessException(string.Format("El Comprobante {0}-{1} tiene un saldo menor al del abono", doc.Trim(), folio.Trim()));
                                }
                                uuid = "";
                                doc = "";
                                folio = "";
                                importes = "";
                                continue;
                            }

                            uuid = "";
                            doc = "";
                            folio = "";
                            importes = "";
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
                // Any other exception, such as a failed string cast of a cell or a failed decimal
                // parse, is wrapped so callers always see a BusinessException with the original as
                // inner exception.
                throw new BusinessException("Error al procesar el formato", exception);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
    }

}
