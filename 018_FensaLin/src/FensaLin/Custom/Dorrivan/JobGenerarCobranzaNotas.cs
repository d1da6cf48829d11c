/*
 * Creates and activates a cobranza for each pending pairing of a note and a receivable returned by
 * Credit.fxNotasGenerarCobranza, and writes the new cobranza id back onto that pairing. Execute
 * takes the session from the queued job and runs Generar. Generar first reads the list on a
 * short-lived connection. Then, for each row, it opens a fresh connection and transaction shared
 * by every service call, GenerarCobranza and UpdateCobranzasNotas. The Connection and Transaction
 * fields are reassigned at each step, so only one row's work is open at a time. The first failing
 * row is rolled back and stops the job; earlier rows stay committed.
 */
using Miratix.Business.Credito;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Tracing;
using System;
using System.Data;
using System.IO;
using SucursalInfo = Miratix.Business.Credito.SucursalInfo;
using SucursalService = Miratix.Business.Credito.SucursalService;

namespace FensaLin.Custom.Dorrivan
{
    public class JobGenerarCobranzaNotas : IQueueable
    {

        #region Variables

        private SessionInfo Session;
        private IDbConnection Connection;
        private IDbTransaction Transaction;

        #endregion

        /// <summary>
        /// Este job sólo se ejecuta desde entradas ya encoladas (sus parámetros los pone quien lo encola), no se programa.
        /// </summary>
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new BusinessException("Method not supported");
        }

        #region crear cobranza

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            // Session must be set before Generar, because every service constructor and the caja
            // lookup read it.
            Session = job.Session;
            Generar();
        }

        private void Generar()
        {
            EventLog.WriteEntry("Paso 01:", EventLogType.Information, "Monitores Genera Cobranza Notas");
            DataTable tbl = new DataTable();
            // The query closes its connection before the loop, so the rows are a snapshot read
            // before any cobranza is created.
            tbl = GetNotasGenerarCobranza();
            EventLog.WriteEntry("Paso 02: Cuentas=" + tbl.Rows.Count.ToString() , EventLogType.Information, "Monitores Genera Cobranza Notas");
            foreach (DataRow dr in tbl.Rows)
            {

                try
                {
                    Connection = DataServices.OpenConnection();

                    try
                    {
                        // One transaction spans loading the data, creating the cobranza with its
                        // payment form, activating it and updating Cobranzas_Notas, so a row gets
                        // all of these or none.
                        Transaction = Connection.BeginTransaction();

                        CuentaPorCobrarInfo cPc = new CuentaPorCobrarInfo();
                        CuentaPorCobrarService nService = new CuentaPorCobrarService(Session.SessionID, Connection, Transaction);
                        cPc = nService.GetDetail(dr["IdCuentaPorCobrar"].ToString());

                        EventLog.WriteEntry("Paso 03:" , EventLogType.Information, "Monitores Genera Cobranza Notas");

                        NotaInfo nota = new NotaInfo();
                        NotaService notaService = new NotaService(Session.SessionID, Connection, Transaction);

                        nota = notaService.GetDetail(dr["IdNota"].ToString());

                        // Importe is parsed from its string form using the current culture. For
                        // example, 150.50 becomes 150.50m and serves both as the payment-form
                        // amount and as the amount applied to the receivable.
                        decimal impAbono = decimal.Parse(dr["Importe"].ToString());

                        EventLog.WriteEntry("Paso 04:" , EventLogType.Information, "Monitores Genera Cobranza Notas");
                        string idCobranza = "";
                        idCobranza = GenerarCobranza(cPc, nota, impAbono, Connection, Transaction);

                        UpdateCobranzasNotas(nota.Identity, cPc.Identity, idCobranza, Connection, Transaction);

                        EventLog.WriteEntry("Paso 05:" , EventLogType.Information, "Monitores Genera Cobranza Notas");

                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The rollback undoes only this row. The throw then leaves the loop, so
                        // later rows are not processed and earlier rows keep their committed
                        // cobranzas.
                        Transaction.Rollback();

                        EventLog.WriteEntry("Paso 06:" + ex.ToString() , EventLogType.Information, "Monitores Genera Cobranza Notas");
                        throw new BusinessException("Error generar la cobranza. Nota: " + dr["IdNota"].ToString() + " , cPc: " + dr["IdCuentaPorCobrar"].ToString(), ex);
                    }
                    finally
                    {
                        Connection.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Any row failure, including a failed cobranza, ends up here and is wrapped
                    // again. The message naming the note and receivable ids sits in the inner
                    // exception.
                    throw new BusinessException("Error al establecer la conexion.", ex);
                }
            }
        }

        /// <summary>
        /// Builds the cobranza in memory, saves it, attaches the payment form to the saved record
        /// and activates it, then returns the saved identity for Cobranzas_Notas. All service calls
        /// share the caller's connection and transaction.
        /// </summary>
        private string GenerarCobranza(CuentaPorCobrarInfo cPc, NotaInfo nota, decimal importeAbono, IDbConnection CnnLoc, IDbTransaction TranLoc)
        {
            try
            {

                CobranzaInfo cobroInfo;

                cobroInfo = new CobranzaInfo();
                
                NotaTipoInfo notaTipoInfo;

                notaTipoInfo = new NotaTipoInfo();

                NotaTipoService notaTipoService = new NotaTipoService(Session.SessionID, CnnLoc, TranLoc);
                // The note type fills notaTipoInfo, whose IdCobroTipo later becomes the cobranza's
                // IdCobroTipo.
                notaTipoService.GetDetail(nota.IdNotaTipo, notaTipoInfo, false);

                cobroInfo.IdSucursal = nota.IdSucursal;

                cobroInfo.CondicionesPago = cPc.CondicionesPago;
                cobroInfo.FechaCuentaPorCobrar = cPc.FechaSys;

                //Se carga la forma de pago de la nota

                FormaPagoDetail tFormaPago = new FormaPagoDetail();

                // The single payment form takes its method from the note's base record and carries
                // the full amount being applied.
                tFormaPago.IdFormaPago = nota.NotaBase.IdFormaPago;

                tFormaPago.Monto = importeAbono;

                cobroInfo.FormasPagosDetails.Add(tFormaPago);

                //-- Marcar detalles como agregados
                foreach (FormaPagoDetail item in cobroInfo.FormasPagosDetails)
                {
                    item.SetModified();
                }


                EventLog.WriteEntry("Paso 04.1:"+ nota.IdSucursal.ToString() +" iDcPC:" +cPc.Identity.ToString() ,EventLogType.Information, "Monitores Genera Cobranza Notas");

                // The caja is found in two steps. The accounting branch record for the note's
                // IdSucursal supplies its Code. That code, together with the session user's
                // IdBranch, selects the credit branch record whose IdCajaPredeterminada is used.
                Miratix.Business.Contabilidad.SucursalService tSucService = new Miratix.Business.Contabilidad.SucursalService(Session.SessionID, CnnLoc, TranLoc); 
                Miratix.Business.Contabilidad.SucursalInfo tSucursal = tSucService.Create();
                tSucService.GetDetail(nota.IdSucursal, tSucursal); 

                SucursalService sService = new SucursalService(Session.SessionID, CnnLoc, TranLoc);
                SucursalInfo sInfo = sService.Create();
                
                sService.GetDetail(Session.User.IdBranch,tSucursal.Code, sInfo, false);

                cobroInfo.IdCaja = sInfo.IdCajaPredeterminada;

                EventLog.WriteEntry("Paso 04.2: Caja" + sInfo.IdCajaPredeterminada.ToString() + " IdBranch: " + Session.User.IdBranch.ToString() , EventLogType.Information, "Monitores Genera Cobranza Notas");
                cobroInfo.IdCobroTipo = notaTipoInfo.IdCobroTipo;
                cobroInfo.IdCuentaPorCobrarTit = cPc.Identity;
                cobroInfo.FechaCuentaPorCobrar = cPc.FechaSys;

                // One detail line applies the whole importeAbono to the receivable, so the
                // cobranza's applied total equals its payment amount.
                CobranzaDetail detail = new CobranzaDetail();

                detail.IdCuentaPorCobrarTit = cPc.Identity;

                detail.FechaCuentaPorCobrar = cPc.FechaSys;

                detail.Importe = importeAbono;

                cobroInfo.Details.Add(detail);

                //-- Marcar detalles como agregados
                foreach (CobranzaDetail item in cobroInfo.Details)
                {
                    item.SetModified();
                }

                EventLog.WriteEntry("Paso 04.3:" , EventLogType.Information, "Monitores Genera Cobranza Notas");

                CobranzaService cService = new CobranzaService(Session.SessionID, CnnLoc, TranLoc);
                //-- Insertar cobranza
                CobranzaInfo idc = new CobranzaInfo();

                // Update returns the stored cobranza; from here on its Identity and IdCaja are
                // used rather than those of cobroInfo.
                idc = cService.Update(cobroInfo);
                EventLog.WriteEntry("Paso 04.4:" + idc.Identity.ToString() , EventLogType.Information, "Monitores Genera Cobranza Notas");

                CobranzaFormaPagoDetail cFormaPagoDetail = new CobranzaFormaPagoDetail();

                cFormaPagoDetail.IdCaja = idc.IdCaja;

                // tFormaPago is the same object already held in cobroInfo.FormasPagosDetails, so
                // the loop below marks it modified before UpdateFormaPago receives it.
                cFormaPagoDetail.FormaPagoDetail.Add(tFormaPago);

                //-- Marcar detalles como agregados
                foreach (FormaPagoDetail item in cobroInfo.FormasPagosDetails)
                {
                    item.SetModified();
                }

                cService.UpdateFormaPago(idc.Identity, cFormaPagoDetail);

                // Activation comes last, after the cobranza and its payment form are stored, and
                // still inside the caller's transaction.
                cService.Activate(idc.Identity);

                EventLog.WriteEntry("Paso 04.5:" , EventLogType.Information, "Monitores Genera Cobranza Notas");

                return idc.Identity;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar cobranza.", ex);
            }
        }




        private DataTable GetNotasGenerarCobranza()
        {

            DataTable tbl = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();

                // Runs on the Connection field with no transaction. The field is closed in finally
                // and later reassigned for each row by Generar.
                FunctionSQL fnSQL = new FunctionSQL("Credit", "fxNotasGenerarCobranza", Connection);
                fnSQL.Fill(tbl);

                return tbl;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error de conexión", ex);
            }
            finally
            {
                Connection.Close();
            }
        }

        // Actualiza el registro en la tabla Cobranzas_Notas
        private void UpdateCobranzasNotas(string idNota, string idCuentaPorCobrar, string idCobranza, IDbConnection CnnLoc, IDbTransaction TranLoc)
        {
            try
            {
                // Runs in the row's transaction, so the stored link and the cobranza commit or
                // roll back together.
                StoredProcedure sp = new StoredProcedure("Credit", "Cobranzas_Notas_ACG_UPD", CnnLoc, TranLoc);
                sp.Parameters.Add("@IdNota", DbType.String).Value = idNota;
                sp.Parameters.Add("@IdCuentaPorCobrar", DbType.String).Value = idCuentaPorCobrar;
                sp.Parameters.Add("@IdCobranza", DbType.String).Value = idCobranza;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar en Cobranzas_Notas", ex);
            }
        }

        #endregion
    }

}
