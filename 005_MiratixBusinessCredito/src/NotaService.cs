/*
 * Manages credit notes against receivables. Each note is saved together with a linked accounting
 * note, the receivables it applies to are recorded, a fiscal voucher is issued, and the note is
 * turned into an applied, active collection that can also lower a debtor's or debtor group's loan
 * balance. Update saves the accounting note first, then the credit note, then the relation rows,
 * then accounting-level relations built from each receivable's invoice or imported balance.
 * GenerarComprobante runs from GenerarNota or the TIMBRAR activity: it issues the voucher, adjusts
 * balances, builds the collection in GenerarCobranza and stores the collection's id on the note.
 * CancelarComprobante, reached when TIMBRAR is cancelled, reverses those steps. Every nested
 * service is given this service's Connection and Transaction, which ties its work to whatever
 * transaction the caller supplied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Business.Contabilidad;
using Miratix.Business.Contabilidad.AMECE;
using Miratix.Kernel.Business;
using System.Data.SqlClient;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Service class for managing Nota documents.
    /// </summary>    
    public class NotaService : DocumentService<NotaInfo, NotaDetail>
    {
        /// <summary>
        /// Metodo para agregar un comprobante relacionado a una nota.
        /// </summary>
        /// <param name="idNota">Id de la nota.</param>
        /// <param name="idCuentaPorCobrar">Id de la cuenta por cobrar relacionada.</param>
        /// <param name="saldoInicial">Saldo inicial de la cuenta por cobrar.</param>
        /// <param name="importe">Importe aplicado.</param>
        /// <param name="saldoFinal">Saldo final de la cuenta por cobrar.</param>
        /// <param name="idCobranzaTit">Id de la cobranza.</param>
        public void AgregarComprobante(string idNota, string idCuentaPorCobrar, decimal saldoInicial,
           decimal importe, decimal saldoFinal, string idCobranzaTit)
        {
            
            try
            {
                // Inserts a single relation row through the Credit procedure, using the service's
                // current Connection and Transaction so the row joins the caller's transaction.
                StoredProcedure sp = new StoredProcedure("Credit", "NotasRelacionesINS", Connection, Transaction);
                sp.Parameters.Add("@IdNota", DbType.String).Value = idNota;
                sp.Parameters.Add("@IdCuentaPorCobrar", DbType.String).Value = idCuentaPorCobrar;
                sp.Parameters.Add("@SaldoInicial", DbType.Decimal).Value = saldoInicial;
                sp.Parameters.Add("@Importe", DbType.Decimal).Value = importe;
                sp.Parameters.Add("@SaldoFinal", DbType.Decimal).Value = saldoFinal;
                sp.Parameters.Add("@IdCobranzaTit", DbType.String).Value = idCobranzaTit;
                sp.Execute();
                
            }
            catch (Exception ex)
            {
                // Any failure, including one from the procedure, reaches the caller as a
                // BusinessException with the original error kept as the inner exception.
                throw new BusinessException("Error al agregar comprobante", ex);
            }

        }
        /// <summary>
        /// Metodo que elimina los comprobantes relacionado a una nota.
        /// </summary>
        /// <param name="idNota">Id de la nota.</param>
        public void EliminarComprobantes(string idNota)
        {
            try
            {
                // Removes every relation row of the note in one procedure call, not one row at a
                // time.
                StoredProcedure sp = new StoredProcedure("Credit", "NotasRelacionesDelAll", Connection, Transaction);
                sp.Parameters.Add("@IdNota", DbType.String).Value = idNota;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar los comprobantes", ex);
            }
        }

        /// <summary>
        /// Writes one relation row per item through AgregarComprobante; all rows get the same
        /// idCobranzaTit. An empty list writes nothing. A failure partway leaves the earlier rows
        /// to the surrounding transaction, and the error is wrapped a second time here.
        /// </summary>
        private void SaveRelacionados(List<NotaRelaciones> Relaciones, string idNota, string idCobranzaTit)
        {
            try
            {
                // Items are processed in list order; the first exception stops the loop.
                Relaciones.ForEach(delegate(NotaRelaciones r)
                {

                    AgregarComprobante(idNota,  r.IdCuentaPorCobrar,
                                            r.SaldoInicial, r.Importe,
                                            r.SaldoFinal, idCobranzaTit);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los comprobantes relacionados",ex);
            }
        }

        /// <summary>
        /// Reads the note's relations through the fxNotasRelacionesLST function and maps each row
        /// to a NotaRelaciones. On success the result is never null: a note with no rows gives an
        /// empty list.
        /// </summary>
        public List<NotaRelaciones> ListarComprobantes(string idNota)
        {

            List<NotaRelaciones> list = null;
            try
            {

                FunctionSQL dac = new FunctionSQL("Credit", "fxNotasRelacionesLST", Connection, Transaction);
                dac.Parameters.Add("@IdNota", DbType.String).Value = idNota;
                DataTable dt = new DataTable();
                // Fill loads the whole result into memory before any mapping starts.
                dac.Fill(dt);
                list = new List<NotaRelaciones>();
                foreach (DataRow row in dt.Rows)
                {
                    var NotaRelacionesItem = new NotaRelaciones();
                    // Every column is read with a direct cast. A DBNull in any of them, or a
                    // column of another type (FolioFactura must be a long), throws
                    // InvalidCastException, and the catch below wraps it.
                    NotaRelacionesItem.IdNotaRelacion = (int)row["IdNotaRelacion"];
                    NotaRelacionesItem.IdCuentaPorCobrar = (string)row["IdCuentaPorCobrar"];
                    NotaRelacionesItem.SaldoInicial = (decimal)row["SaldoInicial"];
                    NotaRelacionesItem.Importe = (decimal)row["Importe"];
                    NotaRelacionesItem.SaldoFinal = (decimal)row["SaldoFinal"];
                    NotaRelacionesItem.IdCobranzaTit = (string)row["IdCobranzaTit"];
                    NotaRelacionesItem.idDocumentoRef = (string)row["idDocumentoRef"];
                    NotaRelacionesItem.FechaCuentaPorCobrar = (DateTime)row["FechaCuentaPorCobrar"];
                    NotaRelacionesItem.Deudor = (string)row["Deudor"];
                    NotaRelacionesItem.Serie = (string)row["Serie"];
                    NotaRelacionesItem.FolioFactura = (long)row["FolioFactura"];
                    NotaRelacionesItem.Vencimiento = (DateTime)row["Vencimiento"];
                    NotaRelacionesItem.CondicionesPagoText = (string)row["CondicionesPagoText"];
                    NotaRelacionesItem.Saldo = (decimal)row["Saldo"];
                    list.Add(NotaRelacionesItem);
                }


            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar comprobantes.", ex);
            }

            // Only reached when mapping succeeded; otherwise the catch has already thrown.
            return list;
        }
        /// <summary>
        /// Constructor default para el manejo de la sessionID.
        /// </summary>    
        /// <param name="sessionID">Id de la session.</param>
        public NotaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "Notas", "", "CREDIT_NOTA", "IdNota", sessionID)
        {
            // Connection and Transaction may be null here. The shorter constructors pass null for
            // one or both.
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Chains to the main constructor with no transaction.
        /// </summary>
        public NotaService(Guid sessionID, IDbConnection connection) :
            this(sessionID, connection, null) { }

        /// <summary>
        /// Chains down with no connection and no transaction.
        /// </summary>
        public NotaService(Guid sessionID) :
            this(sessionID, null) { }

        /// <summary>
        /// Uses Guid.Empty as the session id, together with a null connection and transaction.
        /// </summary>
        internal NotaService() :
            this(Guid.Empty) { }

        /// <summary>
        /// Builds, saves, applies and activates a collection for the note, then optionally lowers
        /// the loan balance of the debtor and/or group. Returns the saved collection's Identity,
        /// which GenerarComprobante stores on the note. Every error is wrapped as "Error al generar
        /// cobranza.", including the business rule errors thrown inside.
        /// </summary>
        private string GenerarCobranza(string condicionesPago, NotaInfo nota, decimal importeAbono, List<NotaRelaciones> relacionesNota)
        {
            try
            {
                CobranzaInfo cobranza = new CobranzaInfo();
                NotaTipoInfo notaTipo = new NotaTipoInfo();
                // The note type supplies the collection type (IdCobroTipo) and, through
                // CobroTipo.AfectaAdeudo, decides whether the loan logic further down runs.
                NotaTipoService notaTipoService = new NotaTipoService(SessionID, this.Connection, this.Transaction);
                notaTipoService.GetDetail(nota.IdNotaTipo, notaTipo);
                cobranza.IdSucursal = nota.IdSucursal;
                cobranza.CondicionesPago = condicionesPago;
                // The collection carries exactly one payment line: the note's payment form with
                // the summed amount. For example, relations of 300 and 200 give a Monto of 500.
                FormaPagoDetail fpd = new FormaPagoDetail();
                fpd.IdFormaPago = nota.NotaBase.IdFormaPago;
                fpd.Monto = importeAbono;
                cobranza.FormasPagosDetails.Add(fpd);
                // Marks each payment line as modified before the collection is saved.
                foreach (FormaPagoDetail item in cobranza.FormasPagosDetails)
                {
                    item.SetModified();
                }

                Business.Contabilidad.SucursalService serviceSucursal = new Contabilidad.SucursalService(this.Session.SessionID, this.Connection, this.Transaction);
                Business.Contabilidad.SucursalInfo oSucursal = serviceSucursal.Create();
                serviceSucursal.GetDetail(nota.IdSucursal, oSucursal);

                // The cash register comes from the branch's default register
                // (IdCajaPredeterminada) of the branch the note belongs to.
                SucursalService sucursalService = new SucursalService(this.SessionID, this.Connection, this.Transaction);
                SucursalInfo sucursalInfo = sucursalService.Create();
                sucursalService.GetDetail(nota.IdSucursal, sucursalInfo);
                cobranza.IdCaja = sucursalInfo.IdCajaPredeterminada;

                cobranza.IdCobroTipo = notaTipo.IdCobroTipo;
                // One collection detail is created per related receivable, carrying that
                // relation's Importe and receivable date. The detail count therefore equals the
                // relation count, which matters for the single-receivable rule further down.
                foreach (NotaRelaciones item in relacionesNota)
                {
                    CobranzaDetail cd = new CobranzaDetail();
                    cd.IdCuentaPorCobrarTit = item.IdCuentaPorCobrar;
                    cd.FechaCuentaPorCobrar = item.FechaCuentaPorCobrar;
                    cd.Importe = item.Importe;
                    cobranza.Details.Add(cd);
                }

                // Details are marked modified before the save, the same way the payment lines are.
                foreach (CobranzaDetail item in cobranza.Details)
                {
                    item.SetModified();
                }


                CobranzaService cobranzaService = new CobranzaService(this.SessionID, this.Connection, this.Transaction);
                CobranzaInfo cobranzaInfo = new CobranzaInfo();
                cobranza.FechaAfectacion = nota.FechaAfectacion;
                // The returned CobranzaInfo replaces the empty one created above. Its IdCaja,
                // Total, Details and Identity drive every step that follows.
                cobranzaInfo = cobranzaService.Update(cobranza);


                // The application record pairs the saved collection's register with the same
                // payment line object used when saving.
                CobranzaFormaPagoDetail cfpd = new CobranzaFormaPagoDetail();
                cfpd.IdCaja = cobranzaInfo.IdCaja;
                cfpd.FormaPagoDetail.Add(fpd);


                // The payment lines are marked modified again before Aplicar.
                foreach (FormaPagoDetail item in cobranza.FormasPagosDetails)
                {
                    item.SetModified();
                }

                // Aplicar must run before Activate. Both act on the saved collection, not the
                // local draft.
                cobranzaService.Aplicar(cobranzaInfo, cfpd);
                cobranzaService.Activate(cobranzaInfo.Identity);


                // The loan logic runs only for collection types with AfectaAdeudo. Debtor and
                // group are checked independently, so a note with both ids set goes through both
                // blocks.
                if (notaTipo.CobroTipo.AfectaAdeudo)
                {
                    // A debtor id of 0 means no debtor, and this block is skipped.
                    if (nota.IdDeudor != 0)
                    {
                        DeudorService deudorService = new DeudorService(this.SessionID, this.Connection, this.Transaction);
                        DeudorInfo deudor = new DeudorInfo();
                        deudor = deudorService.GetDetailFromCache(nota.IdDeudor);
                        // The loan is reduced only when the loan balance is above zero and at least
                        // the collection total. A zero balance, or one smaller than the total,
                        // throws, and the catch below wraps that message as the inner exception.
                        // Example: a balance of 600 against a total of 500 proceeds; a balance of
                        // 400 against 500, or a balance of 0, throws.
                        if (deudor.AdeudoPrestamo > 0 && deudor.AdeudoPrestamo >= cobranzaInfo.Total)
                        {
                            // A loan-affecting note may settle exactly one receivable. Two or more
                            // details throw even when the balance is enough.
                            if (cobranzaInfo.Details.Count > 1)
                            {
                                throw new BusinessException("Las notas de credito que afectan saldo de préstamo sólo pueden contener una sola cuenta por cobrar");
                            }
                            else
                            {
                                CuentaPorCobrarService cuentaPorCobrarService = new CuentaPorCobrarService(this.SessionID, this.Connection, this.Transaction);
                                // If the receivable already has a loan effect recorded, the
                                // balance is left as it is, so the same receivable is not charged
                                // against the loan twice.
                                if (!cuentaPorCobrarService.PrestamosAfectacionesExists(cobranzaInfo.Details[0].IdCuentaPorCobrarTit))
                                {
                                    // The full collection Total is charged, along with both ids
                                    // taken from the note.
                                    ImporteCalculado importeCalculado = new ImporteCalculado();
                                    importeCalculado.importeCalculado = cobranzaInfo.Total;
                                    importeCalculado.idDeudor = nota.IdDeudor;
                                    importeCalculado.idGrupoDeudor = nota.IdGrupoDeudor;
                                    deudorService.AfectaAdeudoPrestamo(importeCalculado);
                                }
                            }
                        }
                        else
                        {
                            throw new BusinessException("No existe saldo suficiente de en el préstamo para el deudor: " + deudor.Nombre + ". Su saldo actual es de: " + deudor.AdeudoPrestamo);
                        }
                    }

                    // Mirrors the debtor block against the group's loan balance. For example, a
                    // group balance of 1000 against a total of 250 proceeds, while a group balance
                    // of 200 against 250 throws.
                    if (nota.IdGrupoDeudor != 0)
                    {
                        GrupoDeudorService grupoDeudorService = new GrupoDeudorService(this.SessionID, this.Connection, this.Transaction);
                        GrupoDeudorInfo grupoDeudor = new GrupoDeudorInfo();
                        grupoDeudor = grupoDeudorService.GetDetailFromCache(nota.IdGrupoDeudor);
                        if (grupoDeudor.AdeudoPrestamo > 0 && grupoDeudor.AdeudoPrestamo >= cobranzaInfo.Total)
                        {
                            if (cobranzaInfo.Details.Count > 1)
                            {
                                throw new BusinessException("Las notas de credito que afectan saldo de préstamo sólo pueden contener una sola cuenta por cobrar");
                            }
                            else
                            {
                                CuentaPorCobrarService cuentaPorCobrarService = new CuentaPorCobrarService(this.SessionID, this.Connection, this.Transaction);
                                if (!cuentaPorCobrarService.PrestamosAfectacionesExists(cobranzaInfo.Details[0].IdCuentaPorCobrarTit))
                                {
                                    ImporteCalculado importeCalculado = new ImporteCalculado();
                                    importeCalculado.importeCalculado = cobranzaInfo.Total;
                                    importeCalculado.idDeudor = nota.IdDeudor;
                                    importeCalculado.idGrupoDeudor = nota.IdGrupoDeudor;
                                    // The group's balance is changed through
                                    // DeudorService.AfectaAdeudoPrestamo, which receives
                                    // idGrupoDeudor from the note.
                                    DeudorService deudorService = new DeudorService(this.SessionID, this.Connection, this.Transaction);
                                    deudorService.AfectaAdeudoPrestamo(importeCalculado);
                                }
                            }
                        }
                        else
                        {
                            throw new BusinessException("No existe saldo suficiente de en el préstamo para el Grupo Deudor: " + grupoDeudor.Nombre + ". Su saldo actual es de: " + grupoDeudor.AdeudoPrestamo);
                        }
                    }
                }
                // This is the identity of the saved collection; the draft built above is not used.
                return cobranzaInfo.Identity;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar cobranza.", ex);
            }
        }

        /// <summary>
        /// Creates and activates a note for one receivable in a single call. Exactly one of
        /// idDeudor and idGrupoDeudor must be non-zero. They only decide whether the note type
        /// comes from the receivable's debtor or from that debtor's group.
        /// </summary>
        public NotaInfo GenerarNota(CuentaPorCobrarInfo cuentaPorCobrar, decimal importe, int idDeudor, int idGrupoDeudor)
        {
            // These two checks run before the try, so their messages reach the caller unwrapped.
            // For example, (5, 0) passes, while (5, 3) and (0, 0) throw.
            if (idDeudor != 0 && idGrupoDeudor != 0)
            {
                throw new BusinessException("Se debe de definir sólo idDeudor o idGrupoDeudor");
            }

            if (idDeudor == 0 && idGrupoDeudor == 0)
            {
                throw new BusinessException("Debe definir idDeudor o idGrupoDeudor");
            }

            // This stays an empty NotaInfo only if the try throws, and in that case the method
            // throws instead of returning it.
            NotaInfo notaInfo = new NotaInfo();
            
            try
            {
                // The debtor always comes from the receivable, and the group is always 0, whatever
                // arguments were passed.
                NotaInfo nota = new NotaInfo();
                nota.IdDeudor = cuentaPorCobrar.IdDeudor;
                nota.IdGrupoDeudor = 0;
                // Origen is set to "A" here; Update sets it to "M" only when it is empty.
                nota.NotaBase.Origen = "A";
                nota.NotaBase.IdDivisa = cuentaPorCobrar.IdDivisa;

                Business.Contabilidad.FormaPagoService formaPagoService = new Contabilidad.FormaPagoService(SessionID, this.Connection, this.Transaction);
                Business.Contabilidad.FormaPagoInfo formaPago = new Contabilidad.FormaPagoInfo();
                // The payment form is looked up by the receivable's branch and the code "17". Its
                // Identity becomes the accounting note's payment form, which GenerarCobranza later
                // uses for the collection's payment line.
                formaPagoService.GetDetail(cuentaPorCobrar.IdSucursal, "17", formaPago);

                nota.NotaBase.IdFormaPago = formaPago.Identity;

                DeudorInfo deudor = new DeudorInfo();
                DeudorService deudorInfo = new DeudorService(SessionID, this.Connection, this.Transaction);
                deudor = deudorInfo.GetDetailFromCache(cuentaPorCobrar.IdDeudor);

                // The receivable's debtor is loaded from cache. Its own note type is used when
                // idDeudor was given; otherwise its GrupoDeudor's note type is used.
                nota.IdNotaTipo = deudor.IdNotaTipo;
                if (idDeudor != 0)
                {
                    nota.IdNotaTipo = deudor.IdNotaTipo;
                }
                else
                {
                    nota.IdNotaTipo = deudor.GrupoDeudor.IdNotaTipo;
                }

                nota.IdSucursal = cuentaPorCobrar.IdSucursal;
                // The note gets one relation for the whole receivable: the amount applied is
                // importe, and the receivable's current Saldo and due date are copied for display.
                NotaRelaciones notaRelacion = new NotaRelaciones();
                notaRelacion.IdCuentaPorCobrar = cuentaPorCobrar.Identity;
                notaRelacion.FechaCuentaPorCobrar = cuentaPorCobrar.FechaSys;
                notaRelacion.Saldo = cuentaPorCobrar.Saldo;
                notaRelacion.Importe = importe;
                notaRelacion.Vencimiento = cuentaPorCobrar.Vencimiento;
                

                nota.Relaciones.Add(notaRelacion);

                // A separate NotaService on the same connection and transaction saves the note.
                // The result's Relaciones are then set to the list built here, so
                // GenerarComprobante sees this relation.
                NotaService notaService = new NotaService(this.SessionID, this.Connection, this.Transaction);
                notaInfo = notaService.Update(nota);
                notaInfo.Relaciones = nota.Relaciones;

                // The voucher and collection are generated before Activate. If either step fails,
                // the note is not activated and the error is wrapped below with the receivable's
                // id.
                GenerarComprobante(notaInfo);
                notaService.Activate(notaInfo.Identity);
                
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la nota con la cuenta por cobrar " + cuentaPorCobrar.Identity, ex);
            }
            return notaInfo;
        }
        /// <summary>
        /// Returns a new, empty NotaInfo.
        /// </summary>
        public override NotaInfo Create()
        {
            return new NotaInfo();
        }

        //sobrecarga de funciones
        public override NotaInfo GetDetail(string documentId)
        {
            // The base class loads the common fields first; the note-specific values are then read
            // from DocInfo.
            NotaInfo notaInfo = base.GetDetail(documentId);

            // These columns are cast directly, so a DBNull in FechaAfectacion, the ids or
            // FechaNotaContabilidad throws.
            notaInfo.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            notaInfo.IdNotaTipo = (int)DocInfo["IdNotaTipo"];
            notaInfo.IdDeudor = (int)DocInfo["IdDeudor"];
            notaInfo.IdGrupoDeudor = (int)DocInfo["IdGrupoDeudor"];
            notaInfo.IdNotaContabilidad = DocInfo["IdNotaContabilidad"].ToString();
            notaInfo.FechaNotaContabilidad = (DateTime)DocInfo["FechaNotaContabilidad"];
            // Relations come from ListarComprobantes, so a null value in any relation column makes
            // GetDetail fail too.
            notaInfo.Relaciones = ListarComprobantes(documentId);
            // IdCobranzaTit and FechaCobranza are set only when present. A note whose collection
            // has not been generated yet keeps this object's default values.
            if (DocInfo["IdCobranzaTit"] != null && !(DocInfo["IdCobranzaTit"] is DBNull)) notaInfo.IdCobranzaTit = DocInfo["IdCobranzaTit"].ToString();
            if (DocInfo["FechaCobranza"] != null && !(DocInfo["FechaCobranza"] is DBNull)) notaInfo.FechaCobranza = (DateTime)DocInfo["FechaCobranza"];
            // The accounting note is loaded by the id stored on this note, so the values read
            // above must be in place first.
            Business.Contabilidad.NotaService serviceNota = new Business.Contabilidad.NotaService(this.SessionID, this.Connection, this.Transaction);
            notaInfo.NotaBase = serviceNota.GetDetail(notaInfo.IdNotaContabilidad);
            return notaInfo;
        }

        /// <summary>
        /// Saves in a fixed order. The accounting note is saved first, because its Identity and
        /// FechaSys are parameters of this note's update. The relation rows need this note's
        /// Identity, and the accounting relations are rebuilt last from those relations.
        /// </summary>
        public override NotaInfo Update(NotaInfo nota)
        {
            Miratix.Business.Contabilidad.NotaInfo notaBase = new Contabilidad.NotaInfo();
            Miratix.Business.Contabilidad.NotaService notaService = new Contabilidad.NotaService(SessionID, this.Connection, this.Transaction);

            //añadir la configuración de comprobantes
            DeudorInfo deudorInfo = new DeudorInfo();
            GrupoDeudorInfo grupoDeudorInfo = new GrupoDeudorInfo();
            DeudorService deudorService = new DeudorService(SessionID, this.Connection, this.Transaction);
            GrupoDeudorService grupoDeudorService = new GrupoDeudorService(SessionID, this.Connection, this.Transaction);
            // A debtor id of 0 means the taxpayer and CFDI use come from the group; otherwise they
            // come from the debtor. The taxpayer is always overwritten. The CFDI use is filled in
            // only when it is still 0, so a value set by the caller is kept.
            if (nota.IdDeudor == 0)
            {
                grupoDeudorService.GetDetail(nota.IdGrupoDeudor, grupoDeudorInfo);
                nota.NotaBase.IdContribuyente = grupoDeudorInfo.IdContribuyente;
                if (nota.NotaBase.IdUsoCFDI == 0) nota.NotaBase.IdUsoCFDI = grupoDeudorInfo.Contribuyente.IdUsoCFDI;
            }
            else
            {
                deudorService.GetDetail(nota.IdDeudor, deudorInfo);
                nota.NotaBase.IdContribuyente = deudorInfo.IdContribuyente;
                if (nota.NotaBase.IdUsoCFDI == 0) nota.NotaBase.IdUsoCFDI = deudorInfo.Contribuyente.IdUsoCFDI;
            }

            nota.NotaBase.IdSucursal = nota.IdSucursal;
            // An empty Origen becomes "M". Notes from GenerarNota already carry "A" and keep it.
            if (nota.NotaBase.Origen == string.Empty)
            {
                nota.NotaBase.Origen = "M";
            }
            // The accounting note is saved with the note's branch copied onto it. The returned
            // object becomes nota.NotaBase, so later steps work on the saved copy.
            notaBase = notaService.Update(nota.NotaBase);

            nota.IdNotaContabilidad = notaBase.Identity;
            nota.FechaNotaContabilidad = notaBase.FechaSys;

            nota.NotaBase = notaBase;

            // The note-specific parameters are added before base.Update runs, using the id and
            // date just taken from the saved accounting note.
            SPUpdate.Parameters.Add("@IdNotaTipo", DbType.Int32).Value = nota.IdNotaTipo;
            SPUpdate.Parameters.Add("@IdDeudor", DbType.Int32).Value = nota.IdDeudor;
            SPUpdate.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = nota.IdGrupoDeudor;
            SPUpdate.Parameters.Add("@IdNotaContabilidad", DbType.String).Value = nota.IdNotaContabilidad;
            SPUpdate.Parameters.Add("@FechaNotaContabilidad", DbType.DateTime).Value = nota.FechaNotaContabilidad;
            NotaInfo notaInfo = base.Update(nota);

            // Relation rows are written with an empty collection id; the real one is stored later
            // by GenerarComprobante through NotasSetCobranza.
            SaveRelacionados(nota.Relaciones, notaInfo.Identity,"");

            // The accounting note is then saved a second time, now carrying the relations built
            // from the receivables.
            RelacionesBaseActualizar(nota);
            return notaInfo;
        }

        /// <summary>
        /// Returns a new, empty NotaDetail.
        /// </summary>
        public override NotaDetail CreateDetail()
        {
            return new NotaDetail();
        }


        protected override void UpdateDetail(NotaInfo document, NotaDetail docDetail)
        {
            // Runs the Credit "UPD" procedure with no parameters set in this method.
            StoredProcedure sp = new StoredProcedure("Credit", "UPD", Connection, Transaction);
            sp.Execute();
        }

        /// <summary>
        /// When the note reaches ACTIVADO, it must have at least one relation, and the relation
        /// amounts must add up to the accounting note's Total before the accounting note is
        /// activated. Every other status goes straight to the base step.
        /// </summary>
        protected override void ApplyStep(NotaInfo document, DocumentTypeInfo docType, int idWokflowStep, string stepTag, Dictionary<string, object> options)
        {
            if (document.Status == (int)NotaStatus.ACTIVADO)
            {
                if (document.Relaciones.Count == 0)
                {
                    throw new BusinessException("La nota no tiene ningun comprobante relacionado.");
                }
                else
                {

                    // The sum is compared with a tolerance of 1 in either direction. For example,
                    // a Total of 1000 with relations of 600 and 399.50 differs by 0.50 and passes,
                    // while 600 and 398 differ by 2 and throw.
                    decimal importeTotal = 0;

                    foreach (var relacion in document.Relaciones)
                    {
                        importeTotal = importeTotal + relacion.Importe;
                    }

                    //valida que saldo sea igual a la suma de cuentas por cobrar
                    if (Math.Abs(document.NotaBase.Total - importeTotal) > 1)
                    {
                        throw new BusinessException("El monto de la suma de los documentos relcaionados no coincide con el monto de la Nota.");
                    }
                }

                
                // The accounting note is activated only after both checks pass, and always before
                // the base step runs.
                Business.Contabilidad.NotaService notaBaseService = new Contabilidad.NotaService(SessionID, Connection, Transaction);
                notaBaseService.Activate(document.IdNotaContabilidad);
            }

            base.ApplyStep(document, docType, idWokflowStep, stepTag, options);
        }

        #region Relaciones Nota

        /// <summary>
        /// Rebuilds accounting-level relations from each receivable and saves the accounting note
        /// again. The UUID, series and folio come from the receivable itself when its OrdenCompra
        /// begins with "Importacion de Saldo", and from the linked invoice's fiscal voucher
        /// otherwise.
        /// </summary>
        private void RelacionesBaseActualizar(NotaInfo nota)
        {
            //llena la información de las relaciones a nivel base
            CuentaPorCobrarInfo cuentaPorCobrar;
            CuentaPorCobrarService cuentaPorCobrarService = new CuentaPorCobrarService(SessionID, Connection, Transaction);
            FacturaInfo facturaInfo;
            FacturaService facturaService = new FacturaService(SessionID, Connection, this.Transaction);
            Business.Contabilidad.NotaRelaciones notaBaseRelacion = new Business.Contabilidad.NotaRelaciones();
            // Each pass creates a new relation object, so every receivable adds its own entry. The
            // amount is always the relation's Importe, not the invoice total.
            foreach (var relacion in nota.Relaciones)
            {
                notaBaseRelacion = new Business.Contabilidad.NotaRelaciones();
                cuentaPorCobrar = new CuentaPorCobrarInfo();
                cuentaPorCobrarService = new CuentaPorCobrarService(SessionID, Connection, this.Transaction);
                cuentaPorCobrar = cuentaPorCobrarService.GetDetail(relacion.IdCuentaPorCobrar);
                // The first 20 characters are compared only when the trimmed OrdenCompra is at
                // least 20 long. For example, "Importacion de Saldo 2019" takes the imported path,
                // while "OC-123" goes straight to the invoice path.
                if (cuentaPorCobrar.OrdenCompra.Trim().Length >= 20)
                {
                    // For imported balances there is no fiscal voucher: the UUID is taken from
                    // Observaciones, and the series and folio from the receivable's references.
                    if (cuentaPorCobrar.OrdenCompra.Substring(0, 20) == "Importacion de Saldo")
                    {
                        notaBaseRelacion.IdComprobanteFiscal = "";
                        notaBaseRelacion.UUID = cuentaPorCobrar.Observaciones;
                        notaBaseRelacion.Total = relacion.Importe;
                        notaBaseRelacion.Serie = cuentaPorCobrar.ReferenciaAlf;
                        notaBaseRelacion.Folio = cuentaPorCobrar.ReferenciaNum;
                    }
                    else
                    {
                        // A receivable with a long OrdenCompra that is not an import is resolved
                        // through its invoice, the same way as the short case below.
                        facturaInfo = new FacturaInfo();
                        facturaService = new FacturaService(SessionID, Connection, this.Transaction);
                        facturaInfo = facturaService.GetDetail(cuentaPorCobrar.IdFactura);
                        notaBaseRelacion.IdComprobanteFiscal = facturaInfo.ComprobanteFiscal.Identity;
                        notaBaseRelacion.UUID = facturaInfo.ComprobanteFiscal.TimbreFiscal.UUID;
                        notaBaseRelacion.Total = relacion.Importe;
                        notaBaseRelacion.Serie = facturaInfo.ComprobanteFiscal.Serie;
                        notaBaseRelacion.Folio = facturaInfo.ComprobanteFiscal.Folio;
                    }
                }
                else
                {
                    facturaInfo = new FacturaInfo();
                    facturaService = new FacturaService(SessionID, Connection, this.Transaction);
                    facturaInfo = facturaService.GetDetail(cuentaPorCobrar.IdFactura);
                    notaBaseRelacion.IdComprobanteFiscal = facturaInfo.ComprobanteFiscal.Identity;
                    notaBaseRelacion.UUID = facturaInfo.ComprobanteFiscal.TimbreFiscal.UUID;
                    notaBaseRelacion.Total = relacion.Importe;
                    notaBaseRelacion.Serie = facturaInfo.ComprobanteFiscal.Serie;
                    notaBaseRelacion.Folio = facturaInfo.ComprobanteFiscal.Folio;
                }
                
                // Entries are appended to whatever relations nota.NotaBase already holds.
                nota.NotaBase.Relaciones.Add(notaBaseRelacion);

            }

            // This second save of the accounting note persists the relations just added.
            Business.Contabilidad.NotaService notaService = new Contabilidad.NotaService(SessionID, Connection, this.Transaction);
            notaService.Update(nota.NotaBase);
        }


        #endregion
        /// <summary>
        /// Issues the accounting note's voucher, applies the note's balance procedure, generates
        /// the collection and stores its id on the note, in that order. It always returns true;
        /// failures surface as exceptions. The document must already have an Identity, FechaSys and
        /// Relaciones.
        /// </summary>
        public bool GenerarComprobante(NotaInfo document)
        {
            Miratix.Business.Contabilidad.SucursalInfo sucursalinf= new Contabilidad.SucursalInfo();
            Miratix.Business.Contabilidad.SucursalService serviceSucrsal = new Miratix.Business.Contabilidad.SucursalService(SessionID, this.Connection, this.Transaction);
            serviceSucrsal.GetDetail(document.IdSucursal, sucursalinf);

            Miratix.Business.Contabilidad.NotaService notaService = new Contabilidad.NotaService(SessionID, this.Connection, this.Transaction);

            // The voucher's destination and addenda come from a single debtor. That is the note's
            // debtor if set; if a group is set, it is the first debtor in the group's list, which
            // overwrites the note's debtor when both ids are non-zero. With neither id set, or an
            // empty group, d keeps default values.
            DeudorInfo d = new DeudorInfo();
            if (document.IdDeudor != 0)
            {
                DeudorService deudorService = new DeudorService(SessionID, this.Connection, this.Transaction);
                deudorService.GetDetail(document.IdDeudor, d);

            }

            if (document.IdGrupoDeudor != 0)
            {
                GrupoDeudorInfo gd = new GrupoDeudorInfo();
                GrupoDeudorService grupoDeudorService = new GrupoDeudorService(SessionID, this.Connection, this.Transaction);
                DataTable dt = new DataTable();
                dt = grupoDeudorService.loadDeudores(document.IdGrupoDeudor);
                if (dt.Rows.Count > 0)
                {
                    DeudorService deudorService = new DeudorService(SessionID, this.Connection, this.Transaction);
                    deudorService.GetDetail((int)dt.Rows[0]["IdDeudor"], d);
                }
            }

            // The voucher is tied to this note's id and date.
            document.NotaBase.ComprobanteBase.IdDestino = d.IdComprobanteDestino;
            document.NotaBase.ComprobanteBase.IdDocumento = document.Identity;
            document.NotaBase.ComprobanteBase.FechaDocumento = document.FechaSys;

            // A non-zero addenda id is always set on the voucher. Only an addenda whose Code is
            // "AMECE" also gets an AddendaAMECEInfo object attached.
            if (d.IdComprobanteAddenda != 0)
            {
                Business.Contabilidad.AddendaService ad = new Contabilidad.AddendaService(SessionID, Connection, Transaction);
                AddendaInfo addendaInfo = ad.Create();
                ad.GetDetail(d.IdComprobanteAddenda, addendaInfo, true);

                document.NotaBase.ComprobanteBase.IdAddenda = d.IdComprobanteAddenda;

                if (addendaInfo.Code == "AMECE")
                {
                    document.NotaBase.ComprobanteBase.Addenda = new AddendaAMECEInfo();
                }
                else
                {
                    d.IdComprobanteAddenda = 0;
                }
            }
            // The voucher uses the branch's credit series and company.
            notaService.GenerarComprobante(sucursalinf.IdSerieCredito, sucursalinf.IdCompany, document.NotaBase);

            CobranzaInfo cobranzaInfo = new CobranzaInfo();
            string condicionesPago = "";
            decimal importeAbono = 0;
            // The payment conditions come from the first relation's receivable only, and the abono
            // is the sum of all relation amounts. For example, relations of 300 and 200 give 500.
            // With no relations, the conditions stay empty and the abono is 0.
            foreach (var nr in document.Relaciones)
            {
                if (condicionesPago == string.Empty)
                {
                    CuentaPorCobrarService cuentaPorCobrarService;
                    cuentaPorCobrarService = new CuentaPorCobrarService(SessionID, Connection, Transaction);
                    CuentaPorCobrarInfo cuentaPorCobrarInfo = new CuentaPorCobrarInfo();
                    cuentaPorCobrarInfo = cuentaPorCobrarService.GetDetail(nr.IdCuentaPorCobrar);
                    condicionesPago = cuentaPorCobrarInfo.CondicionesPago;
                }

                importeAbono = importeAbono + nr.Importe;

            }

            StoredProcedure sp;
            // The balance procedure runs before the collection is generated.
            sp = new StoredProcedure("Credit", "NotasRelacionesAfectaSaldo", Connection, Transaction);
            sp.Parameters.Add("@IdNota", DbType.String).Value = document.Identity;
            sp.Execute();

            // The returned collection id is stored on the document first, so the next procedure
            // can save it on the note.
            document.IdCobranzaTit = GenerarCobranza(condicionesPago, document, importeAbono, document.Relaciones);

            sp = new StoredProcedure("Credit", "NotasSetCobranza", Connection, Transaction);
            sp.Parameters.Add("@IdNota", DbType.String).Value = document.Identity;
            sp.Parameters.Add("@IdCobranzaTit", DbType.String).Value = document.IdCobranzaTit;
            sp.Execute();
            
            // Reaching this line means every step completed without an exception.
            return true;
        }

        /// <summary>
        /// Only the TIMBRAR activity does work here; every other tag does nothing in this override.
        /// </summary>
        protected override void ApplyActivity(NotaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "TIMBRAR")
            {

                GenerarComprobante(document);
            }
        }
        /// <summary>
        /// Cancels the fiscal voucher, then handles each relation: it reverses and deactivates that
        /// relation's collection and, for loan-affecting note types, adds the collection Total back
        /// to the loan. Finally it deletes the note's relation rows, deletes the accounting note's
        /// relation rows and deactivates the accounting note. It always returns true.
        /// </summary>
        public bool CancelarComprobante(NotaInfo document)
        {

            // The voucher is cancelled first, before any collection or balance is touched.
            Miratix.Business.Contabilidad.ComprobanteFiscalService serviceComprobanteFiscal = new Contabilidad.ComprobanteFiscalService(SessionID, this.Connection, this.Transaction);
            serviceComprobanteFiscal.Cancelar(document.NotaBase.IdComprobante, true);

            NotaTipoInfo notaTipo = new NotaTipoInfo();
            NotaTipoService notaTipoService = new NotaTipoService(SessionID, this.Connection, this.Transaction);
            notaTipoService.GetDetail(document.IdNotaTipo, notaTipo);

            CuentaPorCobrarService cuentaPorCobrarService = new CuentaPorCobrarService(SessionID, this.Connection, this.Transaction);
            // Each relation is handled with its own IdCobranzaTit, read from the relation rather
            // than from the note.
            foreach (NotaRelaciones item in document.Relaciones)
            {
                CuentaPorCobrarInfo cuentaPorCobrarInfo = new CuentaPorCobrarInfo();
                cuentaPorCobrarInfo = cuentaPorCobrarService.GetDetail(item.IdCuentaPorCobrar);
                // Saldo values are recomputed in memory from the receivable's current balance. For
                // example, a Saldo of 800 and an Importe of 300 give a SaldoInicial of 800 and a
                // SaldoFinal of 500.
                item.SaldoInicial = cuentaPorCobrarInfo.Saldo;
                item.SaldoFinal = cuentaPorCobrarInfo.Saldo - item.Importe;
                CobranzaService cobranzaService = new CobranzaService(SessionID, this.Connection, this.Transaction);
                CobranzaInfo cobranzaInfo = new CobranzaInfo();
                cobranzaInfo = cobranzaService.GetDetail(item.IdCobranzaTit);

                // The abonos on the receivables are reversed first, and then the collection is
                // deactivated.
                cobranzaService.CancelarAbonarCuentasPorCobrar(cobranzaInfo);

                cobranzaService.Deactivate(item.IdCobranzaTit);

                // The loan is restored only when the note type affects loans, no loan effect is
                // recorded for the receivable, and the note has a debtor or a group.
                if (notaTipo.CobroTipo.AfectaAdeudo)
                {
                    CuentaPorCobrarService cuentaService = new CuentaPorCobrarService(SessionID, Connection, this.Transaction);
                    if (!cuentaService.PrestamosAfectacionesExists(cuentaPorCobrarInfo.Identity))
                    {
                        if (document.IdDeudor != 0 || document.IdGrupoDeudor != 0)
                        {
                            DeudorService deudorService = new DeudorService(this.SessionID, this.Connection, this.Transaction);
                            DeudorInfo deudor = new DeudorInfo();
                            deudor = deudorService.GetDetailFromCache(document.IdDeudor);
                            ImporteCalculado importeCalculado = new ImporteCalculado();
                            // The Total is negated to reverse the earlier charge. For example, a
                            // collection of 500 is sent as -500.
                            importeCalculado.importeCalculado = cobranzaInfo.Total * -1;
                            importeCalculado.idDeudor = document.IdDeudor;
                            importeCalculado.idGrupoDeudor = document.IdGrupoDeudor;
                            deudorService.AfectaAdeudoPrestamo(importeCalculado);
                        }
                    }
                }
            }

            // Both sets of relation rows are removed only after every collection has been handled.
            EliminarComprobantes(document.Identity);

            Miratix.Business.Contabilidad.NotaService notaService = new Contabilidad.NotaService(SessionID, this.Connection, this.Transaction);
            notaService.EliminarComprobantes(document.NotaBase.Identity);
            notaService.Deactivate(document.NotaBase.Identity);

            return true;
        }

        /// <summary>
        /// Cancelling the TIMBRAR activity undoes what ApplyActivity did for that tag; other tags
        /// do nothing here.
        /// </summary>
        protected override void CancelActivity(NotaInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "TIMBRAR")
            {
                CancelarComprobante(document);
            }
        }
    }
}
