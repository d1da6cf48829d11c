/*
 * Custom action hooks for fiscal documents, in which only Export does any work: it copies a
 * stamped document into a separate purchasing database as a supplier invoice with detail lines.
 * Export loads the document, picks the target database name from the receptor's RFC, opens a
 * connection to it, and skips documents that have no UUID or already exist there. Otherwise it
 * starts a transaction on the target and calls SaveComprobante. That method finds the supplier by
 * the emitter's RFC in the target, resolves the document type and its mapped target ids through
 * the source connection, then writes one header row and one row per detail line. Only the target
 * transaction is committed here; the source transaction is used for reads alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Miratix.Kernel;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using Miratix.Kernel.Custom;

using Miratix.Business.Contabilidad;

namespace FensaLin.Custom.Contabilidad
{
    /// <summary>
    /// The Deleted, Deleting, Updated and Updating hooks do nothing, or return the document they
    /// receive unchanged.
    /// </summary>
    public class ComprobanteFiscal : ICustomDocumentActions<ComprobanteFiscalInfo, ComprobanteFiscalDetail>
    {
        public void Deleted(Guid sessionID, IDbConnection connection, string documentId, DocumentService<ComprobanteFiscalInfo, ComprobanteFiscalDetail> service)
        {
  
        }

        public void Deleting(Guid sessionID, IDbConnection connection, IDbTransaction transaction, string documentId, DocumentService<ComprobanteFiscalInfo, ComprobanteFiscalDetail> service)
        {
           
        }

        public void Export(Guid sessionID, IDbConnection connection, IDbTransaction transaction, string documentId, DocumentService<ComprobanteFiscalInfo, ComprobanteFiscalDetail> service)
        {
            try
            {
                // GetDetail supplies the Receptor, Emisor, TimbreFiscal and Details that
                // everything below reads.
                ComprobanteFiscalInfo comprobante = service.GetDetail(documentId);
                string strDorrivanDB = string.Empty;
                // Only three receptor RFC values map to a target database name; a document for any
                // other receptor returns here without error and without writing anything.
                if(comprobante.Receptor.RFC == "EAG811205M74")
                    strDorrivanDB = "DorrivanZalteza";
                else if (comprobante.Receptor.RFC == "RIN021119NA4")
                    strDorrivanDB = "DorrivanRefresquera";
                else if (comprobante.Receptor.RFC == "BAB190805364")
                    strDorrivanDB = "DorrivanTijuana";
                else
                    return;

                // The using has no braces, so it covers only the if statement below, and the
                // target connection is disposed as soon as that statement finishes.
                using (IDbConnection cnnDorrivan = DataServices.OpenConnection(strDorrivanDB))
                if (comprobante.TimbreFiscal.UUID != string.Empty && !CFDExists(comprobante.TimbreFiscal.UUID, comprobante.Serie, comprobante.Folio, cnnDorrivan))
                {
                    // The transaction spans the header and every detail row, so the target never
                    // keeps a partial invoice.
                    IDbTransaction txnDorrivan = cnnDorrivan.BeginTransaction();
                    try
                    {
                        SaveComprobante(comprobante, cnnDorrivan, txnDorrivan, connection, transaction);
                        txnDorrivan.Commit();
                    }
                    catch (Exception ex)
                    {
                        txnDorrivan.Rollback();
                        // The rethrown exception is wrapped again by the outer catch, so callers
                        // always receive the sync BusinessException with the original error nested
                        // inside.
                        throw ex;
                    }
                }
            }
            catch (Exception ex) { throw new BusinessException("Error al sincronizar el comprobante fiscal a la base de datos de Dorrivan.", ex); }
        }

        public ComprobanteFiscalInfo Updated(Guid sessionID, IDbConnection connection, ComprobanteFiscalInfo info, DocumentService<ComprobanteFiscalInfo, ComprobanteFiscalDetail> service)
        {
            return info;
        }

        public ComprobanteFiscalInfo Updating(Guid sessionID, IDbConnection connection, IDbTransaction transaction, ComprobanteFiscalInfo info, DocumentService<ComprobanteFiscalInfo, ComprobanteFiscalDetail> service)
        {
            return info;
        }

        /// <summary>
        /// Counts the invoices that match all three keys at once. A row that has the same UUID but
        /// a different serie or folio counts as absent. The query runs on the connection alone,
        /// without a transaction.
        /// </summary>
        private bool CFDExists(string uuid, string serie, long folio, IDbConnection cnnDorrivan)
        {
            try
            {
                SentenceSQL sentenceValidacion = new SentenceSQL("select COUNT(*) AS Cantidad from Purchasing.Facturas WHERE UUID=@UUID AND Serie=@Serie and Folio=@Folio", cnnDorrivan);
                sentenceValidacion.Parameters.Add("@UUID", DbType.String).Value = uuid;
                sentenceValidacion.Parameters.Add("@Serie", DbType.String).Value = serie;
                sentenceValidacion.Parameters.Add("@Folio", DbType.Int64).Value = folio;
                sentenceValidacion.CommandTimeOut = 0;
                
                // COUNT(*) comes back as an int, which is why the direct cast is used.
                return (int)sentenceValidacion.GetScalar() > 0;
            }
            catch(Exception ex) { throw new BusinessException("Error al determinar la existencia del uuid en Dorrivan: " + uuid, ex); }
        }

        /// <summary>
        /// Returns 0 when no supplier row exists. The caller treats any value that is not greater
        /// than 0 as not found.
        /// </summary>
        private int GetIdProveedor(string rfc, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                SentenceSQL sentenceIdProveedor = new SentenceSQL("SELECT IdProveedor FROM Purchasing.Proveedores WHERE RFC=@RFC", connection, transaction);
                sentenceIdProveedor.Parameters.Add("@RFC", DbType.String).Value = rfc;
                object oIdProveedor = sentenceIdProveedor.GetScalar();
                // The null and DBNull checks both map a missing result to 0.
                return oIdProveedor != DBNull.Value && oIdProveedor != null ? (int)oIdProveedor : 0;
            }
            catch (Exception ex) { throw new BusinessException("Error al verificar la existencia del proveedor: " + rfc, ex); }
        }

        /// <summary>
        /// The first connection and transaction belong to the target database. The second pair is
        /// the document's own connection and transaction from Export, which are used here only for
        /// reads.
        /// </summary>
        private void SaveComprobante(ComprobanteFiscalInfo comprobante, IDbConnection connection, IDbTransaction transaction, IDbConnection connectionOnili, IDbTransaction transactionOnili)
        {
            try
            {
                // The emitter of the document is looked up as the supplier in the target database.
                int idProveedor = GetIdProveedor(comprobante.Emisor.RFC, connection, transaction);
                if (idProveedor > 0)
                {
                    StoredProcedure spFacturasINS = new StoredProcedure("Purchasing", "FacturasUPD", connection, transaction);

                    FunctionSQL fxComprobantesDorrivanOnili = new FunctionSQL("dbo", "fxComprobantesDorrivanOnili", connectionOnili, transactionOnili);
                    // A first lookup uses TipoComprobante exactly as stored. If that finds
                    // nothing, the three lowercase words are retried as their one-letter keys: for
                    // example, "egreso" matches no Clave, so the code looks it up again as "E".
                    // Each lookup reloads the full type list.
                    TipoComprobanteInfo tipoComprobante = GetTipoComprobante(comprobante.TipoComprobante, connectionOnili, transactionOnili);
                    if (tipoComprobante == null) {
                        if(comprobante.TipoComprobante == "ingreso")
                            tipoComprobante = GetTipoComprobante(TipoComprobanteInfo.INGRESO, connectionOnili, transactionOnili);
                        else if(comprobante.TipoComprobante == "egreso")
                            tipoComprobante = GetTipoComprobante(TipoComprobanteInfo.EGRESO, connectionOnili, transactionOnili);
                        else if(comprobante.TipoComprobante == "traslado")
                            tipoComprobante = GetTipoComprobante(TipoComprobanteInfo.TRASLADO, connectionOnili, transactionOnili);
                    }
                    // The source type id is the only input to the mapping function, which returns
                    // the matching target ids.
                    fxComprobantesDorrivanOnili.Parameters.Add("@IdComprobanteTipoOnili", DbType.Int32).Value = tipoComprobante.ID;
                    DataTable tabla = fxComprobantesDorrivanOnili.GetTable();

                    // An empty mapping result aborts with a BusinessException that names the
                    // source type id.
                    if (tabla.Rows.Count > 0)
                    {
                        // FechaDocumento is the export date. FechaFactura and HoraFactura both
                        // take the DateTime part of the document's Fecha, with its offset dropped.
                        spFacturasINS.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = DateTime.Today;
                        // Documento, CadenaOriginal, both approval numbers, IdSucursal and
                        // IdUsuario are sent as fixed values and do not come from the document.
                        spFacturasINS.Parameters.Add("@Documento", DbType.String).Value = string.Empty;
                        spFacturasINS.Parameters.Add("@FechaFactura", DbType.DateTime).Value = comprobante.Fecha.DateTime;
                        spFacturasINS.Parameters.Add("@HoraFactura", DbType.DateTime).Value = comprobante.Fecha.DateTime;
                        // The complete XML content of the document is stored with the header.
                        spFacturasINS.Parameters.Add("@Factura", DbType.String).Value = comprobante.ContenidoXML;
                        spFacturasINS.Parameters.Add("@CadenaOriginal", DbType.String).Value = string.Empty;
                        spFacturasINS.Parameters.Add("@SelloDigital", DbType.String).Value = comprobante.Sello;
                        spFacturasINS.Parameters.Add("@NumCertificado", DbType.String).Value = comprobante.NumeroCertificado;
                        spFacturasINS.Parameters.Add("@Serie", DbType.String).Value = comprobante.Serie;
                        spFacturasINS.Parameters.Add("@Folio", DbType.Int64).Value = comprobante.Folio;
                        spFacturasINS.Parameters.Add("@UUID", DbType.String).Value = comprobante.TimbreFiscal.UUID;
                        spFacturasINS.Parameters.Add("@AnioAprobacion", DbType.Int32).Value = 0;
                        spFacturasINS.Parameters.Add("@NumAprobacion", DbType.Int32).Value = 0;
                        spFacturasINS.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
                        spFacturasINS.Parameters.Add("@SubTotal", DbType.Decimal).Value = comprobante.SubTotal;
                        spFacturasINS.Parameters.Add("@Descuento", DbType.Decimal).Value = comprobante.Descuentos;
                        // Only the total of transferred taxes is sent as Impuestos.
                        spFacturasINS.Parameters.Add("@Impuestos", DbType.Decimal).Value = comprobante.Impuestos.TotalTraslados;
                        spFacturasINS.Parameters.Add("@Total", DbType.Decimal).Value = comprobante.Total;
                        spFacturasINS.Parameters.Add("@IdSucursal", DbType.Int32).Value = 1;
                        // Only the first mapping row is used. Each of its two columns goes through
                        // ToString and is then converted to Int32.
                        spFacturasINS.Parameters.Add("@IdComprobanteTipo", DbType.Int32).Value = Convert.ToInt32(tabla.Rows[0]["ComprobanteTipoDorrivan"].ToString());
                        spFacturasINS.Parameters.Add("@IdCFDTipo", DbType.Int32).Value = Convert.ToInt32(tabla.Rows[0]["CFDTipoDorrivan"].ToString());
                        spFacturasINS.Parameters.Add("@IdUsuario", DbType.Int32).Value = 1;
                        spFacturasINS.Execute();

                        // Each detail row is sent with the same supplier, serie, folio and UUID as
                        // the header, so the two can be linked.
                        foreach (ComprobanteFiscalDetail detalle in comprobante.Details)
                        {
                            StoredProcedure spFacturasDetINS = new StoredProcedure("Purchasing", "FacturasDetUPD", connection, transaction);

                            spFacturasDetINS.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
                            spFacturasDetINS.Parameters.Add("@Serie", DbType.String).Value = comprobante.Serie;
                            spFacturasDetINS.Parameters.Add("@Folio", DbType.Int64).Value = comprobante.Folio;
                            spFacturasDetINS.Parameters.Add("@UUID", DbType.String).Value = comprobante.TimbreFiscal.UUID;
                            spFacturasDetINS.Parameters.Add("@CodigoProducto", DbType.String).Value = detalle.Codigo;
                            spFacturasDetINS.Parameters.Add("@DescripcionProducto", DbType.String).Value = detalle.Descripcion;
                            spFacturasDetINS.Parameters.Add("@PrecioUnitario", DbType.Decimal).Value = detalle.ValorUnitario;
                            spFacturasDetINS.Parameters.Add("@Cantidad", DbType.Decimal).Value = detalle.Cantidad;
                            spFacturasDetINS.Execute();
                        }
                    }
                    else
                        throw new BusinessException("No se encontró el IdComprobanteTipo de Dorrivan con el ID de Onili: " + tipoComprobante.ID);
                }
                else
                {
                    throw new BusinessException("No se encontró un proveedor en dorrivan con RFC: " + comprobante.Emisor.RFC);
                }
            }
            catch (Exception ex) { throw new Exception("Error al crear el comprobante en Dorrivan", ex); }
        }

        /// <summary>
        /// Uses an exact, case-sensitive match on Clave and returns null when no type matches.
        /// </summary>
        private TipoComprobanteInfo GetTipoComprobante(string tipoComprobante, IDbConnection Connection, IDbTransaction Transaction)
        {
            List<TipoComprobanteInfo> list = LoadTiposComprobante(Connection, Transaction);
            return list.Find(item => item.Clave == tipoComprobante);
        }

        private List<TipoComprobanteInfo> LoadTiposComprobante(IDbConnection Connection, IDbTransaction Transaction)
        {
            // The type list is read on whichever connection is passed in; in SaveComprobante that
            // is the source connection.
            FunctionSQL sqlComprobantesTipos = new FunctionSQL("Accounting", "fxComprobantesTipos", Connection, Transaction);
            DataTable tabla = sqlComprobantesTipos.GetTable();

            return tabla.ToList<TipoComprobanteInfo>();
        }

        public class TipoComprobanteInfo
        {
            /// <summary>
            /// These constants are the Clave values that GetTipoComprobante matches against.
            /// </summary>
            public const string INGRESO = "I";
            public const string EGRESO = "E";
            public const string TRASLADO = "T";
            public const string NOMINA = "N";
            public const string PAGO = "P";

            public Int32 ID { get; set; }
            public String Clave { get; set; }
            public String Nombre { get; set; }
            public String Efecto { get; set; }
        }
    }
}
