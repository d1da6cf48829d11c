/*
 * Serves the settlement-sheet screens. Each public method validates the session, opens the main
 * database into the inherited Connection property, runs a service on it and closes it in finally.
 * If anything throws, the method returns a default value after HandlException.
 * LoadIngresoInformacion is the heavy path: it registers and opens a second SQL source from the
 * company's stored connection string and fills one CedulaFiniquitoInfo from both connections. For
 * company code 31 it also starts a background job that writes commission data into an async task
 * record, which GetTaskComision reads back by id.
 */
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Miratix.Data;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    public class CedulaFiniquitoFacade : CatalogFacade<CedulaFiniquitoInfo, CedulaFiniquitoService>
    {
        public CedulaFiniquitoFacade() : base(new CedulaFiniquitoService())
        {
        }

        /// <summary>
        /// Registers a SQL data source under the given name with a page size of 15. Exceptions are
        /// only written to the console, so the caller carries on and meets any failure when it
        /// opens the connection by that name.
        /// </summary>
        private void LoadConnectionAdam(string name, string cadenaConexion)
        {
            try
            {
                DataSource dsTemp = new DataSource(name);
                dsTemp.Provider = DataProvider.Sql;
                dsTemp.ConnectionString = cadenaConexion;
                dsTemp.PageSize = 15;
                DataServices.AddDataSource(dsTemp);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Builds the full settlement input for one employee, and the order of steps matters.
        /// FechaBaja feeds the salary and premium lookups, and the concept lists loaded midway are
        /// edited near the end. Both connections stay open until finally. calcular only affects the
        /// company-31 background job.
        /// </summary>
        public CedulaFiniquitoInfo LoadIngresoInformacion(Guid sessionID, int idEmpleado, bool calcular)
        {
            ValidateSession(sessionID);
            // Declared outside the try so finally can close it; it stays null if a step before the
            // external connection fails.
            IDbConnection adamConnection = null;

            try
            {
                Connection = DataServices.OpenConnection();

                var empleadoService = new EmpleadoService(sessionID, this.Connection, this.Transaction);
                var empleado = empleadoService.Create();
                empleadoService.GetDetail(idEmpleado, empleado, false);

                var companiaService = new CompaniaService(sessionID, this.Connection, this.Transaction);
                var adamCompania = companiaService.Create();
                companiaService.GetDetail(empleado.IdCompania, adamCompania, true);

                var companiaAdamService = new EmpresaAdamService(sessionID, this.Connection, this.Transaction);
                var empresaAdam = companiaAdamService.LoadEmpresaByCompania(empleado.IdCompania);

                this.LoadConnectionAdam(empresaAdam.Nombre, empresaAdam.CadenaConexion);

                adamConnection = DataServices.OpenConnection(empresaAdam.Nombre);

                // service reads the main database and serviceAdam the external one; each load
                // below is sent to one or the other.
                var service = new CedulaFiniquitoService(sessionID, this.Connection);
                var serviceAdam = new CedulaFiniquitoService(sessionID, adamConnection);

                var CedulaInfo = service.Create();

                CedulaInfo.Empleado = empleado;

                CedulaInfo.Periodos = service.GetPeriodos(empleado.Code, adamCompania.Code);
                // FechaBaja comes from the last day worked and has to be set here, because the
                // salary and concept-212 lookups below are keyed on it.
                CedulaInfo.FechaBaja = service.LoadUltimoDiaLaborado(empleado.Code);
                CedulaInfo.UltimoDiaLaborado = CedulaInfo.FechaBaja;
                serviceAdam.LoadIngresoInformacionAdam(CedulaInfo, adamCompania.Code);
                serviceAdam.LoadVariables(CedulaInfo, adamCompania.Code);
                CedulaInfo.PeriodoPago = service.GetPeriodicidadPago(CedulaInfo.Empleado.Identity);
                CedulaInfo.SueldoDiario = serviceAdam.LoadSueldoAcumulado(adamCompania.Code, CedulaInfo.Empleado.Code, CedulaInfo.FechaBaja);

                // SueldoDiario keeps the larger of the accumulated salary and the last payroll
                // salary; for example, 500 against 520 gives 520.
                var ultimaNomina = serviceAdam.LoadSueldoUltimaNomina(adamCompania.Code, CedulaInfo.Empleado.Code, CedulaInfo.FechaBaja);
                CedulaInfo.SueldoDiario = ultimaNomina > CedulaInfo.SueldoDiario ? ultimaNomina : CedulaInfo.SueldoDiario;

                CedulaInfo.SueldoPromedio = CedulaInfo.SueldoDiario;
                CedulaInfo.SueldoDiarioIntegrado = CedulaInfo.SueldoDiario;

                // Trace for SueldoDiario 500: sdi = 522.6, divisor 1 + 0.018 = 1.018, and 522.6 /
                // 1.018 = 513.3595…, which rounds away from zero to 513.36.
                decimal sdi = CedulaInfo.SueldoDiario * 1.0452m;
                decimal resultadoDiag = sdi / (1 + 0.0045m * 4);
                CedulaInfo.SueldoIntegradoRedondeado = Math.Round(resultadoDiag, 2, MidpointRounding.AwayFromZero);

                serviceAdam.LoadInfonavitFonacot(CedulaInfo, adamCompania.Code);
                service.LoadPrestaciones(CedulaInfo);
                // CedulaInfo.Clase has to be non-null by here, since the following lines copy its
                // percentages and bonus settings onto the sheet.
                CedulaInfo.Autoriza = service.GetPersonaAutoriza(CedulaInfo.Clase.IdClaseNomina, 0);

                CedulaInfo.PorcentajePrimaVacacional = CedulaInfo.Clase.PorcPrimaVacacional;
                CedulaInfo.PorcentajePrimaAntiguedad = CedulaInfo.Clase.PorcPrimaAntiguedad;
                CedulaInfo.PorcentajeVeinteDiasAnio = CedulaInfo.Clase.PorcVeinteDiasAnio;
                CedulaInfo.DiasAguinaldoContrato = CedulaInfo.Clase.Aguinaldo;
                CedulaInfo.AguinaldoSindicato = CedulaInfo.Clase.AguinaldoSindicato;
                CedulaInfo.LimiteAguinaldoSindicato = CedulaInfo.Clase.LimiteAguinaldoSindicato;

                // Builds the anniversary of FechaAntiguedad in the FechaBaja year, clamping the
                // day to the month length, so a 29 February seniority date becomes 28 February in
                // a non-leap year.
                var dt = new DateTime(CedulaInfo.FechaBaja.Year, CedulaInfo.FechaAntiguedad.Month, Math.Min(CedulaInfo.FechaAntiguedad.Day, DateTime.DaysInMonth(CedulaInfo.FechaBaja.Year, CedulaInfo.FechaAntiguedad.Month)));
                decimal primaVacExenta = 0;
                // If the anniversary falls later in the same month as FechaBaja (anniversary 20
                // June, FechaBaja 10 June), that month's concept 212 is added once. The loop below
                // then adds nothing, because dt is already past FechaBaja.
                if (dt > CedulaInfo.FechaBaja && dt.ToString("yyyy-MM") == CedulaInfo.FechaBaja.ToString("yyyy-MM"))
                {
                    primaVacExenta += serviceAdam.GetAcumuladoImporteConcepto(212, adamCompania.Code, empleado.Code, dt);
                }

                // Adds concept 212 for each monthly step from the anniversary up to FechaBaja.
                // Anniversary 15 March with FechaBaja 10 June adds March, April and May, since 15
                // June is past 10 June. An anniversary in a later month than FechaBaja leaves the
                // sum at 0.
                while (dt <= CedulaInfo.FechaBaja)
                {
                    primaVacExenta += serviceAdam.GetAcumuladoImporteConcepto(212, adamCompania.Code, empleado.Code, dt);
                    dt = dt.AddMonths(1);
                }
                CedulaInfo.PirmaVacExentaPagada = primaVacExenta;
                // The lists searched further down are read only after these loads, so this block
                // has to stay ahead of that code.
                service.LoadVacacionesGeneradas(CedulaInfo);
                serviceAdam.LoadVacacionesPendientes(CedulaInfo, adamCompania.Code);
                service.LoadAdeudoIncentivo(CedulaInfo, adamCompania.Code);
                service.LoadAdeudoComisiones(CedulaInfo, adamCompania.Code);
                service.LoadConceptosNegociacion(CedulaInfo);
                service.LoadConceptosApoyo(CedulaInfo);
                service.LoadConceptosIsrOrdinario(CedulaInfo);
                service.LoadConceptosInjustificado(CedulaInfo);
                service.LoadConceptosJustificado(CedulaInfo);
                service.LoadConceptosParteProporcional(CedulaInfo);
                service.LoadConceptosPercepcionesAdeudadas(CedulaInfo);
                service.LoadSeguros(CedulaInfo);
                service.LoadConceptosPrevio(CedulaInfo);

                DateTime fechaTemp = CedulaInfo.FechaBaja;
                int anioTemp = CedulaInfo.FechaBaja.Year;

                // Steps back one month at a time from FechaBaja while still in the same year,
                // adding concept 212 onto PrimaVacacionalExento. FechaBaja 10 June makes six
                // calls, June down to January.
                for (; anioTemp == fechaTemp.Year; fechaTemp = fechaTemp.AddMonths(-1))
                {
                    CedulaInfo.PrimaVacacionalExento += serviceAdam.GetAcumuladoImporteConcepto(212, adamCompania.Code, empleado.Code, fechaTemp);
                }

                // Debts are taken as of today's date, not FechaBaja.
                CedulaInfo.Adeudo = service.LoadAdedudosEmpleado(adamCompania.Code, CedulaInfo.Empleado.Code, DateTime.Now.Date);



                // Puts the same total of Adeudo, Infonavit and Fonacot into the Importe Adeudos
                // row of three lists. If a list has no such row, the assignment throws and the
                // method ends in the catch; if it has two, SingleOrDefault throws.
                var conceptoADeudos = CedulaInfo.ConceptosApoyo.Where(r => r.Concepto == "Importe Adeudos").SingleOrDefault();
                conceptoADeudos.ImporteTotal = CedulaInfo.Adeudo + CedulaInfo.Infonavit + CedulaInfo.Fonacot;

                var conceptoADeudosNeg = CedulaInfo.ConceptosNegociacion.Where(r => r.Concepto == "Importe Adeudos").SingleOrDefault();
                conceptoADeudosNeg.ImporteTotal = CedulaInfo.Adeudo + CedulaInfo.Infonavit + CedulaInfo.Fonacot;

                var conceptoADeudosIzr = CedulaInfo.ConceptosIsr.Where(r => r.Concepto == "Importe Adeudos").SingleOrDefault();
                conceptoADeudosIzr.ImporteTotal = CedulaInfo.Adeudo + CedulaInfo.Infonavit + CedulaInfo.Fonacot;


                if (adamCompania.Code == "31")
                {
                    // Saves the task record synchronously so its IdTask can be handed back in
                    // CedulaInfo for the client to poll through GetTaskComision.
                    var task = new AsyncTaskInfo();
                    task.Fecha = DateTime.Now.Date;
                    var asyncTaskService = new AsyncTaskService(sessionID, this.Connection, this.Transaction);
                    asyncTaskService.Update(task);
                    CedulaInfo.IdTaskComision = task.IdTask;

                    // Runs unawaited, so the method returns and its finally closes the outer
                    // connections while this job may still be working. The job therefore opens and
                    // closes its own connection and reports only through the task record.
                    var asyncTask = Task.Run(() =>
                    {
                        IDbConnection connection = null;
                        try
                        {
                            connection = DataServices.OpenConnection();
                            task.HoraInicio = DateTime.Now;
                            task.Ejecutando = true;
                            var asyncService = new AsyncTaskService(sessionID, connection, null);
                            // The record is stored as running before any work starts. A later
                            // failure leaves it with Ejecutando true, because the catch below does
                            // not update it.
                            asyncService.Update(task);

                            string json = string.Empty;
                            // With calcular false the job still completes, with an empty Result.
                            if (calcular)
                            {
                                var cedulaService = new CedulaFiniquitoService(sessionID, connection);
                                var pago = cedulaService.GetComisionEmpleado(CedulaInfo.UltimoDiaLaborado, CedulaInfo.Empleado.Code, CedulaInfo.Empleado.IdCompany);
                                
                                // A null or empty result leaves Result as an empty string.
                                if (pago != null && pago.Rows.Count> 0)
                                {
                                    json = Newtonsoft.Json.JsonConvert.SerializeObject(pago);
                                }
                            }

                            task.HoraFin = DateTime.Now;
                            task.Completo = true;
                            task.Ejecutando = false;
                            task.Result = json;
                            asyncService.Update(task);
                        }
                        catch (Exception ex)
                        {
                            this.HandlException(ex);
                        }
                        finally
                        {
                            DataServices.CloseConnection(connection);

                        }
                    });

                }

                // Owed days times SueldoDiarioIntegrado, not the rounded figure; for example, 3
                // days at 500 gives 1500.
                CedulaInfo.SueldoDias = service.GetAdeudoDias(CedulaInfo.Empleado.Code, CedulaInfo.FechaBaja);
                CedulaInfo.SueldoImporte = CedulaInfo.SueldoDias * CedulaInfo.SueldoDiarioIntegrado;
                CedulaInfo.Ausentismo = service.GetAusentismo(CedulaInfo.Empleado.Code, CedulaInfo.FechaAntiguedad, CedulaInfo.FechaBaja);

                // AddRange appends to whatever these lists already hold.
                CedulaInfo.TarifasPagosProvicionales.AddRange(service.GetTarifaPagoProvicional(CedulaInfo.Empleado.IdCompania));
                CedulaInfo.SubsidiosEmpleo.AddRange(service.GetSubsidioEmpleo(CedulaInfo.Empleado.IdCompania));

                // For FechaBaja in year Y this is 31 December of Y-1. FechaUltimoAguinaldo is set
                // only if seniority starts before that day and the leave date comes after it; the
                // non-short-circuit & always evaluates both comparisons.
                var lastDayOfLastYear = new DateTime(CedulaInfo.FechaBaja.Year - 1, 12, 31);

                if (CedulaInfo.FechaAntiguedad < lastDayOfLastYear & lastDayOfLastYear < CedulaInfo.FechaBaja)
                {
                    CedulaInfo.FechaUltimoAguinaldo = lastDayOfLastYear;
                }

                return CedulaInfo;
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                // Both connections are closed even on error; adamConnection is still null if the
                // failure came before it was opened.
                DataServices.CloseConnection(this.Connection);
                DataServices.CloseConnection(adamConnection);
            }

            return null;
        }

        /// <summary>
        /// The list starts empty, so a failure returns an empty list, not null.
        /// </summary>
        public List<RescisionLaboral> LoadRescisiones(Guid sessionID)
        {
            ValidateSession(sessionID);

            var lista = new List<RescisionLaboral>();
            try
            {
                Connection = DataServices.OpenConnection();
                var service = new CedulaFiniquitoService(sessionID, this.Connection, this.Transaction);
                lista = service.LoadRescisionesLaborales();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return lista;
        }

        /// <summary>
        /// Passes the company and amount to the service; returns null when the lookup throws and
        /// HandlException returns.
        /// </summary>
        public TarifaPagoProvicional GetTarifaPagoProvicional(Guid sessionID, int idCompania, decimal importe)
        {
            ValidateSession(sessionID);

            TarifaPagoProvicional result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                CedulaFiniquitoService service = new CedulaFiniquitoService(sessionID, this.Connection, this.Transaction);
                result = service.GetTarifaPagoProvicional(idCompania, importe);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        public SubsidioEmpleo GetSubsidioEmpleo(Guid sessionID, int idCompania, decimal importe)
        {
            ValidateSession(sessionID);

            SubsidioEmpleo result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                var service = new CedulaFiniquitoService(sessionID, this.Connection, this.Transaction);
                result = service.GetSubsidioEmpleo(idCompania, importe);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Unlike the other methods, this one assigns the inherited Service property rather than a
        /// local; it returns an empty array on failure.
        /// </summary>
        public byte[] GenerarCedulaFiniquito(Guid sessionID, int idCedulaFiniquito)
        {
            ValidateSession(sessionID);

            byte[] result = new byte[0];

            try
            {
                Connection = DataServices.OpenConnection();

                Service = new CedulaFiniquitoService(sessionID, this.Connection, this.Transaction);
                result = Service.GenerarCedulaFiniquito(idCedulaFiniquito);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Loads the employee from the main database, then builds the debt sheet through the data
        /// source named LorlerelEsp, which has to be registered already.
        /// </summary>
        public byte[] LoadCedulaFiniquitoAdeudo(Guid sessionID, int idEmpleado)
        {
            ValidateSession(sessionID);

            byte[] result = new byte[0];
            IDbConnection conne = null;

            try
            {
                Connection = DataServices.OpenConnection();
                conne = DataServices.OpenConnection("LorlerelEsp");

                EmpleadoService eService = new EmpleadoService(sessionID, this.Connection, this.Transaction);
                var empleado = eService.Create();
                eService.GetDetail(idEmpleado, empleado, false);

                Service = new CedulaFiniquitoService(sessionID, conne);
                result = Service.LoadCedulaFiniquitoAdeudo(empleado);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
                if (conne != null) DataServices.CloseConnection(conne);


            }

            return result;
        }

        /// <summary>
        /// Returns the attendance record for an employee code between two dates, as bytes; returns
        /// an empty array on failure.
        /// </summary>
        public byte[] LoadKardexAsistencia(Guid sessionID, string empleado, DateTime fechaIni, DateTime fechaFin)
        {
            ValidateSession(sessionID);

            byte[] result = new byte[0];
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new CedulaFiniquitoService(sessionID, this.Connection);
                result = Service.LoadKardexAsistencia(empleado, fechaIni, fechaFin);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Reads the record that the company-31 job keeps updating. Callers check Ejecutando and
        /// Completo, and Result holds the commission JSON or an empty string.
        /// </summary>
        public AsyncTaskInfo GetTaskComision(Guid sessionID, int idTask)
        {
            ValidateSession(sessionID);
            AsyncTaskInfo result = null;


            try
            {
                Connection = DataServices.OpenConnection();
                var service = new AsyncTaskService(sessionID, this.Connection, this.Transaction);
                result = service.GetDetail(idTask);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Drops the time part of fechaBaja before the lookup; a failure returns 0, the same value
        /// as no debt.
        /// </summary>
        public decimal LoadAdedudosEmpleado(Guid sessionID, string compania, string numEmpleado, DateTime fechaBaja)
        {
            ValidateSession(sessionID);

            decimal adeudo = 0;

            try
            {
                Connection = DataServices.OpenConnection();
                CedulaFiniquitoService service = new CedulaFiniquitoService(sessionID, this.Connection, this.Transaction);

                adeudo = service.LoadAdedudosEmpleado(compania, numEmpleado, fechaBaja.Date);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return adeudo;
        }
    }
}
