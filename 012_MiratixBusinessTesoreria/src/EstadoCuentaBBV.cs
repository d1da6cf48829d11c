/*
 * Imports a bank statement from a tabular input set and saves it as an EstadoCuentaBancarioInfo.
 * Transpiler reads the bank account and branch ids from the input parameters and maps each row by
 * column position: account, date, reference, concept, withdrawals, deposits. It then records the
 * earliest and latest movement dates and marks every line as added. Finally it saves the statement
 * in one transaction and sets its reference in a second. The session, connection and transaction
 * are kept in fields shared between these steps and the exception handlers.
 */
namespace Miratix.Business.Tesoreria
{
    using Miratix.Business.Translator;
    using Miratix.Data;
    using Miratix.Kernel.Business;
    using Miratix.Kernel.Security;
    using static Miratix.Kernel.Server;
    using Miratix.Kernel.Tracing;
    using System;
    using System.Data;
    using System.Linq;

    public class EstadoCuentaBBV : ITranspilator
    {
        internal SessionInfo Session;

        protected IDbConnection Connection;
        protected IDbTransaction Transaction;

        /// <summary>
        /// Filled while Transpiler runs. sCuentaBancaria ends up holding the first column of the
        /// last row read.
        /// </summary>
        private int IdCuentaBancaria;
        private string sCuentaBancaria;
        private int IdSucursal;

        public void Transpiler(TranspilerInfo transpiler)
        {

            EventLog.WriteEntry("Transpiler data input Conciliacion", EventLogType.Debug);
            try
            {
                var datainput = transpiler.DatasetInput.Data;

                // Rejecting an empty table before any connection is opened guarantees at least one
                // line, so the later First and Last calls have something to return.
                if (datainput == null || datainput.Rows.Count == 0)
                {
                    throw new BusinessException("Conjunto de datos vacío");
                }

                // validando los parametros
                transpiler.DatasetInput.Parameters.ForEach(param =>
                {
                    if (param.Field == "IdCuentaBancaria")
                    {
                        // An empty Value falls back to DefaultValue. Text that does not parse
                        // leaves the id at 0; for example "12a" yields 0.
                        var str = param.Value == string.Empty ? param.DefaultValue : param.Value;
                        int i = 0;
                        int.TryParse(str, out i);
                        IdCuentaBancaria = i;
                    }

                    if (param.Field == "IdSucursal")
                    {

                        var str = param.Value == string.Empty ? param.DefaultValue : param.Value;
                        int i = 0;
                        int.TryParse(str, out i);
                        IdSucursal = i;
                    }

                });
                // assigning the values to the Entity Object
                EstadoCuentaBancarioInfo info = new EstadoCuentaBancarioInfo();
                info.IdCuentaBancaria = IdCuentaBancaria;
                info.IdSucursal = IdSucursal;

                foreach (DataRow item in datainput.Rows)
                {
                    EstadoCuentaBancarioDetail detail = new EstadoCuentaBancarioDetail();

                    sCuentaBancaria = item[0].ToString();

                    var sDate = item[1].ToString();
                    DateTime d;
                    d = default(DateTime);
                    // A date that does not parse becomes DateTime.MinValue instead of failing the
                    // import.
                    DateTime.TryParse(sDate, out d);
                    detail.FechaMovimiento = d;
                    detail.Referencia = item[2].ToString();
                    detail.Concepto = item[3].ToString();
                    var sRetiros = item[4].ToString();
                    var sDepositos = item[5].ToString();

                    decimal dRetiros;
                    decimal dDepositos;
                    dRetiros = 0;
                    dDepositos= 0;

                    // A blank or non-numeric cell yields 0 for that amount rather than an error.
                    decimal.TryParse(sRetiros, out dRetiros);
                    decimal.TryParse(sDepositos, out dDepositos);

                    detail.ImporteRetiros = dRetiros;
                    detail.ImporteDepositos = dDepositos;

                    info.Details.Add(detail);

                }
                // The sorted sequence is only used to pick the first and last dates; info.Details
                // keeps the input row order.
                var ordered = info.Details.OrderBy(i => i.FechaMovimiento);
                info.FechaPrimerMovimiento = ordered.First().FechaMovimiento;
                info.FechaUltimoMovimiento = ordered.Last().FechaMovimiento;

                foreach (var item in info.Details)
                {
                    item.SetAdded();
                }


                // call the system session
                Session = Sessions.GetSystemSession();
                // open the connection

                Connection = DataServices.OpenConnection();
                Transaction = Connection.BeginTransaction();

                var service = new EstadoCuentaBancarioService(Session.SessionID, this.Connection, Transaction);


                // The statement is saved and committed first, so its Identity is available before
                // EstableceReferencia runs.
                var resultinfo = service.Update(info);

                Transaction.Commit();

                // A fresh transaction and a service bound to it are needed because the previous
                // transaction has already been committed.
                Transaction = Connection.BeginTransaction();
                service = new EstadoCuentaBancarioService(Session.SessionID, this.Connection, Transaction);
                service.EstableceReferencia(resultinfo.Identity);

                Transaction.Commit();
            }
            catch (BusinessException bex)
            {
                // A BusinessException rolls back the current transaction, if one was started, and
                // is rethrown. Any other exception is wrapped in a BusinessException that keeps it
                // as the inner exception.
                if (Transaction != null)
                {
                    Transaction.Rollback();
                }
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al procesar el formato", ex);
            }
            finally
            {
                // Runs on every path, success or failure.
                DataServices.CloseConnection(Connection);
            }
        }
    }
}
