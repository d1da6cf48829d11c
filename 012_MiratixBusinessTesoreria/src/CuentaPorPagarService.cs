/*
 * Records payable documents (header, lines, line discounts, summary taxes and per-line taxes) in
 * the Treasury schema, and posts signed movements to the beneficiary's account statement. Reads go
 * through GetDetail, which adds header columns from DocInfo to the base read and then attaches tax
 * rows. Writes go through Update, which fills extra parameters on SPUpdate before calling
 * base.Update and then writes the summary taxes; UpdateDetail writes one line with its taxes.
 * Applying an activity tagged "APPLY" posts the total as a charge. Cancelling it posts the negated
 * total, and only while Saldo still equals Total. Every call uses the connection and transaction
 * given to the constructor.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using static Miratix.Kernel.Server;
using Miratix.Translator;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Tesoreria
{
    public class CuentaPorPagarService : DocumentService<CuentaPorPagarInfo, CuentaPorPagarDetail>
    {
        /// <summary>
        /// Posts the document total as a charge dated today. It is keyed by the document identity
        /// and its ReferenciaAlf/ReferenciaNum pair, with empty observations, an empty payment id
        /// and a fixed 1901-01-01 payment date. It always returns true, so the result carries no
        /// status.
        /// </summary>
        public bool CargoEstadoCuenta(CuentaPorPagarInfo Documento)
        {
            //Inserta un movimiento al beneficiario
            EstadoCuentaUpdate(DateTime.Today, Documento.Identity, Documento.IdBeneficiario, Documento.IdOperacionTipo,
                             Documento.ReferenciaAlf, Documento.ReferenciaNum, Documento.Total, "", "",
                             new DateTime(1901, 1, 1));
            return true;
        }
        /// <summary>
        /// Reverses the charge from CargoEstadoCuenta by posting the same total with the opposite
        /// sign. For example, Total 1000 and Saldo 1000 posts -1000.
        /// </summary>
        public bool CancelarCargoEstadoCuenta(CuentaPorPagarInfo Documento)
        {
            // Saldo below Total means payments have already been applied, so the charge is left in
            // place and a plain Exception is thrown. For example, Total 1000 and Saldo 600 throws.
            if (Documento.Total != Documento.Saldo)
                throw new Exception("El Saldo del Documento [" + Documento.ReferenciaAlf + "-" +
                                    Documento.ReferenciaNum.ToString() +
                                    "] ya ha tenido pagos. Intente cancelar los pagos realizados para poder cancelar el documento");

            //Inserta un movimiento al beneficiario
            EstadoCuentaUpdate(DateTime.Today, Documento.Identity, Documento.IdBeneficiario, Documento.IdOperacionTipo,
                             Documento.ReferenciaAlf, Documento.ReferenciaNum, Documento.Total * -1, "", "",
                             new DateTime(1901, 1, 1));
            return true;
        }
        /// <summary>
        /// Posts a payment movement exactly as given, with no sign change and no rounding. IdPago
        /// and FechaPago are stored with it, and CancelarAbonoEstadoCuenta later finds the movement
        /// again by IdPago.
        /// </summary>
        public bool AbonoEstadoCuenta(DateTime FechaMovimiento, int IdOperacionTipo ,string IdCuentaPorPagar, int IdBeneficiario, string Serie, long Factura, decimal Importe, string IdPago, DateTime FechaPago)
        {
            //Inserta un movimiento al beneficiario
            EstadoCuentaUpdate(FechaMovimiento, IdCuentaPorPagar, IdBeneficiario, IdOperacionTipo, Serie, Factura,
                               Importe, "", IdPago, FechaPago);
            return true;
        }
        /// <summary>
        /// Reverts one payment by netting its movements for this document per operation type and
        /// posting the opposite amount today under that same type. If the type 5 rows for the
        /// payment sum to 500, one movement of -500 is posted. The net for that type is then 0, so
        /// HAVING drops it and a repeat call posts nothing.
        /// </summary>
        public bool CancelarAbonoEstadoCuenta(CuentaPorPagarInfo Documento, string IdPago, DateTime FechaPago)
        {
            //Busca los abonos del pago en el estado de cuenta del documento y los revierte con su mismo tipo de operación
            SentenceSQL sqlAbonos = new SentenceSQL("SELECT IdOperacionTipo, SUM(Importe) FROM Treasury.EstadosCuenta " +
                "WHERE IdCuentaPorPagar = @IdCuentaPorPagar AND IdPago = @IdPago GROUP BY IdOperacionTipo HAVING SUM(Importe) <> 0",
                base.Connection, base.Transaction);
            sqlAbonos.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = Documento.Identity;
            sqlAbonos.Parameters.Add("@IdPago", DbType.String).Value = IdPago;
            // The query runs on the same connection and transaction as the writes, so the loop
            // posts one reversing movement per operation type row. Column 0 must come back as int
            // and column 1 as decimal, or the casts throw.
            foreach (DataRow abono in sqlAbonos.GetTable().Rows)
                EstadoCuentaUpdate(
                    DateTime.Today, Documento.Identity, Documento.IdBeneficiario, (int)abono[0],
                    Documento.ReferenciaAlf, Documento.ReferenciaNum, (decimal)abono[1] * -1, "", IdPago, FechaPago);
            return true;
        }
        /// <summary>
        /// Single write path for every statement movement, used for charges, charge reversals,
        /// payments and payment reversals. The amount is passed with whatever sign the caller
        /// gives, so a reversal differs from its original only in the sign of Importe.
        /// </summary>
        private void EstadoCuentaUpdate(DateTime FechaMovimiento, string IdCuentaPorPagarTit, int IdBeneficiario, int IdOperacionTipo,
            string ReferenciaAlf, long ReferenciaNum, decimal Importe, string Observaciones, string IdPago, DateTime FechaPago)
        {
            StoredProcedure spUpdate = new StoredProcedure("Treasury", "EstadosCuentaUPD", base.Connection, base.Transaction);

            //ID                    OUT,
            spUpdate.Parameters.Add("@IdEstadoCuenta", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
            //Fecha                       DATETIME,
            spUpdate.Parameters.Add("@Fecha", DbType.DateTime).Value = FechaMovimiento;
            //IdCuentaPorPagar          VARCHAR(17),
            spUpdate.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = IdCuentaPorPagarTit;
            //IDBeneficiario         INT,
            spUpdate.Parameters.Add("@IdBeneficiario", DbType.Int32).Value = IdBeneficiario;
            //IdOperacionTipo       INT
            spUpdate.Parameters.Add("@IdOperacionTipo", DbType.Int32).Value = IdOperacionTipo;
            spUpdate.Parameters.Add("@ReferenciaAlf", DbType.String).Value = ReferenciaAlf;
            spUpdate.Parameters.Add("@ReferenciaNum", DbType.Int64).Value = ReferenciaNum;
            //Importe           MONEY,
            spUpdate.Parameters.Add("@Importe", DbType.Decimal).Value = Importe;
            spUpdate.Parameters.Add("@Observaciones", DbType.String).Value = Observaciones;
            //IdPago         VARCHAR(17)         = NULL,
            spUpdate.Parameters.Add("@IdPago", DbType.String).Value = IdPago;
            //FechaPago                   DATETIME            = NULL
            spUpdate.Parameters.Add("@FechaPago", DbType.DateTime).Value = FechaPago;

            // Runs within base.Transaction. When the service was built without a connection, both
            // the connection and the transaction passed here are null.
            spUpdate.Execute();
        }

        /// <summary>
        /// Writes only the reference document id through its own procedure. It does not go through
        /// Update, so the SPUpdate parameters, lines and taxes are not rebuilt or resent.
        /// </summary>
        public void SetDocumentoRef(string IdCuentaPorPagar, string IdDocumentoRef)
        {
            StoredProcedure spUpdate = new StoredProcedure("Treasury", "CuentasPorPagarSetDocumentoRef", base.Connection, base.Transaction);

            spUpdate.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = IdCuentaPorPagar;
            spUpdate.Parameters.Add("@IdDocumentoRef", DbType.String).Value = IdDocumentoRef;

            spUpdate.Execute();
        }

        /// <summary>
        /// Runs the EstadoCuentaFotografia procedure for one date, and wraps any failure in a
        /// BusinessException that keeps the original as its inner exception.
        /// </summary>
        public void FotografiaEstadoCuenta(DateTime Fecha)
        {
            try
            {
                StoredProcedure spVerifica = new StoredProcedure("Treasury", "EstadoCuentaFotografia", Connection, Transaction);

                // ToShortDateString drops the time of day and formats the date with the current
                // culture's short pattern before the value reaches the DateTime parameter.
                spVerifica.Parameters.Add("@Fecha", DbType.DateTime).Value = Fecha.ToShortDateString();

                spVerifica.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al validar la fotografia del estado de cuenta.", ex);
            }
        }


        #region Constructors
        /// <summary>
        /// Hands the base class the schema, object names and key column it works with, then stores
        /// the connection and transaction that every method here uses.
        /// </summary>
        public CuentaPorPagarService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Treasury", "CuentasPorPagar", "CuentasPorPagarDet", "TREASURY_CUENTAPORPAGAR", "IdCuentaPorPagar",
                   sessionID)
        {
            base.Connection = connection;
            base.Transaction = transaction;
        }

        /// <summary>
        /// Same as the full constructor with no transaction.
        /// </summary>
        public CuentaPorPagarService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        /// <summary>
        /// Same as the full constructor with neither a connection nor a transaction.
        /// </summary>
        public CuentaPorPagarService(Guid sessionID)
            : this(sessionID, null)
        { }

        /// <summary>
        /// Uses Guid.Empty as the session id, with no connection or transaction.
        /// </summary>
        internal CuentaPorPagarService()
            : this(Guid.Empty)
        { }
        #endregion Constructors

        public override CuentaPorPagarInfo Create()
        {
            return new CuentaPorPagarInfo();
        }

        /// <summary>
        /// The base read runs first, and the DocInfo lookups that follow use the row it loaded.
        /// Summary taxes are then added to the header, and per-line taxes are added to each line.
        /// </summary>
        public override CuentaPorPagarInfo GetDetail(string documentId)
        {
            CuentaPorPagarInfo documentInfo = base.GetDetail(documentId);

            // DBNull in any of the int, long, decimal, DateTime or DateTimeOffset columns makes
            // its cast throw. The columns read with ToString turn DBNull into an empty string
            // instead.
            documentInfo.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            documentInfo.IdBeneficiario = (int)DocInfo["IdBeneficiario"];
            documentInfo.IdOrigen = (int)DocInfo["IdOrigen"];
            documentInfo.IdOperacionTipo = (int)DocInfo["IdOperacionTipo"];
            documentInfo.Vencimiento = (DateTime)DocInfo["Vencimiento"];
            documentInfo.IdDocumentoRef = DocInfo["IdDocumentoRef"].ToString();
            documentInfo.FechaDocumentoRef = (DateTime)DocInfo["FechaDocumentoRef"];
            documentInfo.IdContrareciboTit = DocInfo["IdContrareciboTit"].ToString();
            documentInfo.FechaContrarecibo = (DateTime)DocInfo["FechaContrarecibo"];
            documentInfo.IdCFDSerie = (int)DocInfo["IdCFDSerie"];
            documentInfo.ReferenciaNum = (long)DocInfo["ReferenciaNum"];
            documentInfo.ReferenciaAlf = DocInfo["ReferenciaAlf"].ToString();
            documentInfo.UUID = DocInfo["UUID"].ToString();
            documentInfo.Saldo = (decimal)DocInfo["Saldo"];
            documentInfo.IdDivisa = (int)DocInfo["IdDivisa"];
            documentInfo.TipoCambio = (decimal)DocInfo["TipoCambio"];
            
            // Shares this service's session, connection and transaction, and resolves each tax id
            // through GetDetailFromCache instead of reading it row by row.
            ImpuestoService impuestoService = new ImpuestoService(this.SessionID, base.Connection, base.Transaction);

            FunctionSQL spImpuesto = new FunctionSQL("Treasury", "fxCuentasPorPagarImpuestosSEL", Connection,
                                                     this.Transaction);
            spImpuesto.Parameters.Add("@IdDocumento", DbType.String).Value = documentId;

            DataTable dt = spImpuesto.GetTable();
            // Each row becomes one summary entry on the header, taken as stored rather than
            // regrouped from the line taxes.
            foreach (DataRow dr in dt.Rows)
            {
                ImpuestoResumenInfo imp = new ImpuestoResumenInfo();
                imp.Impuesto = impuestoService.GetDetailFromCache((int)dr["IdImpuesto"]);
                imp.TipoAplicacion = (string)dr["TipoAplicacion"];
                imp.Importe = (decimal)dr["Importe"];
                documentInfo.Impuestos.Add(imp);
            }


            spImpuesto = new FunctionSQL("Treasury", "fxCuentasPorPagarImpuestosDetail", Connection, this.Transaction);
            spImpuesto.Parameters.Add("@IdDocumento", DbType.String).Value = documentId;
            DataTable dt1 = spImpuesto.GetTable();


            // Every line scans every tax row, so the cost is lines times rows. A row is added only
            // to the line whose ID equals the row's ID, and rows that match no line are ignored.
            foreach (CuentaPorPagarDetail dInfo in documentInfo.Details)
                foreach (DataRow dr in dt1.Rows)
                {
                    if (dInfo.ID == (int) dr["ID"])
                    {
                        ImpuestoDetailInfo imp = new ImpuestoDetailInfo();
                        imp.Impuesto = impuestoService.GetDetailFromCache((int) dr["IdImpuesto"]);
                        imp.TipoAplicacion = dr["TipoAplicacion"].ToString();
                        imp.TipoFactor = dr["TipoFactor"].ToString();
                        imp.TasaOCuota = (decimal) dr["TasaOCuota"];
                        imp.Base = (decimal) dr["Base"];
                        dInfo.Impuestos.Add(imp);
                    }
                }

            return documentInfo;
        }

        // Los descuentos de cada renglón llegan en columnas planas; sin ellos el total releído no los restaba.
        protected override void MapDetails(CuentaPorPagarInfo document, DataTable details)
        {
            // Each row's ID must belong to a line already in document.Details. Otherwise Find
            // returns no line and reading Descuentos fails.
            foreach (DataRow row in details.Rows)
            {
                DescuentosInfo d = document.Details.Find(x => x.ID == (int)row["ID"]).Descuentos;
                // The five discount slots pair PorcDescuentoN with MontoDescN, using the same
                // column names that UpdateDetail sends, so a line read back carries the discounts
                // it was saved with.
                d.PorcentajeDescuento1 = (decimal)row["PorcDescuento1"]; d.Descuento1 = (decimal)row["MontoDesc1"];
                d.PorcentajeDescuento2 = (decimal)row["PorcDescuento2"]; d.Descuento2 = (decimal)row["MontoDesc2"];
                d.PorcentajeDescuento3 = (decimal)row["PorcDescuento3"]; d.Descuento3 = (decimal)row["MontoDesc3"];
                d.PorcentajeDescuento4 = (decimal)row["PorcDescuento4"]; d.Descuento4 = (decimal)row["MontoDesc4"];
                d.PorcentajeDescuento5 = (decimal)row["PorcDescuento5"]; d.Descuento5 = (decimal)row["MontoDesc5"];
            }
        }

        /// <summary>
        /// The header parameters are added to SPUpdate before base.Update is called, so they are
        /// already set when the base update runs.
        /// </summary>
        public override CuentaPorPagarInfo Update(CuentaPorPagarInfo cuentaPorPagar)
        {
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = cuentaPorPagar.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdBeneficiario", DbType.Int32).Value = cuentaPorPagar.IdBeneficiario;
            SPUpdate.Parameters.Add("@IdOrigen", DbType.Int32).Value = cuentaPorPagar.IdOrigen;
            SPUpdate.Parameters.Add("@IdOperacionTipo", DbType.Int32).Value = cuentaPorPagar.IdOperacionTipo;
            // Both dates travel as culture-formatted short date strings, so any time of day is
            // dropped before saving.
            SPUpdate.Parameters.Add("@Vencimiento", DbType.DateTime).Value = cuentaPorPagar.Vencimiento.ToShortDateString();
            SPUpdate.Parameters.Add("@IdDocumentoRef", DbType.String).Value = cuentaPorPagar.IdDocumentoRef;
            SPUpdate.Parameters.Add("@FechaDocumentoRef", DbType.DateTime).Value = cuentaPorPagar.FechaDocumentoRef.ToShortDateString();
            SPUpdate.Parameters.Add("@IdCFDSerie", DbType.Int32).Value = cuentaPorPagar.IdCFDSerie;
            SPUpdate.Parameters.Add("@ReferenciaNum", DbType.Int64).Value = cuentaPorPagar.ReferenciaNum;
            SPUpdate.Parameters.Add("@ReferenciaAlf", DbType.String).Value = cuentaPorPagar.ReferenciaAlf;
            SPUpdate.Parameters.Add("@UUID", DbType.String).Value = cuentaPorPagar.UUID;
            // SubTotal, Descuentos, the two tax totals and Total are taken from the document
            // object as they stand; nothing is recalculated here.
            SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = cuentaPorPagar.SubTotal;
            SPUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = cuentaPorPagar.Descuentos;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = cuentaPorPagar.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = cuentaPorPagar.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = cuentaPorPagar.Total;
            SPUpdate.Parameters.Add("@Saldo", DbType.Decimal).Value = cuentaPorPagar.Saldo;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = cuentaPorPagar.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = cuentaPorPagar.TipoCambio;

            // The summary taxes are written from the returned object, using the Identity and
            // FechaSys it carries after the base update.
            CuentaPorPagarInfo documentInfo = base.Update(cuentaPorPagar);

            foreach (ImpuestoResumenInfo imp in documentInfo.Impuestos)
            {
                // One procedure call per summary entry, keyed by document identity, FechaSys, tax
                // identity and TipoAplicacion.
                StoredProcedure spImpuesto = new StoredProcedure("Treasury", "CuentasPorPagarImpuestosUPD", Connection, Transaction);
                spImpuesto.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = documentInfo.Identity;
                spImpuesto.Parameters.Add("@FechaSys", DbType.DateTime).Value = documentInfo.FechaSys;
                spImpuesto.Parameters.Add("@IdImpuesto", DbType.Int32).Value = imp.Impuesto.Identity;
                spImpuesto.Parameters.Add("@TipoAplicacion", DbType.String).Value = imp.TipoAplicacion;
                spImpuesto.Parameters.Add("@Importe", DbType.Decimal).Value = imp.Importe;
                spImpuesto.Execute();
            }

            return documentInfo;
        }

        public override CuentaPorPagarDetail CreateDetail()
        {
            return new CuentaPorPagarDetail();
        }

        protected override void UpdateDetail(CuentaPorPagarInfo document, CuentaPorPagarDetail docDetail)
        {
            StoredProcedure spUpdate = new StoredProcedure("Treasury", "CuentasPorPagarDetUPD", Connection, base.Transaction);

            // @ID is InputOutput: the line's current ID is sent, and the value the procedure
            // returns is read back after Execute.
            spUpdate.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            spUpdate.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = document.Identity;
            spUpdate.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            spUpdate.Parameters.Add("@IdConcepto", DbType.Int32).Value = docDetail.IdConcepto;
            spUpdate.Parameters.Add("@CodigoConcepto", DbType.String).Value = docDetail.CodigoConcepto;
            spUpdate.Parameters.Add("@DescripcionConcepto", DbType.String).Value = docDetail.DescripcionConcepto;
            spUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = docDetail.IdCuenta;
            spUpdate.Parameters.Add("@Cantidad", DbType.Decimal).Value = docDetail.Cantidad;
            spUpdate.Parameters.Add("@CostoUnitario", DbType.Decimal).Value = docDetail.CostoUnitario;
            spUpdate.Parameters.Add("@IdFlujo", DbType.Int32).Value = docDetail.IdFlujo;
            spUpdate.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento1;
            spUpdate.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento2;
            spUpdate.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento3;
            spUpdate.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento4;
            spUpdate.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento5;
            spUpdate.Parameters.Add("@MontoDesc1", DbType.Decimal).Value = docDetail.Descuentos.Descuento1;
            spUpdate.Parameters.Add("@MontoDesc2", DbType.Decimal).Value = docDetail.Descuentos.Descuento2;
            spUpdate.Parameters.Add("@MontoDesc3", DbType.Decimal).Value = docDetail.Descuentos.Descuento3;
            spUpdate.Parameters.Add("@MontoDesc4", DbType.Decimal).Value = docDetail.Descuentos.Descuento4;
            spUpdate.Parameters.Add("@MontoDesc5", DbType.Decimal).Value = docDetail.Descuentos.Descuento5;

            IDbDataParameter ID = spUpdate.Parameters["@ID"];
            spUpdate.Execute();
            // The returned id, not docDetail.ID, links the line taxes. If ID goes in as 0 and the
            // procedure returns 57, every tax below is sent with @IdCuentaPorPagarDet 57. A DBNull
            // return makes the cast throw.
            var idMovimientoDet = (int)ID.Value;

            foreach (ImpuestoDetailInfo imp in docDetail.Impuestos)
            {
                StoredProcedure spImpuesto = new StoredProcedure("Treasury", "CuentasPorPagarImpuestosDetUPD", Connection, base.Transaction);
                spImpuesto.Parameters.Add("@IdCuentaPorPagarDet", DbType.Int32).Value = idMovimientoDet;
                spImpuesto.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = document.Identity;
                spImpuesto.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                spImpuesto.Parameters.Add("@IdImpuesto", DbType.Int32).Value = imp.Impuesto.Identity;
                spImpuesto.Parameters.Add("@TipoAplicacion", DbType.String).Value = imp.TipoAplicacion;
                spImpuesto.Parameters.Add("@Base", DbType.Decimal).Value = imp.Base;
                spImpuesto.Parameters.Add("@TipoFactor", DbType.String).Value = imp.TipoFactor;
                spImpuesto.Parameters.Add("@TasaOCuota", DbType.Decimal).Value = imp.TasaOCuota;
                spImpuesto.Parameters.Add("@Importe", DbType.Decimal).Value = imp.Importe;
                spImpuesto.Execute();
            }
        }

        /// <summary>
        /// Passes straight through to the base search with no extra conditions or sorting.
        /// </summary>
        public override DataTable Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder,
            int page, int pageSize)
        {
            return base.Search(idBranch, conditions, sortOrder, page, pageSize);
        }

        /// <summary>
        /// Only the tag "APPLY" posts the charge; any other tag does nothing here.
        /// </summary>
        protected override void ApplyActivity(CuentaPorPagarInfo document, DocumentTypeInfo docType, Activity activity, System.Collections.Generic.Dictionary<string, object> options)
        {
            if (activity.Tag == "APPLY")
            {
                CargoEstadoCuenta(document);
            }
        }

        /// <summary>
        /// Only the "APPLY" tag is reversed. The Total-versus-Saldo check here runs first and
        /// raises a BusinessException, so the plain Exception in CancelarCargoEstadoCuenta cannot
        /// be reached from this path.
        /// </summary>
        protected override void CancelActivity(CuentaPorPagarInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "APPLY")
            {
                if (document.Total == document.Saldo)
                    CancelarCargoEstadoCuenta(document);
                else
                    throw new BusinessException("No es posible cancelar la cuenta por pagar debido a que ya se han hecho movimientos.");
            }
        }
    }
}
