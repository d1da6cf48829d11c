/*
 * Manages bank statement documents in the Treasury schema on top of DocumentService, with one
 * header table and one detail table. GetDetail and Update map the extra header columns, and
 * UpdateDetail writes each detail row through its own stored procedure. Applying a statement (the
 * APPLY activity) first merges any overlapping statements of the same account into it and
 * deactivates them, then runs payment reconciliation. The class can also queue a file for the
 * translator job, return income reconciliation candidates with grouping marks, and render the
 * reconciliation report as a PDF. Every database call passes the Connection and Transaction given
 * to the constructor, so all of them run on that same connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Queue;
using Newtonsoft.Json;
using Miratix.Business.Translator;
using Miratix.Kernel.General;
using System.IO;
using Microsoft.Reporting.WebForms;
using System.Data.SqlClient;

namespace Miratix.Business.Tesoreria
{
    public class EstadoCuentaBancarioService : DocumentService<EstadoCuentaBancarioInfo, EstadoCuentaBancarioDetail>
    {
        /// <summary>
        /// Embeds the uploaded file's bytes as Base64 into the transpiler's "FileContent" input
        /// parameter, serializes the whole transpiler to JSON as the job parameters, and queues the
        /// job under "TRANSLATOR_TRANSPILER". Returns the ID of the queued job. The job reference
        /// is the current time in "yy-MM-dd HHmmss" form followed directly by the original file
        /// name, with no separator between them.
        /// </summary>
        public int EncolarTranspiler(EstadoCuentaBancarioFormato info)
        {
            try
            {
                // Find returns null when no parameter has Field "FileContent". In that case the
                // file content is left out of the job, and the job is still queued.
                ParameterInfo input = info.Transpiler.DatasetInput.Parameters.Find(r => r.Field == "FileContent");
                if (input != null)
                {
                    input.Value = Convert.ToBase64String(info.File.Content);
                }
                JobService jobService = new JobService(SessionID, Connection, Transaction);
                // Serialization must come after the Base64 value is set, or the job parameters
                // would not carry the file.
                string parametersText = JsonConvert.SerializeObject(info.Transpiler);
                Job job = new Job();
                job.ReferenceDate = DateTime.Now;
                job.Parameters = parametersText;
                job.Reference = DateTime.Now.ToString("yy-MM-dd HHmmss") + info.File.OriginalFileName;
                job.ScheduleDate = DateTimeOffset.Now;
                Job jobEncolado = jobService.EnqueueJob("TRANSLATOR_TRANSPILER", job);
                return jobEncolado.ID;
            }
            catch (BusinessException ex)
            {
                // Business errors pass through unchanged; any other exception is wrapped in a
                // BusinessException with a generic message on the next catch.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar la tarea del archivo", ex);
            }
        }
        /// <summary>
        /// Asks fxEstadoCuentaBancarioExists whether the bank account already has a statement in
        /// the date range, apart from the one whose id is passed as the exception. The scalar
        /// result is cast straight to bool. Only BusinessException is wrapped; other failures, such
        /// as a cast error, propagate as they are.
        /// </summary>
        public bool Exists(int idCuentaBancaria, DateTime fechaIni, DateTime fechaFin, string idEstadoCuentaExcepcion)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("Treasury", "fxEstadoCuentaBancarioExists", Connection, Transaction);
                fn.Parameters.Add("@IdCuentaBancaria", DbType.Int32).Value = idCuentaBancaria;
                // ToShortDateString drops the time of day, so only the calendar date reaches the
                // function. It is sent as a string in the current culture's short date pattern,
                // although the parameter is typed DateTime.
                fn.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni.ToShortDateString();
                fn.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin.ToShortDateString();
                fn.Parameters.Add("@IdEstadoCuentaBancarioExcepcion", DbType.String).Value = idEstadoCuentaExcepcion;
                return (bool)fn.GetScalar();
            }
            catch (BusinessException ex)
            {
                throw new BusinessException("Error al validar existencia de estado de cuenta", ex);
            }
        }
        /// <summary>
        /// Runs EstadosCuentaBancariosDetSetReferencia for the given statement; all of the work
        /// happens inside the procedure. Only BusinessException is wrapped with a message.
        /// </summary>
        public void EstableceReferencia(string idEstadoCuentaBancario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Treasury", "EstadosCuentaBancariosDetSetReferencia", Connection, Transaction);
                sp.Parameters.Add("@IdEstadoCuentaBancario", DbType.String).Value = idEstadoCuentaBancario;
                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw new BusinessException("Error al establecer las referencias", ex);
            }
        }
        /// <summary>
        /// Runs ConciliarPagosVsBancos for one statement. ApplyActivity calls it only after
        /// overlapping statements have been merged, so the merged detail rows are included.
        /// </summary>
        private void ConciliarPagos(string idEstadoCuentaBancario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Treasury", "ConciliarPagosVsBancos", Connection, Transaction);
                sp.Parameters.Add("@IdEstadoCuentaBancario", DbType.String).Value = idEstadoCuentaBancario;
                // Timeout set to zero, as for the other long-running reconciliation and report
                // calls in this class.
                sp.CommandTimeOut = 0;
                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw new BusinessException("Error al conciliar contra pagos", ex);
            }
        }
        /// <summary>
        /// The schema and table names handed to the base are the same ones used by the stored
        /// procedure calls in this class. Connection and Transaction are stored here, and every
        /// later command passes them on.
        /// </summary>
        public EstadoCuentaBancarioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Treasury", "EstadosCuentaBancarios", "EstadosCuentaBancariosDet", "TREASURY_ESTADO_CUENTA_BANCARIO", "IdEstadoCuentaBancario", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }
        /// <summary>
        /// Chains with a null transaction.
        /// </summary>
        public EstadoCuentaBancarioService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }
        /// <summary>
        /// Chains with a null connection.
        /// </summary>
        public EstadoCuentaBancarioService(Guid sessionID)
            : this(sessionID, null)
        { }
        /// <summary>
        /// Chains with an empty session Guid.
        /// </summary>
        internal EstadoCuentaBancarioService()
            : this(Guid.Empty)
        { }

        /// <summary>
        /// Marks one detail row as reconciled against a reference document and a policy line,
        /// passing both the internal policy ids and the Contpac ids, plus the origin. Values go to
        /// the procedure unchanged, so any validation is left to the procedure.
        /// </summary>
        public void ConciliarDetalle(int idEstadosCuentaBancariosDet, string idDocumentoRef, int conciliadoReferencia, string idPoliza, int idPolizaDet, int idPolizaContpac, int idPolizaDetContpac, string origen)
        {
            try
            {
                StoredProcedure cmd = new StoredProcedure("Treasury", "EstadosCuentaBancariosDet_Concilia", Connection, Transaction);
                cmd.Parameters.Add("@IdDocumentoRef", DbType.String).Value = idDocumentoRef;
                cmd.Parameters.Add("@ConciliadoReferencia", DbType.Int32).Value = conciliadoReferencia;
                cmd.Parameters.Add("@IdPoliza", DbType.String).Value = idPoliza;
                cmd.Parameters.Add("@IdPolizaDet", DbType.Int32).Value = idPolizaDet;
                cmd.Parameters.Add("@IdPolizaContpac", DbType.Int32).Value = idPolizaContpac;
                cmd.Parameters.Add("@IdPolizaDetContpac", DbType.Int32).Value = idPolizaDetContpac;
                cmd.Parameters.Add("@Origen", DbType.String).Value = origen;
                cmd.Parameters.Add("@IdEstadosCuentaBancariosDet", DbType.Int32).Value = idEstadosCuentaBancariosDet;
                cmd.Execute();
            }
            catch (BusinessException ex)
            {
                throw new BusinessException("Error al marcar detalle", ex);
            }
        }


        /// <summary>
        /// Loads the income reconciliation candidates for a statement, origin and account, and maps
        /// each row to an item. It then numbers the candidates of each detail row and marks detail
        /// rows that have more than one candidate. An empty result returns an empty list.
        /// </summary>
        public List<EstadoCuentaBancarioConciliarItem> ConciliarIngresos(string idEstadoCuentaBancario, string origen, string cuenta)
        {
            List<EstadoCuentaBancarioConciliarItem> res = new List<EstadoCuentaBancarioConciliarItem>();
            try
            {
               StoredProcedure cmd = new StoredProcedure("Treasury", "EstadoCuentaConciliacionIngresosGet", Connection, Transaction);
               cmd.Parameters.Add("@IdEstadoCuenta", DbType.String).Value = idEstadoCuentaBancario;
               cmd.Parameters.Add("@Origen", DbType.String).Value = origen;
               cmd.Parameters.Add("@Cuenta", DbType.String).Value = cuenta;
               cmd.CommandTimeOut = 0;
               DataTable table = new DataTable();
               table = cmd.GetTable();
               res = table.ToList<EstadoCuentaBancarioConciliarItem>();
                int IdEstadosCuentaBancariosDet = 0;
                int Ord = 0;
                // Numbers rows within each consecutive run of the same detail id. The first row of
                // a run gets Sel = true and Cont = 1, and the following rows get Cont 2, 3 and so
                // on. This relies on the procedure returning rows grouped by detail id; a detail
                // id that shows up again later starts a new run and gets Sel again. Because the
                // tracker starts at 0, a leading row whose detail id is 0 is not marked Sel.
                foreach (EstadoCuentaBancarioConciliarItem item in res)
                {
                    if (IdEstadosCuentaBancariosDet != item.IdEstadosCuentaBancariosDet)
                    {
                        IdEstadosCuentaBancariosDet = item.IdEstadosCuentaBancariosDet;
                        item.Sel = true;
                        Ord = 0;
                    }
                    Ord++;
                    item.Cont = Ord;

                }
                // Sums Cont per detail id. A single candidate sums to 1, while two or more sum to
                // at least 3 (1+2), so "cuantos > 1" means the detail row has several candidates.
                var items = res.GroupBy(a => new { IdEstadosCuentaBancariosDet = a.IdEstadosCuentaBancariosDet })
                        .Select(g => new { IdEstadosCuentaBancariosDet = g.Key.IdEstadosCuentaBancariosDet, cuantos = g.Sum(x => x.Cont) });
                // Every item whose detail row has several candidates gets Color = -1. Example:
                // detail 7 with three rows has Cont 1, 2, 3 and a sum of 6, so all three rows get
                // -1. Detail 8 with one row sums to 1 and keeps its Color.
                foreach (EstadoCuentaBancarioConciliarItem item in res)
                {
                    foreach (var ite in items)
                    {
                        if (item.IdEstadosCuentaBancariosDet == ite.IdEstadosCuentaBancariosDet && ite.cuantos > 1) item.Color = -1;
                    }
                }
            }
            catch (BusinessException ex)
            {
                throw new BusinessException("Error al obtener conciliación de ingresos", ex);
            }

            return res;
        }

        /// <summary>
        /// Loads the "CONCILIACION" format for the statement's branch and decodes its file as UTF-8
        /// text to use as the report definition. The report data comes from ConciliacionRPT with
        /// the two balances, and the result is rendered as PDF bytes. Every exception, not only
        /// business ones, is wrapped in a BusinessException.
        /// </summary>
        public byte[] ToPdf(EstadoCuentaBancarioInfo EstadoCuentaBancario, decimal saldoEmpresa, decimal saldoEstadoCuentaBancario)
        {
            try
            {
                LocalReport lr = new LocalReport();
                FormatoService ServFormatos = new FormatoService(SessionID, Connection, Transaction);
                FormatoInfo Formato = new FormatoInfo();
                // GetDetail fills the Formato instance passed in; its Archivo content is read
                // right after this call.
                ServFormatos.GetDetail(EstadoCuentaBancario.IdSucursal, "CONCILIACION", Formato, false);
                UTF8Encoding encoding = new UTF8Encoding();
                string reportDefinition = encoding.GetString(Formato.Archivo.Content);
                StringReader file = new StringReader(reportDefinition);
                lr.LoadReportDefinition(file);
                DataTable dtConciliacionRPT = ConciliacionRPT(EstadoCuentaBancario.Identity, saldoEmpresa, saldoEstadoCuentaBancario);
                // The data source name "Conciliacion" must match the dataset name inside the
                // report definition, or the report gets no rows.
                lr.DataSources.Add(new ReportDataSource("Conciliacion", dtConciliacionRPT));
                lr.Refresh();
                string reportType = "";
                string mimeType = "";
                string encoding2 = "";
                // A page 11in wide by 8.5in high is letter size in landscape, with half-inch
                // margins on all sides.
                string deviceInfo = "<DeviceInfo>  <OutputFormat>PDF</OutputFormat>  <PageWidth>11in</PageWidth>  <PageHeight>8.5in</PageHeight>  <MarginTop>0.5in</MarginTop>  <MarginLeft>0.5in</MarginLeft>  <MarginRight>0.5in</MarginRight>  <MarginBottom>0.5in</MarginBottom></DeviceInfo>";
                Warning[] warnings = null;
                string[] streams = null;
                // The out values for MIME type, encoding, streams and warnings are not used; only
                // the rendered bytes are returned.
                byte[] renderedBytes = lr.Render("PDF", deviceInfo, out reportType, out mimeType, out encoding2, out streams, out warnings);
                return renderedBytes;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la conciliación", ex);
            }
        }

        /// <summary>
        /// Returns the report rows from EstadosCuentaBancariosConciliacionRPT, sending the company
        /// balance and the bank statement balance together with the statement id. Any exception is
        /// wrapped.
        /// </summary>
        private DataTable ConciliacionRPT(string idEstadoCuentaBancario, decimal saldoEmpresa, decimal saldoEstadoCuenta)
        {
            DataTable table = new DataTable();
            try
            {
                StoredProcedure sp = new StoredProcedure("Treasury", "EstadosCuentaBancariosConciliacionRPT", Connection, Transaction);
                sp.Parameters.Add("@IdEstadoCuentaBancario", DbType.String).Value = idEstadoCuentaBancario;
                sp.Parameters.Add("@SaldoEmpresa", DbType.Decimal).Value = saldoEmpresa;
                sp.Parameters.Add("@SaldoEstadoCuenta", DbType.Decimal).Value = saldoEstadoCuenta;
                sp.CommandTimeOut = 0;
                table = sp.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener datos de la conciliación", ex);
            }
            return table;
        }

        /// <summary>
        /// Merges into the destination statement the reconciliations of other statements of the
        /// same account that overlap its first-to-last movement dates. It refuses to run if any
        /// overlapping statement is not in the CONCILIADO_PARCIAL step. Each overlapping statement
        /// must lie entirely inside the destination's dates; its reconciliation is then transferred
        /// and the statement is deactivated.
        /// </summary>
        public void TransferirConciliacion(EstadoCuentaBancarioInfo EstadoCuentaBancarioDestino)
        {
            DataTable EstadosCuentaEmpalmables;
            EstadosCuentaEmpalmables = this.EstadosCuentaEmpalmables(EstadoCuentaBancarioDestino.IdCuentaBancaria, EstadoCuentaBancarioDestino.FechaPrimerMovimiento, EstadoCuentaBancarioDestino.FechaUltimoMovimiento);
            // The filter keeps the other statements (the destination's own Identity is excluded)
            // that are not in CONCILIADO_PARCIAL. Any such row blocks the whole merge before
            // anything is changed.
            DataView dataView = new DataView(EstadosCuentaEmpalmables, "TagWorkFlowCurrentStep <> 'CONCILIADO_PARCIAL' and IdEstadoCuentaBancario <>'" + EstadoCuentaBancarioDestino.Identity + "'", "", DataViewRowState.CurrentRows);
            if (dataView.Count > 0)
            {
                throw new BusinessException("Existen estados de cuenta que se empalman, eliminelos o dejelos en estatus de CONCILIACION PARCIAL");
            }
            // After the check, every remaining row other than the destination is in
            // CONCILIADO_PARCIAL. If a row fails the date check partway through the loop, the rows
            // before it have already been transferred and deactivated on the shared Connection and
            // Transaction.
            foreach (DataRow row in EstadosCuentaEmpalmables.Rows)
            {
                if (row["IdEstadoCuentaBancario"].ToString() != EstadoCuentaBancarioDestino.Identity)
                {
                    // Example: for a destination covering days 1 to 31 of a month, a statement
                    // running from day 25 to day 5 of the next month ends after the destination's
                    // last date and throws.
                    if ((DateTime)row["FechaPrimerMovimiento"] < EstadoCuentaBancarioDestino.FechaPrimerMovimiento || (DateTime)row["FechaUltimoMovimiento"] > EstadoCuentaBancarioDestino.FechaUltimoMovimiento)
                    {
                        throw new BusinessException("El estado de cuenta " + row["IdEstadoCuentaBancario"].ToString() + " está fuera del rango de fechas");
                    }
                    // The transfer runs before Deactivate, so the reconciliation is moved while
                    // the origin statement is still active.
                    TransferirConciliacion(row["IdEstadoCuentaBancario"].ToString(), EstadoCuentaBancarioDestino.Identity);
                    Deactivate(row["IdEstadoCuentaBancario"].ToString());
                }
            }
        }
        /// <summary>
        /// Fills a table with the statements of the account that fxEstadosCuentaBancariosExistentes
        /// returns for the date range. The caller needs the columns IdEstadoCuentaBancario,
        /// TagWorkFlowCurrentStep, FechaPrimerMovimiento and FechaUltimoMovimiento. Unlike Exists,
        /// the dates are sent as full DateTime values with their time of day.
        /// </summary>
        private DataTable EstadosCuentaEmpalmables(int idCuentaBancaria, DateTime fechaIni, DateTime fechaFin)
        {
            DataTable DtEstadosCuenta = new DataTable();
            try
            {
                FunctionSQL cmd = new FunctionSQL("Treasury", "fxEstadosCuentaBancariosExistentes", Connection, Transaction);
                cmd.Parameters.Add("@IdCuentaBancaria", DbType.Int32).Value = idCuentaBancaria;
                cmd.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni;
                cmd.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin;
                cmd.Fill(DtEstadosCuenta);
            }
            catch (BusinessException ex)
            {
                throw new BusinessException("Error al marcar detalle", ex);
            }
            return DtEstadosCuenta;
        }

        /// <summary>
        /// Moves the reconciliation data of one statement onto another through
        /// EstadoCuentaBancarioTransfiereConciliacion. Only BusinessException is wrapped.
        /// </summary>
        private void TransferirConciliacion(string idEstadoCuentaBancarioOrigen, string idEstadoCuentaBancarioDestino)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Treasury", "EstadoCuentaBancarioTransfiereConciliacion", Connection, Transaction);
                sp.Parameters.Add("@IdEstadoCuentaBancarioOrigen", DbType.String).Value = idEstadoCuentaBancarioOrigen;
                sp.Parameters.Add("@IdEstadoCuentaBancarioDestino", DbType.String).Value = idEstadoCuentaBancarioDestino;
                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw new BusinessException("Error al transferir conciliación entre estados de cuenta empalmados", ex);
            }
        }

        public override EstadoCuentaBancarioInfo Create()
        {
            return new EstadoCuentaBancarioInfo();
        }
        protected override bool ValidateInfo(EstadoCuentaBancarioInfo info)
        {
            return base.ValidateInfo(info);
        }
        /// <summary>
        /// Loads the document through the base and then copies the extra header columns from
        /// DocInfo, so base.GetDetail must run first. Each cast unboxes an exact type, so a DBNull
        /// or a column of a different type throws InvalidCastException. Only the columns listed
        /// here are read back, fewer than Update sends.
        /// </summary>
        public override EstadoCuentaBancarioInfo GetDetail(string documentId)
        {
            EstadoCuentaBancarioInfo estadoCuentaBancario = base.GetDetail(documentId);
            estadoCuentaBancario.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            estadoCuentaBancario.IdCuentaBancaria    = (int)DocInfo["IdCuentaBancaria"];
            estadoCuentaBancario.FechaPrimerMovimiento = (DateTime)DocInfo["FechaPrimerMovimiento"];
            estadoCuentaBancario.FechaUltimoMovimiento = (DateTime)DocInfo["FechaUltimoMovimiento"];
            estadoCuentaBancario.SaldoInicial                     = (decimal)DocInfo["SaldoInicial"];
            estadoCuentaBancario.SaldoFinal                       = (decimal)DocInfo["SaldoFinal"];
            estadoCuentaBancario.ChequesGirados                   = (int)DocInfo["ChequesGirados"];
            estadoCuentaBancario.ChequesExentos = (int)DocInfo["ChequesExentos"];
            estadoCuentaBancario.SaldoPromedioPeriodo             = (decimal)DocInfo["SaldoPromedioPeriodo"];
            estadoCuentaBancario.SaldoPromedioAnio                = (decimal)DocInfo["SaldoPromedioAnio"];
            estadoCuentaBancario.DiasTranscurridosPeriodo         = (int)DocInfo["DiasTranscurridosPeriodo"];
            estadoCuentaBancario.DiasTranscurridosAnio            = (int)DocInfo["DiasTranscurridosAnio"];
            estadoCuentaBancario.TasaBrutaPeriodo                 = (decimal)DocInfo["TasaBrutaPeriodo"];
            estadoCuentaBancario.TasaNetaPeriodo                  = (decimal)DocInfo["TasaNetaPeriodo"];
            estadoCuentaBancario.TasaNetaAnio                     = (decimal)DocInfo["TasaNetaAnio"];
            estadoCuentaBancario.ImpuestoRetenidoPeriodo          = (decimal)DocInfo["ImpuestoRetenidoPeriodo"];
            estadoCuentaBancario.InteresesPagadosPeriodo          = (decimal)DocInfo["InteresesPagadosPeriodo"];
            estadoCuentaBancario.InteresesPagadosAnio             = (decimal)DocInfo["InteresesPagadosAnio"];
            return estadoCuentaBancario;
        }
        /// <summary>
        /// Adds the extra header columns, including deposit and withdrawal totals and the
        /// reconciled counts and amounts per source, to SPUpdate. It then calls base.Update; the
        /// parameters have to be in place before that call.
        /// </summary>
        public override EstadoCuentaBancarioInfo Update(EstadoCuentaBancarioInfo estadoCuentaBancario)
        {
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = estadoCuentaBancario.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdCuentaBancaria", DbType.Int32).Value = estadoCuentaBancario.IdCuentaBancaria;
            SPUpdate.Parameters.Add("@FechaPrimerMovimiento", DbType.DateTime).Value = estadoCuentaBancario.FechaPrimerMovimiento;
            SPUpdate.Parameters.Add("@FechaUltimoMovimiento", DbType.DateTime).Value = estadoCuentaBancario.FechaUltimoMovimiento;
            SPUpdate.Parameters.Add("@SaldoInicial", DbType.Decimal).Value = estadoCuentaBancario.SaldoInicial;
            SPUpdate.Parameters.Add("@SaldoFinal", DbType.Decimal).Value = estadoCuentaBancario.SaldoFinal;
            SPUpdate.Parameters.Add("@TotalDepositos", DbType.Int32).Value = estadoCuentaBancario.TotalDepositos;
            SPUpdate.Parameters.Add("@ImporteDepositos", DbType.Decimal).Value = estadoCuentaBancario.ImporteDepositos;
            SPUpdate.Parameters.Add("@TotalRetiros", DbType.Int32).Value = estadoCuentaBancario.TotalRetiros;
            SPUpdate.Parameters.Add("@ImporteRetiros", DbType.Decimal).Value = estadoCuentaBancario.ImporteRetiros;
            SPUpdate.Parameters.Add("@ChequesGirados", DbType.Int32).Value = estadoCuentaBancario.ChequesGirados;
            SPUpdate.Parameters.Add("@ChequesExentos", DbType.Int32).Value = estadoCuentaBancario.ChequesExentos;
            SPUpdate.Parameters.Add("@SaldoPromedioPeriodo", DbType.Decimal).Value = estadoCuentaBancario.SaldoPromedioPeriodo;
            SPUpdate.Parameters.Add("@SaldoPromedioAnio", DbType.Decimal).Value = estadoCuentaBancario.SaldoPromedioAnio;
            SPUpdate.Parameters.Add("@DiasTranscurridosPeriodo", DbType.Int32).Value = estadoCuentaBancario.DiasTranscurridosPeriodo;
            SPUpdate.Parameters.Add("@DiasTranscurridosAnio", DbType.Int32).Value = estadoCuentaBancario.DiasTranscurridosAnio;
            SPUpdate.Parameters.Add("@TasaBrutaPeriodo", DbType.Decimal).Value = estadoCuentaBancario.TasaBrutaPeriodo;
            SPUpdate.Parameters.Add("@TasaNetaPeriodo", DbType.Decimal).Value = estadoCuentaBancario.TasaNetaPeriodo;
            SPUpdate.Parameters.Add("@TasaNetaAnio", DbType.Decimal).Value = estadoCuentaBancario.TasaNetaAnio;
            SPUpdate.Parameters.Add("@ImpuestoRetenidoPeriodo", DbType.Decimal).Value = estadoCuentaBancario.ImpuestoRetenidoPeriodo;
            SPUpdate.Parameters.Add("@InteresesPagadosPeriodo", DbType.Decimal).Value = estadoCuentaBancario.InteresesPagadosPeriodo;
            SPUpdate.Parameters.Add("@InteresesPagadosAnio", DbType.Decimal).Value = estadoCuentaBancario.InteresesPagadosAnio;
            SPUpdate.Parameters.Add("@MovimientosConciliadosDepositos", DbType.Int32).Value = estadoCuentaBancario.MovimientosConciliadosDepositos;
            SPUpdate.Parameters.Add("@MovimientosConciliadosDorrivanDepositos", DbType.Int32).Value = estadoCuentaBancario.MovimientosConciliadosDorrivanDepositos;
            SPUpdate.Parameters.Add("@MovimientosConciliadosContpacDepositos", DbType.Int32).Value = estadoCuentaBancario.MovimientosConciliadosContpacDepositos;
            SPUpdate.Parameters.Add("@MovimientosConciliadosRetiros", DbType.Int32).Value = estadoCuentaBancario.MovimientosConciliadosRetiros;
            SPUpdate.Parameters.Add("@MovimientosConciliadosDorrivanRetiros", DbType.Int32).Value = estadoCuentaBancario.MovimientosConciliadosDorrivanRetiros;
            SPUpdate.Parameters.Add("@MovimientosConciliadosContpacRetiros", DbType.Int32).Value = estadoCuentaBancario.MovimientosConciliadosContpacRetiros;
            SPUpdate.Parameters.Add("@ImporteConciliadosRetiros", DbType.Decimal).Value = estadoCuentaBancario.ImporteConciliadosRetiros;
            SPUpdate.Parameters.Add("@ImporteConciliadosDepositos", DbType.Decimal).Value = estadoCuentaBancario.ImporteConciliadosDepositos;
            SPUpdate.Parameters.Add("@ImporteConciliadosDorrivanRetiros", DbType.Decimal).Value = estadoCuentaBancario.ImporteConciliadosDorrivanRetiros;
            SPUpdate.Parameters.Add("@ImporteConciliadosDorrivanDepositos", DbType.Decimal).Value = estadoCuentaBancario.ImporteConciliadosDorrivanDepositos;
            SPUpdate.Parameters.Add("@ImporteConciliadosContpacRetiros", DbType.Decimal).Value = estadoCuentaBancario.ImporteConciliadosContpacRetiros;
            SPUpdate.Parameters.Add("@ImporteConciliadosContpacDepositos", DbType.Decimal).Value = estadoCuentaBancario.ImporteConciliadosContpacDepositos;
            return base.Update(estadoCuentaBancario);
        }
        public override EstadoCuentaBancarioDetail CreateDetail()
        {
            return new EstadoCuentaBancarioDetail();
        }
        /// <summary>
        /// Writes one detail row through EstadosCuentaBancariosDetUPD, linking it to its header
        /// through the document's Identity and FechaSys.
        /// </summary>
        protected override void UpdateDetail(EstadoCuentaBancarioInfo document, EstadoCuentaBancarioDetail docDetail)
        {
            StoredProcedure cmd = new StoredProcedure("Treasury", "EstadosCuentaBancariosDetUPD", Connection, Transaction);
            // @ID is InputOutput, so the procedure can write an ID back into the parameter; this
            // method does not read it back into docDetail.
            cmd.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            cmd.Parameters.Add("@IdEstadoCuentaBancario", DbType.String).Value = document.Identity;
            cmd.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            cmd.Parameters.Add("@FechaMovimiento", DbType.DateTime).Value = docDetail.FechaMovimiento;
            cmd.Parameters.Add("@Concepto", DbType.String).Value = docDetail.Concepto;
            cmd.Parameters.Add("@ImporteRetiros", DbType.Decimal).Value = docDetail.ImporteRetiros;
            cmd.Parameters.Add("@ImporteDepositos", DbType.Decimal).Value = docDetail.ImporteDepositos;
            cmd.Parameters.Add("@Referencia", DbType.String).Value = docDetail.Referencia;
            cmd.Parameters.Add("@Conciliado", DbType.Boolean).Value = docDetail.Conciliado;
            cmd.Parameters.Add("@ConciliadoReferencia", DbType.Int32).Value = docDetail.ConciliadoReferencia;
            cmd.Parameters.Add("@IdDocumentoRef", DbType.String).Value = docDetail.IdDocumentoRef;
            cmd.Parameters.Add("@FechaDocumentoRef", DbType.DateTime).Value = docDetail.FechaDocumentoRef;
            cmd.Execute();
        }
        /// <summary>
        /// Only the "APPLY" activity does work here; other tags return without touching the
        /// database. Overlapping statements are merged first and payments are reconciled second, so
        /// the reconciliation sees the merged detail rows. The merge can throw and stop the apply
        /// before payment reconciliation runs.
        /// </summary>
        protected override void ApplyActivity(EstadoCuentaBancarioInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "APPLY")
            {
                TransferirConciliacion(document);
                ConciliarPagos(document.Identity);
            }
        }
        protected override void CancelActivity(EstadoCuentaBancarioInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }
    }
}
