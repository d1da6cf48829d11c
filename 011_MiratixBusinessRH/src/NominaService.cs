/*
 * Stores and computes payroll documents made of a header tied to a payment period, one row per
 * employee, and concept detail rows, all written through stored procedures. CalcularNomina loads
 * the period and the employees of the payroll class, hands the document to NominaContabilizador,
 * saves every detail and employee row, reloads the document and passes it to GenerarRecibosNomina.
 * GenerarRecibosNomina builds one receipt per employee from cached branch, company, regime,
 * position and employee-parameter data, then writes the receipt's identity back to the employee
 * row. Enqueue records a background job under "RH_NOMINA" that carries the payroll id and a
 * process name. Every service, function and procedure created here gets this instance's Connection
 * and Transaction, so the writes of one call share that transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using static Miratix.Kernel.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Linq.Expressions;
using Miratix.Kernel.Queue;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Document service whose header type is NominaInfo and detail type is NominaDetail; employee
    /// rows are kept beside the details, in their own list and stored procedure.
    /// </summary>
    public class NominaService : DocumentService<NominaInfo, NominaDetail>
    {

        /// <summary>
        /// Inserts or updates one employee row of a payroll and returns the same item with its ID
        /// filled from the procedure's output.
        /// </summary>
        public NominaEmpleadoItem UpdateNominaEmpleado(string idNomina, DateTime fechaNomina, NominaEmpleadoItem item)
        {
            try
            {
                StoredProcedure SPUpdate = new StoredProcedure("RH", "NominasEmpleadosUPD", Connection, Transaction);

                // @ID is InputOutput so the procedure can return the key of a newly inserted row;
                // the value read back after Execute replaces item.ID.
                SPUpdate.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;
                SPUpdate.Parameters.Add("@IdNomina", DbType.String).Value = idNomina;
                SPUpdate.Parameters.Add("@FechaSys", DbType.DateTime).Value = fechaNomina;
                SPUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = item.IdEmpleado;
                SPUpdate.Parameters.Add("@Dias", DbType.Int32).Value = item.Dias;
                SPUpdate.Parameters.Add("@IdReciboNomina", DbType.String).Value = item.IdReciboNomina;
                // Any date before 1900 is treated as "no receipt yet" and sent as NULL, so an item
                // whose FechaReciboNomina was never set (DateTime.MinValue, year 1) stores NULL
                // rather than a date the database may reject.
                if (item.FechaReciboNomina < new DateTime(1900, 1, 1))
                    SPUpdate.Parameters.Add("@FechaReciboNomina", DbType.DateTime).Value = DBNull.Value;
                else
                    SPUpdate.Parameters.Add("@FechaReciboNomina", DbType.DateTime).Value = item.FechaReciboNomina;
                
                SPUpdate.Execute();

                // The unboxing cast needs the procedure to hand back an Int32; a DBNull here
                // throws InvalidCastException, which the generic catch wraps in a
                // BusinessException.
                item.ID = (int)SPUpdate.Parameters["@ID"].Value;

                return item;
            }
            catch (BusinessException ex) { throw ex; }
            catch (Exception ex) { throw new BusinessException("Error al actualizar el empleado de la nómina", ex); }
        }

        /// <summary>
        /// Reads the employee rows of one payroll through a SQL function and attaches each row's
        /// full employee record from the EmpleadoService cache.
        /// </summary>
        public List<NominaEmpleadoItem> GetNominaEmpleado(string idNomina)
        {
            try
            {
                FunctionSQL fxNominasEmpleados = new FunctionSQL("RH", "fxNominasEmpleadosByNomina", Connection, Transaction);
                fxNominasEmpleados.Parameters.Add("@IdNomina", DbType.String).Value = idNomina;
                DataTable dt = fxNominasEmpleados.GetTable();
                // Columns of the table are mapped by DataTableUtils onto NominaEmpleadoItem; an
                // empty result gives an empty list and the loop below does nothing.
                var empleados = DataTableUtils.ToList<NominaEmpleadoItem>(dt);
                empleados.ForEach(empleado =>
                {
                    // A fresh EmpleadoService is built per row, each sharing the same session,
                    // connection and transaction.
                    EmpleadoService empleadoSvc = new EmpleadoService(SessionID, Connection, Transaction);
                    empleado.Empleado = empleadoSvc.GetDetailFromCache(empleado.IdEmpleado);
                });
                return empleados;
            }
            catch (BusinessException ex) { throw ex; }
            catch (Exception ex) { throw new BusinessException("Error al consultar los empleados de la nómina", ex); }
        }

        /// <summary>
        /// Runs the full calculation: resolves the period, adds one row per employee of the payroll
        /// class, lets NominaContabilizador produce the amounts, saves everything, reloads and
        /// issues receipts.
        /// </summary>
        public void CalcularNomina(NominaInfo nomina)
        {
            try
            {
                PeriodicidadPagoService PeriodicidadPagoSvc = new PeriodicidadPagoService(SessionID, Connection, Transaction);
                nomina.PeriodicidadPago = PeriodicidadPagoSvc.GetDetailFromCache(nomina.IdPeriodicidadPago);
                // SingleOrDefault throws when two periods share the ID, and yields null when none
                // matches, which becomes the "El periodo no existe" error on the next line.
                nomina.Periodo = nomina.PeriodicidadPago.Periodos.SingleOrDefault(p => p.ID == nomina.IdPeriodicidadPagoPeriodo);
                if (nomina.Periodo == null) throw new BusinessException("El periodo no existe");

                EmpleadoService empleadoSvc = new EmpleadoService(SessionID, Connection, Transaction);
                // Employees are chosen by IdClaseNomina alone; each becomes a new item marked
                // added whose Dias is the attendance count for this period.
                List<EmpleadoInfo> empleados = empleadoSvc.GetEmpleadosByClaseNomina(nomina.IdClaseNomina);
                empleados.ForEach(empleado =>
                {
                    var empleadoNomina = new NominaEmpleadoItem();
                    // Both the id and the whole EmpleadoInfo are stored, because
                    // GenerarRecibosNomina later reads branch, plaza and parameters from
                    // item.Empleado.
                    empleadoNomina.IdEmpleado = empleado.Identity;
                    empleadoNomina.Empleado = empleado;
                    // The day count comes from PeriodicidadPagoService for the resolved Periodo,
                    // so the period lookup above must succeed first.
                    empleadoNomina.Dias = PeriodicidadPagoSvc.GetAsistenciasEmpleado(empleado.Identity, nomina.Periodo);
                    empleadoNomina.SetAdded();
                    // Rows are appended to whatever nomina.Empleados already holds.
                    nomina.Empleados.Add(empleadoNomina);
                });

                TipoNominaService tipoNominaSvc = new TipoNominaService(SessionID, Connection, Transaction);
                // TipoNomina is loaded before the calculator runs, so it is available on the
                // document during the calculation.
                nomina.TipoNomina = tipoNominaSvc.GetDetailFromCache(nomina.IdTipoNomina);

                //Calcular percepciones, deducciones, otros pagos
                NominaContabilizador nominaSvc = new NominaContabilizador(SessionID, Connection, Transaction);
                // After this call every entry in nomina.Details is written by UpdateDetail, and
                // every employee row by UpdateNominaEmpleado.
                nominaSvc.CalcularNomina(nomina);

                NominaService calcNomSvc = null;
                nomina.Details.ForEach(detail =>
                {
                    // UpdateDetail is protected, but C# allows a NominaService to call it on
                    // another NominaService instance; the shared transaction keeps these writes
                    // together.
                    calcNomSvc = new NominaService(SessionID, Connection, Transaction);
                    calcNomSvc.UpdateDetail(nomina, detail);
                });
                nomina.Empleados.ForEach(empleado =>
                {
                    // Saving each employee row here gives it a database ID before receipts are
                    // generated and linked to it.
                    UpdateNominaEmpleado(nomina.Identity, nomina.FechaSys, empleado);
                });
                //Refrescar el objeto de nomina
                calcNomSvc = new NominaService(SessionID, Connection, Transaction);
                // The reload replaces only this method's local reference, not the caller's object;
                // the fresh copy carries Periodo again, and detail rows whose Conepto is filled by
                // MapDetails when the base loader calls it, both of which GenerarRecibosNomina
                // reads.
                nomina = calcNomSvc.GetDetail(nomina.Identity);

                GenerarRecibosNomina(nomina);

            }
            catch (BusinessException ex) { throw ex; }
            catch (Exception ex) { throw new BusinessException("Error al calcular la nomina", ex); }
        }

        /// <summary>
        /// For each employee row, builds a payroll receipt, fills issuer and receiver data, adds
        /// perception, deduction and other-payment lines from the payroll details, saves it and
        /// links it back to the employee row.
        /// </summary>
        public void GenerarRecibosNomina(NominaInfo nomina)
        {
            try
            {
                // Requires nomina.Periodo and each nomEmpleado.Empleado to be set; with no
                // employee rows nothing is generated.
                nomina.Empleados.ForEach(nomEmpleado =>
                {
                    ReciboNominaInfo reciboNomina = new ReciboNominaInfo();
                    reciboNomina.TipoNomina = "O";
                    reciboNomina.IdEmpleado = nomEmpleado.IdEmpleado;
                    reciboNomina.NumDiasPago = nomEmpleado.Dias;
                    reciboNomina.FechaPago = nomina.Periodo.FechaFinPago;
                    reciboNomina.FechaInicialPago = nomina.Periodo.FechaIniPago;
                    reciboNomina.FechaFinalPago = nomina.Periodo.FechaFinPago;

                    // Two different branch services are read for the same IdBranch: this one
                    // supplies the postal code of the place of issue, the accounting one below
                    // supplies the receipt series and the company.
                    Miratix.Kernel.Security.SucursalService sucursalService = new Miratix.Kernel.Security.SucursalService(SessionID, Connection, Transaction);
                    Miratix.Kernel.Security.SucursalInfo sucursal = sucursalService.GetDetailFromCache(nomEmpleado.Empleado.IdBranch);
                    reciboNomina.LugarExpedicion = sucursal.Domicilio.CodigoPostal;

                    reciboNomina.IdDivisa = 100;
                    reciboNomina.TipoCambio = 1;

                    reciboNomina.IdDocumento = nomina.Identity;
                    reciboNomina.FechaDocumento = nomina.FechaSys;
                    Miratix.Business.Contabilidad.SucursalService sucSvc = new Miratix.Business.Contabilidad.SucursalService(SessionID, Connection, Transaction);
                    Miratix.Business.Contabilidad.SucursalInfo branchInfo = sucSvc.GetDetailFromCache(nomEmpleado.Empleado.IdBranch);

                    reciboNomina.IdCFDSerie = branchInfo.IdSerieNomina;
                    reciboNomina.IdSucursal = nomina.IdSucursal;

                    //LLenar la informacion del emisor
                    Miratix.Business.Contabilidad.EmpresaService empresaSvc = new Miratix.Business.Contabilidad.EmpresaService(SessionID, Connection, Transaction);
                    // Issuer tax id, name and regime come from the company of the accounting
                    // branch, while the employer registration comes from the employee's Compania.
                    Miratix.Business.Contabilidad.EmpresaInfo empresa = empresaSvc.GetDetailFromCache(branchInfo.IdCompany);
                    reciboNomina.Emisor.RFC = empresa.Contribuyente.RFC;
                    reciboNomina.Emisor.Nombre = empresa.Contribuyente.RazonSocial;
                    reciboNomina.Emisor.RegimenFiscal = empresa.IdRegimenFiscal.ToString();
                    reciboNomina.Emisor.RegistroPatronal = nomEmpleado.Empleado.Compania.RegistroPatronal;

                    //LLenar la informacion del receptor
                    reciboNomina.Receptor.FechaInicioRelLaboral = nomEmpleado.Empleado.FechaIngreso;
                    // Seniority is written as an ISO 8601 duration in whole weeks, counting both
                    // end days: a 69-day difference gives (69 + 1) / 7 = 10, so "P10W", and 71
                    // days gives 72 / 7 = 10.28, which truncates to "P10W" too.
                    reciboNomina.Receptor.Antiguedad = "P" + Decimal.Truncate((decimal)
                        ((reciboNomina.FechaFinalPago - reciboNomina.Receptor.FechaInicioRelLaboral).TotalDays + 1) / 7) + "W";
                    reciboNomina.Receptor.TipoContrato = "01"; //fijo SAT
                    
                    Miratix.Business.Contabilidad.TipoRegimenService regSvc = new Miratix.Business.Contabilidad.TipoRegimenService(SessionID, Connection, Transaction);
                    Miratix.Business.Contabilidad.TipoRegimenInfo regimenInfo = regSvc.GetDetailFromCache(nomEmpleado.Empleado.IdTipoRegimen);
                    reciboNomina.Receptor.TipoRegimen = regimenInfo.CodigoFiscal;

                    reciboNomina.Receptor.NumEmpleado = nomEmpleado.Empleado.Code;
                    // bool.Parse accepts only "true" or "false" (any letter case); any other
                    // stored text throws, and a missing parameter defaults to false.
                    reciboNomina.Receptor.Sindicalizado =
                        bool.Parse(nomEmpleado.Empleado.Parametros.FirstOrDefault(r => r.Codigo == "Sindicalizado")?.Valor ?? "false");

                    // Risk class is reached through plaza, then puesto, then RiesgoPuesto, each
                    // from its service cache.
                    PlazaService plazaSvc = new PlazaService(SessionID, Connection, Transaction);
                    PlazaInfo plazaInfo = plazaSvc.GetDetailFromCache(nomEmpleado.Empleado.IdPlaza);

                    PuestoService puestoSvc = new PuestoService(SessionID, Connection, Transaction);
                    PuestoInfo puestoInfo = puestoSvc.GetDetailFromCache(plazaInfo.IdPuesto);

                    Miratix.Business.Contabilidad.RiesgoPuestoService riesgoSvc = new Miratix.Business.Contabilidad.RiesgoPuestoService(SessionID, Connection, Transaction);
                    Miratix.Business.Contabilidad.RiesgoPuestoInfo riesgoInfo = riesgoSvc.GetDetailFromCache(puestoInfo.IdRiesgoPuesto);

                    reciboNomina.Receptor.RiesgoPuesto = riesgoInfo.CodigoFiscal;
                    reciboNomina.Receptor.PeriodicidadPago =
                        nomEmpleado.Empleado.Parametros.FirstOrDefault(r => r.Codigo == "PeriodicidadPago")?.Valor ?? "02";
                    // decimal.Parse reads the stored text with the current culture, and a missing
                    // parameter counts as zero.
                    reciboNomina.Receptor.SalarioBaseCotApor =
                        decimal.Parse(nomEmpleado.Empleado.Parametros.FirstOrDefault(r => r.Codigo == "SalarioBaseCotApor")?.Valor ?? "0");
                    reciboNomina.Receptor.SalarioDiarioIntegrado =
                        decimal.Parse(nomEmpleado.Empleado.Parametros.FirstOrDefault(r => r.Codigo == "SalarioDiarioIntegrado")?.Valor ?? "0");
                    reciboNomina.Receptor.ClaveEntFed =
                        nomEmpleado.Empleado.Parametros.FirstOrDefault(r => r.Codigo == "ClaveEntFed")?.Valor ?? "JAL";


                    // Only this employee's detail rows are used, and each group query below also
                    // keeps only concepts marked Acumulable.
                    var detallesConcepto = nomina.Details.Where(d => d.IdEmpleado == nomEmpleado.IdEmpleado).ToList();
                    // Perceptions take transaction type 1 in groups "G" and "E", grouped per
                    // concept; for one concept with a "G" row of 100 and an "E" row of 30, the
                    // line gets Gravado 100 and Exento 30.
                    var percepciones = from d in detallesConcepto
                                       where ((d.Grupo == "G") || (d.Grupo == "E")) && d.Conepto.TipoTransaccion == 1 && d.Conepto.Acumulable
                                       group d by new { IdPercepcion = d.Conepto.TipoPerDed.Identity, d.Conepto.Code, Tipo = d.Conepto.TipoPerDed.Code, Concepto = d.Conepto.Descripcion } into g
                                       select new { g.Key.IdPercepcion, g.Key.Code, g.Key.Tipo, g.Key.Concepto, Gravado = g.Sum(c => c.Grupo == "G" ? c.Importe : 0), Exento = g.Sum(c => c.Grupo == "E" ? c.Importe : 0)};

                    foreach (var percepcion in percepciones)
                    {
                        ReciboNominaDetail detail = new ReciboNominaDetail();
                        detail.IdPercepcion = percepcion.IdPercepcion;
                        detail.Clave = percepcion.Code;
                        detail.Tipo = percepcion.Tipo;
                        detail.Concepto = percepcion.Concepto;
                        detail.Gravado = percepcion.Gravado;
                        detail.Exento = percepcion.Exento;
                        detail.SetAdded();
                        reciboNomina.Details.Add(detail);
                    }

                    // Deductions take group "I" rows of transaction type 2 and sum Importe per
                    // concept into a single line.
                    var deducciones = from d in detallesConcepto
                                      where d.Grupo == "I" && d.Conepto.TipoTransaccion == 2 && d.Conepto.Acumulable
                                      group d by new { IdDeduccion = d.Conepto.TipoPerDed.Identity, d.Conepto.Code, Tipo = d.Conepto.TipoPerDed.Code, Concepto = d.Conepto.Descripcion } into g
                                      select new { g.Key.IdDeduccion, g.Key.Code, g.Key.Tipo, g.Key.Concepto, Importe = g.Sum(c => c.Importe) };

                    foreach (var deduccion in deducciones)
                    {
                        ReciboNominaDetail detail = new ReciboNominaDetail();
                        detail.IdDeducccion = deduccion.IdDeduccion;
                        detail.Clave = deduccion.Code;
                        detail.Tipo = deduccion.Tipo;
                        detail.Concepto = deduccion.Concepto;
                        detail.Importe = deduccion.Importe;
                        detail.SetAdded();
                        reciboNomina.Details.Add(detail);
                    }

                    // Other payments take group "I" rows of transaction type 3, stored in IdOtroPago.
                    var otrosPagos = from d in detallesConcepto
                                     where d.Grupo == "I" && d.Conepto.TipoTransaccion == 3 && d.Conepto.Acumulable
                                     group d by new { IdOtroPago = d.Conepto.TipoPerDed.Identity, d.Conepto.Code, Tipo = d.Conepto.TipoPerDed.Code, Concepto = d.Conepto.Descripcion } into g
                                     select new { g.Key.IdOtroPago, g.Key.Code, g.Key.Tipo, g.Key.Concepto, Importe = g.Sum(c => c.Importe) };

                    foreach (var otroPago in otrosPagos)
                    {
                        ReciboNominaDetail detail = new ReciboNominaDetail();
                        detail.IdOtroPago = otroPago.IdOtroPago;
                        detail.Clave = otroPago.Code;
                        detail.Tipo = otroPago.Tipo;
                        detail.Concepto = otroPago.Concepto;
                        detail.Importe = otroPago.Importe;

                        detail.SetAdded();
                        // For other payments of type "002", SubsidioCausado is the sum of this
                        // employee's group "O" type 3 rows whose Referencia is "SubsidioCausado",
                        // and zero when there are none.
                        if (otroPago.Tipo == "002")
                        {
                            var subCausado = detallesConcepto.Where(d => d.Grupo == "O" && d.Conepto.TipoTransaccion == 3
                            && d.Referencia == "SubsidioCausado").Sum(d => d.Importe);
                            detail.SubsidioCausado = subCausado;
                        }

                        reciboNomina.Details.Add(detail);
                    }
                    
                    ReciboNominaService reciboSvc = new ReciboNominaService(SessionID, Connection, Transaction);
                    // The returned receipt replaces the local one so its Identity and FechaSys can
                    // be copied onto the employee row.
                    reciboNomina = reciboSvc.Update(reciboNomina);

                    //Actualizar el IdReciboNomina y la FechaReciboNomina en el nominaEmpleadoItem
                    nomEmpleado.IdReciboNomina = reciboNomina.Identity;
                    nomEmpleado.FechaReciboNomina = reciboNomina.FechaSys;
                    // Writing the employee row again stores the link; since FechaReciboNomina now
                    // holds the saved receipt's FechaSys, the value is sent unless it falls before
                    // 1900.
                    UpdateNominaEmpleado(nomina.Identity, nomina.FechaSys, nomEmpleado);
                });

            }
            catch (BusinessException ex) { throw ex; }
            catch (Exception ex) { throw new BusinessException("Error al generar el recibo de nomina", ex); }
        }

        /// <summary>
        /// Queues the calculation process for a payroll by delegating to Enqueue with the name
        /// "Calcular".
        /// </summary>
        public void EnqueueCalcular(string idNomina)
        {
            try
            {
                Enqueue(idNomina, "Calcular");
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar la tarea de cálculo", ex);
            }
        }

        /// <summary>
        /// Queues the stamping process for a payroll by delegating to Enqueue with the name
        /// "Timbrar".
        /// </summary>
        public void EnqueueTimbrar(string idNomina)
        {
            try
            {
                Enqueue(idNomina, "Timbrar");
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar la tarea de timbrado", ex);
            }
        }

        /// <summary>
        /// Adds a job to the "RH_NOMINA" queue whose JSON parameters hold idNomina and proceso,
        /// then passes the payroll id to the one-argument Enqueue of a new NominaService.
        /// </summary>
        public void Enqueue(string idNomina, string proceso)
        {
            try
            {
                // The job service runs under SystemSession.SessionID, not this instance's session,
                // while the second call below keeps the caller's session.
                var sessionId = SystemSession.SessionID;

                JobService jobSvc = new JobService(sessionId, Connection, Transaction);

                JObject jParams = new JObject();
                jParams.Add("idNomina", idNomina);
                jParams.Add("proceso", proceso);

                // Reference joins id and process without a separator, so payroll "A15" with
                // "Timbrar" gives "A15Timbrar"; ReferenceDate and ScheduleDate both take the
                // current time, so the job is scheduled for now.
                var job = new Job()
                {
                    ReferenceDate = DateTime.Now,
                    Parameters = jParams.ToString(),
                    Reference = idNomina + proceso,
                    ScheduleDate = DateTimeOffset.Now
                };

                jobSvc.EnqueueJob("RH_NOMINA", job);

                NominaService nominaSvc = new NominaService(SessionID, Connection, Transaction);
                nominaSvc.Enqueue(idNomina);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar la tarea " + proceso, ex);
            }
        }

        #region Manejo de Base
        /// <summary>
        /// Fixes the strings the base uses for this document ("RH", "Nominas", "NominasDet",
        /// "RH_NOMINA", "IdNomina") and keeps the given connection and transaction for every later
        /// call.
        /// </summary>
        public NominaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("RH", "Nominas", "NominasDet", "RH_NOMINA", "IdNomina", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        /// <summary>
        /// The shorter constructors chain down with a null transaction, and then a null connection
        /// as well.
        /// </summary>
        public NominaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }
        public NominaService(Guid sessionID)
            : this(sessionID, null) { }
        /// <summary>
        /// Uses Guid.Empty as the session, with no connection and no transaction.
        /// </summary>
        internal NominaService()
            : this(Guid.Empty) { }

        public override NominaInfo Create()
        {
            return new NominaInfo();
        }
        /// <summary>
        /// Loads the header through the base, copies the extra header fields from DocInfo, reads
        /// the employee rows, and resolves the payment scheme and period when one is set.
        /// </summary>
        public override NominaInfo GetDetail(string documentId)
        {
            NominaInfo Nomina = base.GetDetail(documentId);
            // These are unboxing casts, so each DocInfo value must already hold exactly that type;
            // a DBNull or other numeric type throws InvalidCastException.
            Nomina.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            Nomina.IdClaseNomina = (int)DocInfo["IdClaseNomina"];
            Nomina.IdTipoNomina = (int)DocInfo["IdTipoNomina"];
            Nomina.IdPeriodicidadPago = (int)DocInfo["IdPeriodicidadPago"];
            Nomina.IdPeriodicidadPagoPeriodo = (int)DocInfo["IdPeriodicidadPagoPeriodo"];
            Nomina.Empleados = GetNominaEmpleado(documentId);

            // With IdPeriodicidadPago of zero or less, Periodo stays unset; FirstOrDefault also
            // leaves it null when no period matches, unlike the SingleOrDefault check in
            // CalcularNomina.
            if (Nomina.IdPeriodicidadPago > 0)
            {
                PeriodicidadPagoService periodicidadPagoSvc = new PeriodicidadPagoService(SessionID, Connection, Transaction);
                Nomina.PeriodicidadPago = periodicidadPagoSvc.GetDetailFromCache(Nomina.IdPeriodicidadPago);
                Nomina.Periodo = 
                    Nomina.PeriodicidadPago.Periodos.FirstOrDefault(p => p.ID ==
                        Nomina.IdPeriodicidadPagoPeriodo);
            }
            
            return Nomina;
        }
        /// <summary>
        /// Adds the extra header parameters, saves through the base, writes the employee rows
        /// marked ADDED or MODIFIED, and returns the saved document with its employee list
        /// reloaded.
        /// </summary>
        public override NominaInfo Update(NominaInfo nomina)
        {

            // These parameters must be added before base.Update so the header procedure it runs
            // receives them.
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = nomina.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdClaseNomina", DbType.Int32).Value = nomina.IdClaseNomina;
            SPUpdate.Parameters.Add("@IdTipoNomina", DbType.Int32).Value = nomina.IdTipoNomina;

            SPUpdate.Parameters.Add("@IdPeriodicidadPago", DbType.Int32).Value = nomina.IdPeriodicidadPago;
            SPUpdate.Parameters.Add("@IdPeriodicidadPagoPeriodo", DbType.Int32).Value = nomina.IdPeriodicidadPagoPeriodo;

            var documentInfo = base.Update(nomina);
            
            nomina.Empleados.ForEach(empleado => {
                if (empleado.State == "ADDED" || empleado.State == "MODIFIED")
                    UpdateNominaEmpleado(documentInfo.Identity, documentInfo.FechaSys, empleado);
            });

            // Reloading replaces the in-memory list with what the database holds, including IDs
            // assigned to newly inserted rows.
            documentInfo.Empleados = GetNominaEmpleado(documentInfo.Identity);

            return documentInfo;
        }

        public override NominaDetail CreateDetail()
        {
            return new NominaDetail();
        }
        protected override void UpdateDetail(NominaInfo document, NominaDetail docDetail)
        {
            StoredProcedure SPUpdateDetail = new StoredProcedure("RH", "NominasDetUPD", Connection, Transaction);

            SPUpdateDetail.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            SPUpdateDetail.Parameters.Add("@IdNomina", DbType.String).Value = document.Identity;
            SPUpdateDetail.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            SPUpdateDetail.Parameters.Add("@IdConcepto", DbType.Int32).Value = docDetail.IdConcepto;
            SPUpdateDetail.Parameters.Add("@IdEmpleado", DbType.Int32).Value = docDetail.IdEmpleado;
            SPUpdateDetail.Parameters.Add("@Importe", DbType.Decimal).Value = docDetail.Importe;
            SPUpdateDetail.Parameters.Add("@Referencia", DbType.String).Value = docDetail.Referencia;
            SPUpdateDetail.Parameters.Add("@Grupo", DbType.String).Value = docDetail.Grupo;

            SPUpdateDetail.Execute();
        }
        /// <summary>
        /// After the base maps the detail rows, each one gets its concept object from the
        /// ConceptoAdamService cache, since the receipt queries read the concept's transaction
        /// type, Acumulable flag and TipoPerDed.
        /// </summary>
        protected override void MapDetails(NominaInfo document, DataTable details)
        {
            base.MapDetails(document, details);
            //Cargar concepto
            document.Details.ForEach(detail =>
            {
                ConceptoAdamService conceptoSvc = new ConceptoAdamService(SessionID, Connection, Transaction);
                detail.Conepto = conceptoSvc.GetDetailFromCache(detail.IdConcepto);
            });
        }

        protected override void ApplyActivity(NominaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }
        protected override void CancelActivity(NominaInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        #endregion
    }
}
