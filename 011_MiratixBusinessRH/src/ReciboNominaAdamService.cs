/*
 * Turns payroll rows read from ADAM stored procedures into ReciboNominaInfo receipts, and manages
 * the ReciboNominaAdam document that groups the receipts of one employee and period. A caller
 * fills a NominaAdamInfo with header rows, detail rows, the SAT concept catalog (DataTiposPerDed)
 * and any substitutions, then calls GenerarComprobante. That method maps the single header row
 * onto the receipt and hands the employee's detail rows to LoadPercepciones, LoadDeducciones and
 * LoadSubsidioAlEmpleo, which add ReciboNominaDetail lines. Every nested service is built with
 * this instance's SessionID, Connection and Transaction, so all work shares one connection and
 * transaction. Overrides of the document lifecycle store extra header columns, link the document
 * to the employee record, and run the FACTURAR_RECIBO activity over each linked receipt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using Miratix.Kernel.Business;
using System.Text.RegularExpressions;
using Miratix.Kernel.Common;
using static Miratix.Kernel.Server;
using Miratix.Business.Contabilidad;
using System.IO;
using System.IO.Compression;
using Miratix.Business.Contabilidad.Nomina;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Document service whose header is ReciboNominaAdamInfo and whose details are
    /// ReciboNominaAdamDetail rows. Each detail row points to one ReciboNomina through
    /// IdReciboNomina. Stamping, sending, invoicing and cancelling all walk those details and
    /// delegate to ReciboNominaService.
    /// </summary>
    public class ReciboNominaAdamService : DocumentService<ReciboNominaAdamInfo, ReciboNominaAdamDetail>
    {
        #region "Methods"

        /// <summary>
        /// Returns an empty container. GenerarComprobante later reads Nomina, dtReciboTit,
        /// dtReciboDet, DataTiposPerDed, Sustituciones, UUID, NoLiquidacion and Empleado from it,
        /// so the caller must fill those first.
        /// </summary>
        public NominaAdamInfo CreateNominaAdam()
        {
            return new NominaAdamInfo();
        }

        /// <summary>
        /// Reads the SAT payment-periodicity catalog. GenerarComprobante matches its Descripcion
        /// column against the header row and takes the Codigo column. Any failure is rethrown as a
        /// BusinessException with the original error as inner exception.
        /// </summary>
        public DataTable LoadPeriodicidadPago()
        {
            DataTable dt = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxPeriodicidadPago", this.Connection, this.Transaction);
                dt = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el catálogo de periodos de pago del SAT", ex);
            }
            return dt;
        }

        /// <summary>
        /// Loads the header of a settlement (finiquito) for one worker. The worker code is
        /// left-padded with spaces to ten characters, so "123" is sent as seven spaces followed by
        /// "123". Only the date part of fecha is sent. Exactly one row is required. The count
        /// exception is raised inside the try, so the catch wraps it: callers see the generic
        /// message, with the count message as the inner exception.
        /// </summary>
        public DataTable LoadFiniquitoTit(string compania, string tipoNomina, DateTime fecha, string trabajador,
           int numLiquidacion)
        {
            DataTable dtReciboNominaEnc = new DataTable();
            try
            {
                StoredProcedure sp = new StoredProcedure("dbo", "ReciboFiniquitoTitV12", this.Connection, this.Transaction);
                sp.Parameters.Add("@Compania", DbType.String).Value = compania;
                sp.Parameters.Add("@TipoNomina", DbType.String).Value = tipoNomina;
                sp.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;
                sp.Parameters.Add("@Trabajador", DbType.String).Value = trabajador.PadLeft(10);
                sp.Parameters.Add("@NumeroLiquidacion", DbType.Int32).Value = numLiquidacion;
                dtReciboNominaEnc = sp.GetTable();
                if (dtReciboNominaEnc.Rows.Count != 1)
                    throw new BusinessException("Se han encontrado (" + dtReciboNominaEnc.Rows.Count.ToString() +
                                      ") finiquitos en Adam.");
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información del finiquito de ADAM", ex);
            }
            return dtReciboNominaEnc;
        }

        /// <summary>
        /// Loads the concept lines of the same settlement, using the same keys and the same
        /// ten-character padding as LoadFiniquitoTit. An empty result raises an error, and the
        /// catch wraps that error in the generic message like every other failure here.
        /// </summary>
        public DataTable LoadFinquitoDet(string compania, string tipoNomina, DateTime fecha,
            string trabajador, int numLiquidacion)
        {
            DataTable dtReciboNominaDet = new DataTable();
            try
            {
                StoredProcedure sp = new StoredProcedure("dbo", "ReciboFiniquitoDetV12", this.Connection, this.Transaction);
                sp.Parameters.Add("@Compania", DbType.String).Value = compania;
                sp.Parameters.Add("@TipoNomina", DbType.String).Value = tipoNomina;
                sp.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;
                sp.Parameters.Add("@Trabajador", DbType.String).Value = trabajador.PadLeft(10);
                sp.Parameters.Add("@NumeroLiquidacion", DbType.Int32).Value = numLiquidacion;
                dtReciboNominaDet = sp.GetTable();
                if (dtReciboNominaDet.Rows.Count == 0)
                    throw new BusinessException("No se encontraron los conceptos del finiquito en Adam.");
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información del finiquito de ADAM", ex);
            }
            return dtReciboNominaDet;
        }

        /// <summary>
        /// Returns every receipt header of the company, payroll class, type, year and period. It
        /// has no try/catch, so database errors reach the caller unwrapped. LoadReciboTit builds on
        /// this list.
        /// </summary>
        public DataTable LoadRecibosLST(string compania, string claseNomina, string tipoNomina, int anio, int periodo)
        {
            DataTable dtRecibos = new DataTable();

            StoredProcedure sp = new StoredProcedure("dbo", "ReciboNominaTitV12_1", this.Connection, this.Transaction);
            sp.Parameters.Add("@Compania", DbType.String).Value = compania;
            sp.Parameters.Add("@ClaseNomina", DbType.String).Value = claseNomina;
            sp.Parameters.Add("@TipoNomina", DbType.String).Value = tipoNomina;
            sp.Parameters.Add("@Anio", DbType.Int32).Value = anio;
            sp.Parameters.Add("@Periodo", DbType.Int32).Value = periodo;
            dtRecibos = sp.GetTable();

            return dtRecibos;
        }

        /// <summary>
        /// With a null trabajador the whole period list is returned unchecked. Otherwise rows are
        /// kept whose NumEmpleado text equals trabajador exactly; no padding or trimming is
        /// applied, unlike the finiquito loaders. CopyToDataTable throws InvalidOperationException
        /// on an empty sequence, so zero matches surface through the wrapping catch rather than
        /// through the count message. Two or more matches raise the count error, also wrapped.
        /// </summary>
        public DataTable LoadReciboTit(string compania, string claseNomina, string tipoNomina, int anio,
            int periodo, string trabajador)
        {
            DataTable dtReciboNominaEnc = new DataTable();
            try
            {
                DataTable dtRecibos = LoadRecibosLST(compania, claseNomina, tipoNomina, anio, periodo);
                if (trabajador != null)
                {
                    var rows = dtRecibos.AsEnumerable().Where(r => r["NumEmpleado"].ToString() == trabajador);

                    dtReciboNominaEnc = rows.CopyToDataTable();

                    if (dtReciboNominaEnc.Rows.Count != 1)
                        throw new BusinessException("Se han encontrado (" + dtReciboNominaEnc.Rows.Count.ToString() +
                                          ") recibos en Adam.");
                }
                else
                    dtReciboNominaEnc = dtRecibos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información del recibo de ADAM", ex);
            }
            return dtReciboNominaEnc;
        }

        /// <summary>
        /// Fetches all concept lines of the period in one call and filters them in memory. The
        /// filter is the same exact NumEmpleado comparison used by LoadReciboTit. A null trabajador
        /// returns every employee's lines, and no emptiness check is made in that case.
        /// </summary>
        public DataTable LoadReciboDet(string compania, string claseNomina, string tipoNomina, int anio,
            int periodo, string trabajador)
        {
            DataTable dtReciboNominaDet = new DataTable();
            try
            {
                StoredProcedure sp = new StoredProcedure("dbo", "ReciboNominaDetV12", this.Connection, this.Transaction);
                sp.Parameters.Add("@Compania", DbType.String).Value = compania;
                sp.Parameters.Add("@ClaseNomina", DbType.String).Value = claseNomina;
                sp.Parameters.Add("@TipoNomina", DbType.String).Value = tipoNomina;
                sp.Parameters.Add("@Anio", DbType.Int32).Value = anio;
                sp.Parameters.Add("@Periodo", DbType.Int32).Value = periodo;
                DataTable dt = sp.GetTable();

                if (trabajador != null)
                {
                    var rows = dt.AsEnumerable().Where(r => r["NumEmpleado"].ToString() == trabajador);

                    dtReciboNominaDet = rows.CopyToDataTable();

                    if (dtReciboNominaDet.Rows.Count == 0)
                        throw new BusinessException("No se encontraron los conceptos del recibo en Adam.");
                }
                else
                    dtReciboNominaDet = dt;


            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información del recibo de ADAM", ex);
            }
            return dtReciboNominaDet;
        }

        /// <summary>
        /// Asks the database function whether a document already exists for this employee, payroll
        /// key and settlement number. A DBNull result counts as false; any other result is unboxed
        /// as Boolean. ValidateInfo uses this to reject duplicates.
        /// </summary>
        private Boolean ExisteRecibo(string numTrabajador, string compania, string claseNomina,
            string tipoNomina, int anio, int periodo, int numeroLiquidacion)
        {
            try
            {
                FunctionSQL functionSQL = new FunctionSQL("RH", "fxRecibosNominasAdamExist", this.Connection, this.Transaction);
                functionSQL.Parameters.Add("@NumTrabajador", DbType.String).Value = numTrabajador;
                functionSQL.Parameters.Add("@Compania", DbType.String).Value = compania;
                functionSQL.Parameters.Add("@ClaseNomina", DbType.String).Value = claseNomina;
                functionSQL.Parameters.Add("@TipoNomina", DbType.String).Value = tipoNomina;
                functionSQL.Parameters.Add("@Anio", DbType.Int32).Value = anio;
                functionSQL.Parameters.Add("@Periodo", DbType.Int32).Value = periodo;
                functionSQL.Parameters.Add("@NumeroLiquidacion", DbType.Int32).Value = numeroLiquidacion;
                Object result = functionSQL.GetScalar();
                return (result != DBNull.Value) ? (Boolean)result : false;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al verificar la existencia del recibo de adam", ex);
            }
        }

        /// <summary>
        /// Fills recibo in place from the ADAM header and detail rows held in nominaAdam. The steps
        /// run in this order: employee and issuer data; substitution relations; general receipt
        /// fields; concepts; indemnización values; the subsidy rules. When indemnizacion is true,
        /// TipoContrato becomes "99", TipoRegimen becomes "13", and the W25/SMO/PRA indemnización
        /// line may be added. Any exception is wrapped in the final generic message.
        /// </summary>
        public void GenerarComprobante(ReciboNominaInfo recibo, NominaAdamInfo nominaAdam, bool indemnizacion = false)
        {
            try
            {
                #region "Obtiene información del empleado y otros catalogos"

                EmpresaAdamService empresaAdamService = new EmpresaAdamService(this.SessionID, this.Connection, this.Transaction);
                // The ADAM company record drives the rest of the method. Its IdBranch selects the
                // employee, branch, serie and postal code; its IdCompany selects currency and tax
                // regime; its Banco selects the bank.
                EmpresaAdamInfo empresaAdam = empresaAdamService.GetDetailFromCache(nominaAdam.Nomina.IdEmpresaAdam);

                DataTable dtPeriocidad = LoadPeriodicidadPago();

                //Emisor

                if (nominaAdam.dtReciboTit.Rows.Count != 1)
                    throw new BusinessException("Se han encontrado más de un recibo");

                // Every later field comes from this single header row. The check above guarantees
                // that row exists, and its NumEmpleado also filters the detail rows further down.
                DataRow drRecibo = nominaAdam.dtReciboTit.Rows[0];

                EmpleadoService empleadoService = new EmpleadoService(this.SessionID, this.Connection, this.Transaction);
                // Employee codes are resolved within the company's branch. IdEmpleado on the
                // receipt is that employee's Identity, not the ADAM number.
                EmpleadoInfo Empleado = empleadoService.GetDetailByCode(drRecibo["NumEmpleado"].ToString(), empresaAdam.IdBranch);

                if (Empleado == null)
                    throw new BusinessException("No se encontró el empleado con el código " + drRecibo["NumEmpleado"].ToString());

                recibo.IdEmpleado = Empleado.Identity;

                // Two different SucursalService types are used for the same branch id. The
                // Security one supplies the address postal code used as LugarExpedicion; the
                // Contabilidad one supplies IdSerieNomina.
                Miratix.Kernel.Security.SucursalService emisorExpedidoEnService = new Miratix.Kernel.Security.SucursalService(this.SessionID, this.Connection, this.Transaction);
                Miratix.Kernel.Security.SucursalInfo emisorExpedidoEn = emisorExpedidoEnService.GetDetailFromCache(empresaAdam.IdBranch);

                Miratix.Business.Contabilidad.SucursalService sucursalService = new Miratix.Business.Contabilidad.SucursalService(this.SessionID, this.Connection, this.Transaction);
                Miratix.Business.Contabilidad.SucursalInfo sucursal = sucursalService.GetDetailFromCache(empresaAdam.IdBranch);

                Miratix.Business.Contabilidad.EmpresaService emisorService = new Miratix.Business.Contabilidad.EmpresaService(this.SessionID, this.Connection, this.Transaction);
                Miratix.Business.Contabilidad.EmpresaInfo emisor = emisorService.GetDetailFromCache(empresaAdam.IdCompany);

                // Currency comes from the accounting company, not from the ADAM row. The serie
                // comes from the branch's payroll serie.
                recibo.IdDivisa = emisor.IdDivisa;
                recibo.IdCFDSerie = sucursal.IdSerieNomina;
                recibo.Trabajador = drRecibo["Nombre"].ToString();
                // The issuer name is trimmed, but the issuer RFC is copied untrimmed. The
                // subcontracting comparisons below trim and upper-case it themselves.
                recibo.Emisor.Nombre = drRecibo["Emisor"].ToString().Trim();
                recibo.Emisor.RFC = drRecibo["RFCEmisor"].ToString();
                // The issuer RFC read from the row is kept; the configured RfcPrueba value is
                // only read here.
                string RfcPrueba = Configuration.GetValue("Configuracion/Contabilidad/Certificado", "RfcPrueba");

                // The tax regime is the company's IdRegimenFiscal turned to text, while the
                // employer registration is read from the row.
                recibo.Emisor.RegimenFiscal = emisor.IdRegimenFiscal.ToString();
                recibo.Emisor.RegistroPatronal = drRecibo["RegistroPatronal"].ToString();
                #endregion

                try
                {
                     
                    // SingleOrDefault throws when two substitutions name the same employee code.
                    // That error is not a BusinessException, so it is wrapped with the
                    // employee-code message below. A null Sustituciones list yields null and falls
                    // through to the UUID branch.
                    SustitucionInfo sustitucion = nominaAdam.Sustituciones?.SingleOrDefault(r => r.Empleado == Empleado.Code);

                    if (sustitucion != null)
                    {
                        //Buscar ultimo recibo emitido
                        ReciboNominaAdamService reciboNominaAdamService = new ReciboNominaAdamService(this.SessionID, this.Connection, this.Transaction);
                        ReciboNominaAdamInfo reciboNominaAdam = reciboNominaAdamService.GetDetail(sustitucion.IdReciboNominaAdam);

                        ReciboNominaAdamDetail reciboNominaAdamDetail = null;

                        // Looks for the previously issued receipt whose Total is within 1 of the
                        // new row's Neto, because a receipt is only replaced by one of about the
                        // same amount. Example: Neto 5000.40 and Total 4999.80 differ by 0.60, so
                        // that receipt matches. The null check keeps the first match, even if a
                        // later receipt is closer.
                        if (reciboNominaAdam.Details.Count > 0)
                        {
                            reciboNominaAdam.Details.ForEach(item =>
                            {
                                ReciboNominaService reciboNominaService = new ReciboNominaService(this.SessionID, this.Connection, this.Transaction);
                                ReciboNominaInfo reciboNomina = reciboNominaService.GetDetail(item.IdReciboNomina);
                                //Validar que el total del recibo sea igual al remanente del recibo relacionado
                                if (reciboNominaAdamDetail == null &&
                                    Math.Abs(reciboNomina.Total - Convert.ToDecimal(drRecibo["Neto"])) <= 1)
                                {
                                    reciboNominaAdamDetail = item;
                                }
                            });
                        }

                        if (reciboNominaAdamDetail != null)
                        {
                            ReciboNominaService reciboNominaService1 = new ReciboNominaService(this.SessionID, this.Connection, this.Transaction);
                            ReciboNominaInfo reciboNomina1 = reciboNominaService1.GetDetail(reciboNominaAdamDetail.IdReciboNomina);

                            // Substitution is performed only when the matched receipt has a
                            // comprobante. First the whole previous ADAM document is cancelled.
                            // Then the old comprobante's identity, date and UUID are added as the
                            // new receipt's relation. Last, the old receipt's stamping is
                            // cancelled. The relation is read from the comprobante before the old
                            // receipt's stamp is cancelled.
                            if (reciboNomina1.IdComprobante.Trim() != string.Empty)
                            {
                                reciboNominaAdamService.CancelarReciboNominaAdam(sustitucion.IdReciboNominaAdam);

                                var comprobanteFiscalService = new Miratix.Business.Contabilidad.ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
                                var comprobante = comprobanteFiscalService.GetDetail(reciboNomina1.IdComprobante);
                                recibo.Relaciones = new ReciboNominaInfo.RelaccionesCollection();
                                recibo.Relaciones.Add(comprobante.Identity, comprobante.FechaSys, comprobante.TimbreFiscal.UUID);
                                reciboNominaService1.CancelarTimbrarRecibo(reciboNomina1);
                            }
                        }

                    }
                    else if (nominaAdam.UUID != null && nominaAdam.UUID != string.Empty)
                    {
                        // Without a substitution, a UUID on nominaAdam becomes the relation. If
                        // that UUID belongs to a locally stored comprobante, it must be of type
                        // "N" and already cancelled, or the receipt is rejected. An unknown UUID
                        // is still added as a relation without checks.
                        var comprobanteFiscalService = new Miratix.Business.Contabilidad.ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
                        var existeComprobate = comprobanteFiscalService.ExistsUUID(nominaAdam.UUID);
                        if (existeComprobate)
                        {
                            var sPercepciones = comprobanteFiscalService.GetDetailByUUID(nominaAdam.UUID);
                            if (sPercepciones.TipoComprobante != "N")
                                throw new BusinessException("El comprobante " + nominaAdam.UUID + " relacionado no es tipo Nómina");
                            if (!sPercepciones.Cancelado)
                                throw new BusinessException("El comprobante " + nominaAdam.UUID + " relacionado no se encuentra cancelado");
                        }
                        recibo.Relaciones = new ReciboNominaInfo.RelaccionesCollection();
                        recibo.Relaciones.Add(nominaAdam.UUID);
                    }


                }
                catch (BusinessException ex)
                {
                    // BusinessExceptions pass through with their own message, while other errors
                    // get the employee-code message. The outer catch still wraps both in its
                    // generic message.
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al marcar la sustitución del recibo del empleado  " + Empleado.Code, ex);
                }

                #region "Girar los datos generales de trabajador, dependencia y nomina"

                // Maps the trimmed periodicity description from the row to the catalog Codigo. A
                // description not in the catalog gives "99", and two catalog rows with the same
                // description make Single throw. The resulting code also sets TipoNomina just
                // below: "99" gives "E" and any other code gives "O".
                string periodicidadPago = dtPeriocidad.AsEnumerable().Where(r => r["Descripcion"].ToString() == drRecibo["PeriodicidadPago"].ToString().Trim())
                    .Select(r => r["Codigo"].ToString()).DefaultIfEmpty("99").Single();

                var bancoService = new Miratix.Business.Contabilidad.BancoService(this.SessionID, this.Connection, this.Transaction);
                var banco = bancoService.GetDetailFromCache(empresaAdam.Banco);

                //Recibo
                recibo.TipoNomina = (periodicidadPago == "99") ? "E" : "O";
                // The three dates are unboxed directly, so a NULL column throws
                // InvalidCastException, which ends in the generic error.
                recibo.FechaPago = (DateTime)drRecibo["FechaPago"];
                recibo.FechaInicialPago = (DateTime)drRecibo["FechaInicialPago"];
                recibo.FechaFinalPago = (DateTime)drRecibo["FechaFinalPago"];
                recibo.NumDiasPago = Convert.ToDecimal(drRecibo["NumDiasPagados"]);
                recibo.IdBanco = banco.Identity;
                recibo.LugarExpedicion = emisorExpedidoEn.Domicilio.CodigoPostal;

                // En algunas ocasiones las horas extras son mayores a un dia. Entonces se requiere saber que número de dias se pagó realmente.
                //Por lo pronto se esta considerando en tales casos el valor de un día
                if (recibo.NumDiasPago == 0)
                {
                    recibo.NumDiasPago = 1;
                }
                //Receptor

                recibo.Receptor.FechaInicioRelLaboral = (DateTime)drRecibo["FechaInicioRelLaboral"];
                // Seniority is counted in whole weeks, inclusive of both dates, and written as
                // "P{weeks}W". Example: if FechaFinalPago is 30 days after FechaInicioRelLaboral,
                // (30 + 1) / 7 = 4.43 truncates to 4, giving "P4W". It depends on FechaFinalPago
                // and FechaInicioRelLaboral, both assigned above.
                recibo.Receptor.Antiguedad = "P" + Decimal.Truncate(((decimal)((recibo.FechaFinalPago - recibo.Receptor.FechaInicioRelLaboral).TotalDays + 1)) / 7) + "W";
                recibo.Receptor.NumEmpleado = drRecibo["NumEmpleado"].ToString();
                // Contract type uses the current clock, not the payment date. More than 30 whole
                // days since FechaAntiguedad gives "01"; exactly 30 days or fewer gives "03"; an
                // indemnización always gives "99".
                recibo.Receptor.TipoContrato = indemnizacion ? "99" :
                    (DateTime.Now - (DateTime)drRecibo["FechaAntiguedad"]).Days > 30 ?
                     "01" : "03";

                // Only a trimmed value of exactly "1" marks the employee as unionised. Any other
                // value, including an empty one, gives false.
                recibo.Receptor.Sindicalizado = drRecibo["Sindicalizado"].ToString().Trim() == "1";

                recibo.Receptor.TipoJornada = drRecibo["TipoJornada"].ToString().Trim();
                // The row's TipoRegimen is kept untrimmed here. The subsidy block further down
                // compares it only after Trim(), against "02".
                recibo.Receptor.TipoRegimen = indemnizacion ? "13" : drRecibo["TipoRegimen"].ToString();
                recibo.Receptor.PeriodicidadPago = periodicidadPago;
                recibo.Receptor.RiesgoPuesto = drRecibo["RiesgoPuesto"].ToString().Trim();

                // SueldoBase wins unless it is zero, in which case SueldoBaseActual is used. Both
                // columns must convert to decimal, or the conversion fails.
                if (Convert.ToDecimal(drRecibo["SueldoBase"]) == 0)
                    recibo.Receptor.SalarioDiarioIntegrado = Convert.ToDecimal(drRecibo["SueldoBaseActual"]);
                else
                    recibo.Receptor.SalarioDiarioIntegrado = Convert.ToDecimal(drRecibo["SueldoBase"]);

                // A NULL SalarioBaseCotApor stops the receipt with a message naming the employee
                // and the ADAM source of the value. A zero value passes this check.
                if (drRecibo["SalarioBaseCotApor"] == DBNull.Value)
                {
                    throw new BusinessException("El empleado " + recibo.Receptor.NumEmpleado +
                        " no cuenta con un SalarioBaseCotApor definido en ADAM (historico_sueldos fecha_imss)");
                }

                recibo.Receptor.SalarioBaseCotApor = Convert.ToDecimal(drRecibo["SalarioBaseCotApor"]);
                recibo.Receptor.ClaveEntFed = drRecibo["ClaveEntFed"].ToString().Trim();
                recibo.Receptor.Banco = banco.CodigoFiscal;

                // For two fixed groups of issuer RFCs (compared trimmed and upper-cased), the
                // receipt gets one subcontracting entry: a fixed RFC with a second argument of 1.
                // Each group maps to its own RFC. Any other issuer leaves SubContrataciones
                // untouched.
                if (drRecibo["RFCEmisor"].ToString().Trim().ToUpper() == "TMA9905033J5"
                    || drRecibo["RFCEmisor"].ToString().Trim().ToUpper() == "PSP0510171J3"
                    || drRecibo["RFCEmisor"].ToString().Trim().ToUpper() == "IMF8403016E4")
                {
                    recibo.SubContrataciones = new ReciboNominaInfo.SubContratacionCollection();
                    recibo.SubContrataciones.Add("EAG811205M74", 1);
                }
                else if (drRecibo["RFCEmisor"].ToString().Trim().ToUpper() == "PAB050214BT9" ||
                    drRecibo["RFCEmisor"].ToString().Trim().ToUpper() == "PCM140211LW6")
                {
                    recibo.SubContrataciones = new ReciboNominaInfo.SubContratacionCollection();
                    recibo.SubContrataciones.Add("RIN021119NA4", 1);
                }
                #endregion

                #region "Girar los conceptos"

                // Narrows the period's detail rows to this employee. CopyToDataTable throws when
                // the employee has no rows, so a receipt cannot be built without concept lines.
                DataTable dtReciboNominaEmpleado = nominaAdam.dtReciboDet.AsEnumerable()
                    .Where(r => r["NumEmpleado"].ToString() == drRecibo["NumEmpleado"].ToString()).CopyToDataTable();

                // Perceptions are loaded before deductions and subsidy. LoadPercepciones may add
                // the Indemnizacion line that the indemnización block below checks for, so this
                // order matters.
                LoadPercepciones(recibo, dtReciboNominaEmpleado, drRecibo["NumEmpleado"].ToString(), nominaAdam);

                LoadDeducciones(recibo, dtReciboNominaEmpleado, drRecibo["NumEmpleado"].ToString(), nominaAdam);
                // For companies "35", "31" and "33" (trimmed), the employment subsidy comes only
                // from LoadSubsidioAlEmpleo. LoadOtroPago returns early on code "002" for exactly
                // these companies, so no second subsidy line is produced.
                switch (nominaAdam.Nomina.Compania.Trim())
                {
                    case "35":
                    case "31":
                    case "33":
                        #region Subsidio para el empleo
                        // Older result sets may lack the SubsidioParaEmpleo column. In that case 0
                        // is passed instead of reading the column.
                        bool exist = drRecibo.Table.Columns.Contains("SubsidioParaEmpleo");
                        decimal subsidioParaEmpleo = 0;
                        if (exist)
                            subsidioParaEmpleo = Convert.ToDecimal(drRecibo["SubsidioParaEmpleo"]);
                        LoadSubsidioAlEmpleo(recibo, dtReciboNominaEmpleado, drRecibo["NumEmpleado"].ToString(), nominaAdam, subsidioParaEmpleo);
                        #endregion
                        break;
                }
                

                #region VALORES INDEMNIZATORIOS
                // Builds the indemnización line from header columns W25, SMO and PRA. It requires
                // the indemnizacion flag, a positive NoLiquidacion and no Indemnizacion line
                // already added by LoadPercepciones. If any of the three columns is missing,
                // nothing is added and no error is raised.
                if (indemnizacion && nominaAdam.NoLiquidacion > 0 && recibo.Details.FirstOrDefault(r => r.Indemnizacion) == null)
                {
                    if (nominaAdam.dtReciboTit.Columns.Contains("W25") && nominaAdam.dtReciboTit.Columns.Contains("SMO") &&
                        nominaAdam.dtReciboTit.Columns.Contains("PRA"))
                    {
                        #region "Indemnizatorios"

                        ReciboNominaDetail detail = new ReciboNominaDetail();
                        detail.Indemnizacion = true;
                        decimal W25 = Convert.ToDecimal(drRecibo["W25"]);
                        decimal SMO = Convert.ToDecimal(drRecibo["SMO"]);
                        decimal PRA = Convert.ToDecimal(drRecibo["PRA"]);
                        // Years of service come from year and month differences only, ignoring
                        // days. Example: starting in month 10 and ending in month 2 five years
                        // later gives 5 years and 2 - 10 = -8 months, adjusted to 4 years and 4
                        // months. Starting in month 3 and ending in month 11 five years later
                        // gives 8 months, which is over 6 and rounds up to 6 years.
                        int aniosAntiguedad = recibo.FechaFinalPago.Year - recibo.Receptor.FechaInicioRelLaboral.Year;
                        int auxMes = recibo.FechaFinalPago.Month - recibo.Receptor.FechaInicioRelLaboral.AddYears(aniosAntiguedad).Month;
                        if (auxMes < 0) { aniosAntiguedad--; auxMes += 12; }
                        aniosAntiguedad = auxMes > 6 ? aniosAntiguedad + 1 : aniosAntiguedad;
                        // Example: SMO 10000 and PRA 3600 give 10000 + (3600 / 360) * 30.4 =
                        // 10304. This value is stored as UltimoSueldoMensOrd and caps the
                        // accumulable income.
                        decimal sueldoDiario = SMO + ((PRA / 360) * 30.4m);
                        // Subtracts years * 90 * 80.6 from W25 and floors the result at zero.
                        // Example: 6 years gives 43524, so W25 of 50000 leaves 6476.
                        decimal valorIndemnizacion = W25 - (aniosAntiguedad * 90) * 80.6M;
                        valorIndemnizacion = valorIndemnizacion < 0 ? 0 : valorIndemnizacion;
                        detail.Importe = W25;
                        detail.NumAniosServicio = aniosAntiguedad;
                        detail.UltimoSueldoMensOrd = sueldoDiario;
                        // Splits the remaining value at sueldoDiario: the lower of the two is
                        // accumulable and the excess is non-accumulable. With 6476 and 10304,
                        // accumulable is 6476 and non-accumulable is 0. Importe stays the full
                        // W25.
                        detail.IngresoAcumulable = valorIndemnizacion < sueldoDiario ? valorIndemnizacion : sueldoDiario;
                        detail.IngresoNoAcumulable = valorIndemnizacion - sueldoDiario < 0 ? 0 : valorIndemnizacion - sueldoDiario;
                        // For companies "35", "31" and "33", the whole Importe is accumulable and
                        // nothing is non-accumulable. One fixed employee code also gets a fixed
                        // UltimoSueldoMensOrd.
                        switch (nominaAdam.Nomina.Compania.Trim())
                        {
                            case "35":
                            case "31":
                            case "33":
                                detail.IngresoAcumulable = detail.Importe;
                                detail.IngresoNoAcumulable = 0;
                                if (nominaAdam.Empleado.Trim() == "71383")
                                {
                                    detail.UltimoSueldoMensOrd = 40533.23m;
                                }
                                break;

                        }
                        detail.SetAdded();
                        recibo.Details.Add(detail);
                        #endregion
                    }
                }
                #endregion


                // The subsidy rules apply only when today's date (not the payment date) is on or
                // after a fixed cutoff and the trimmed TipoRegimen is "02". An indemnización
                // receipt has regimen "13", so it never enters this block.
                if (DateTime.Now.Date >= new DateTime(2020, 2, 1) && recibo.Receptor.TipoRegimen.Trim() == "02")
                {

                    #region SUBSIDIO EMPLEO
                    // A paid subsidy is an other-payment line of type "002". A caused-subsidy
                    // marker is an other-payment line of type "007" or "008". Both require
                    // IdOtroPago greater than 0.
                    IEnumerable<ReciboNominaDetail> subsidios = recibo.Details.Where(t => t.Tipo == "002" && t.IdOtroPago > 0);
                    IEnumerable<ReciboNominaDetail> subsidiosCaus = recibo.Details.Where(t => (t.Tipo == "007" || t.Tipo == "008") && t.IdOtroPago > 0);

                    var subsidio = subsidios.FirstOrDefault();
                    var sucausado = subsidiosCaus.FirstOrDefault();

                    // When neither exists, an empty "002" line from the catalog is added, with no
                    // amounts. It is added only if the receipt already has at least one detail. A
                    // missing catalog entry stops the receipt.
                    if (subsidio == null && sucausado == null) //no se encontro agregar concepto
                    {
                        var tipoPerDedService = new TipoPerDedService(this.SessionID, this.Connection, this.Transaction);
                        var tipoPerDedInfo = tipoPerDedService.GetByTipoTransaccion("002", (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.OTRO_PAGO);
                        if (tipoPerDedInfo == null)
                        {
                            throw new BusinessException("El conncepo 002 Subsidio del empleo no se encuentra registrado");
                        }

                        ReciboNominaDetail detail = new ReciboNominaDetail();
                        detail.IdOtroPago = tipoPerDedInfo.Identity;
                        detail.Tipo = "002";
                        detail.Clave = "002";
                        detail.Concepto = tipoPerDedInfo.Descripcion;

                        detail.SetAdded();
                        if (recibo.Details.Count > 0)
                            recibo.Details.Add(detail);
                    }
                    else if (sucausado == null)
                    {

                        #region "SUBSIDIO"
                        // This branch means a "002" line exists and no "007"/"008" line does. Only
                        // for the company whose Nombre equals this literal is SubsidioCausado
                        // filled in.
                        if (empresaAdam.Nombre == "Leon")
                        {
                            #region Tablas            
                            if (subsidio == null)
                            {
                                var tipoPerDedService = new TipoPerDedService(this.SessionID, this.Connection, this.Transaction);
                                var tipoPerDedInfo = tipoPerDedService.GetByTipoTransaccion("002", (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.OTRO_PAGO);
                                if (tipoPerDedInfo == null)
                                {
                                    throw new BusinessException("El conncepo 002 Subsidio del empleo no se encuentra registrado");
                                }
                                subsidio = new ReciboNominaDetail();
                                subsidio.IdOtroPago = tipoPerDedInfo.Identity;
                                subsidio.Tipo = "002";
                                subsidio.Clave = "002";
                                subsidio.Concepto = tipoPerDedInfo.Descripcion;

                                subsidio.SetAdded();
                                if (recibo.Details.Count > 0)
                                    recibo.Details.Add(subsidio);
                            }

                            object periodicidad = drRecibo["PeriodicidadPago"];

                            // The table value comes from GetSubsidioTabla, keyed by the row's
                            // periodicity description and the receipt's total taxed perceptions.
                            // It is kept only when positive. Example: if the table returns 0, any
                            // earlier SubsidioCausado is left as it was.
                            if (periodicidad != null && periodicidad != DBNull.Value)
                            {
                                decimal importeSueldoBaseCotAdo = recibo.PercepcionGravado; // Se calcula de las percepciones gravadas total
                                decimal subsidioTabla = GetSubsidioTabla(periodicidad.ToString(), importeSueldoBaseCotAdo);
                                if (subsidioTabla > 0)
                                {
                                    subsidio.SubsidioCausado = subsidioTabla;
                                }
                            }
                            // Any other-payment row with NumConcepto "529" for this employee
                            // overrides the table value. With several rows the last one wins.
                            // Example: a table value of 200 and a row with 150 leave 150.
                            var subsidiocausado = dtReciboNominaEmpleado.AsEnumerable()
                                .Where(d => Convert.ToInt32(d["TipoTransaccion"]) == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.OTRO_PAGO && d.Field<string>("NumEmpleado") == drRecibo["NumEmpleado"].ToString()
                                  && d["NumConcepto"].ToString().Trim() == "529");

                            foreach (var item in subsidiocausado)
                            {
                                object importe = item["Importe"];
                                if (importe != null && importe != DBNull.Value)
                                {
                                    // This is an unboxing cast, so the Importe column must hold a
                                    // decimal value exactly. Any other stored type throws.
                                    subsidio.SubsidioCausado = (decimal)importe;
                                }
                            }

                            #endregion
                        }
                        #endregion

                    }
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Every error, including BusinessExceptions raised above, leaves with this
                // message. The specific cause is in InnerException.
                throw new BusinessException("Ocurrió un problema al generar el recibo", ex);
            }
        }

        /// <summary>
        /// Handles the employee's rows of type PERCEPCION. Each NumConcepto must match exactly one
        /// catalog row, and catalog rows not marked Acumulable are ignored. A catalog type of
        /// PERCEPCION adds a perception line, a type of OTRO_PAGO is routed to LoadOtroPago, and
        /// any other catalog type on a positive "P" row is an error. After the loop, incapacity
        /// lines are merged.
        /// </summary>
        private void LoadPercepciones(ReciboNominaInfo reciboNomina, DataTable dt, string numEmpleado,
            NominaAdamInfo nominaAdam)
        {
            var percepciones = dt.AsEnumerable()
                .Where(p => Convert.ToInt32(p["TipoTransaccion"]) == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.PERCEPCION && p.Field<string>("NumEmpleado") == numEmpleado);

            foreach (DataRow percepcion in percepciones)
            {
                // The catalog's Concepto column is unboxed as int, so it must be stored as an
                // integer. The query is lazy: it runs again for each Count() and for Single().
                var percepcionesAdam = nominaAdam.DataTiposPerDed.AsEnumerable().Where(t =>
                                        (int)t["Concepto"] == Convert.ToInt32(percepcion["NumConcepto"])).Select(t => new
                                        {
                                            IdTipoPerDed = Convert.ToInt32(t["IdTipoPerDed"]),
                                            Concepto = Convert.ToInt32(t["Concepto"]),
                                            Codigo = t["Codigo"].ToString(),
                                            TipoTransaccion = Convert.ToInt32(t["TipoTransaccion"]),
                                            Acumulable = Convert.ToBoolean(t["Acumulable"])
                                        });

                if (percepcionesAdam.Count() == 0)
                    throw new BusinessException("El concepto de ADAM " + Convert.ToInt32(percepcion["NumConcepto"]) +
                        " no se encuentra registrado o relacionado con el concepto del SAT");
                if (percepcionesAdam.Count() > 1)
                    throw new BusinessException("Se encontró mas de una coincidencia en el concepto del SAT para el concepto de adam " +
                        Convert.ToInt32(percepcion["NumConcepto"]));

                var percepcionAdam = percepcionesAdam.Single();

                //acumulable es si el concepot tiene mark or code, si solo marca el codigo del percepcion es acumulable.

                if (percepcionAdam.Acumulable)
                {
                    // Zero or negative amounts are skipped, except for code "014" (incapacity),
                    // which is kept even at zero. This lets the incapacity itself still be
                    // recorded.
                    if (percepcionAdam.TipoTransaccion == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.PERCEPCION
                        && (Convert.ToDecimal(percepcion["Importe"]) > 0
                        || percepcionAdam.Codigo == "014" //Cuando es insapacidad vamos a considerar saber si aun que sea cero es zero para reportar diferentes incapacidades
                        ))
                    {
                        ReciboNominaDetail detail = new ReciboNominaDetail();
                        detail.IdPercepcion = percepcionAdam.IdTipoPerDed;
                        detail.Tipo = percepcionAdam.Codigo;
                        detail.Clave = percepcion["Clave"].ToString().Trim();
                        // Keeps the first run of up to 100 allowed characters and entity
                        // sequences, then trims it. Example: "BONO/EXTRA" becomes "BONO", because
                        // "/" is not in the set. "*BONO" also gives "BONO". A text with no allowed
                        // character gives an empty Concepto.
                        detail.Concepto = Regex.Match(percepcion["Concepto"].ToString(), @"([A-Z]|[a-z]|[0-9]| |Ñ|ñ|!|&quot;|%|&amp;|&apos;|´|-|:|;|&gt;|=|&lt;|@|_|,|\{|\}|`|~|á|é|í|ó|ú|Á|É|Í|Ó|Ú|ü|Ü){1,100}").Value.Trim();

                        detail.Gravado = Convert.ToDecimal(percepcion["PercepcionGrav"]);
                        detail.Exento = Convert.ToDecimal(percepcion["PercepcionExen"]);

                        // A perception with no taxed or exempt amount is skipped. Code "014" is
                        // the exception and is always carried on.
                        if ((detail.Gravado + detail.Exento) <= 0 && percepcionAdam.Codigo != "014")
                        {
                            continue;
                        }

                        // LoadIncapacidad always adds a separate incapacity line. The perception
                        // line itself is dropped only when its Importe is zero; otherwise both
                        // lines are kept.
                        if (detail.Tipo == "014") // Es incapacidad
                        {
                            //Si es cero no se incluye el concepto pero lo considero en su respectiva forma
                            LoadIncapacidad(reciboNomina, percepcion, nominaAdam);
                            if (Convert.ToDecimal(percepcion["Importe"].ToString()) == 0)
                            {
                                continue;
                            }

                        }
                        else if (detail.Tipo == "019") //Horas extras
                        {
                            ReciboNominaInfo.HorasExtraInfo horasExtra = new ReciboNominaInfo.HorasExtraInfo();
                            // Overtime days are hours divided by 3, rounded up, with a minimum of
                            // 1. Hours are truncated to an integer, and 0 becomes 1. Example: 7.5
                            // hours gives 3 days and 7 hours; 0.5 hours gives 1 day and 1 hour.
                            int dias = (int)Math.Ceiling(Convert.ToDecimal(percepcion["HorasExtra"]) / 3);
                            dias = dias == 0 ? 1 : dias;
                            string tipoHorasExtra = percepcion["TipoHorasExtra"].ToString().Trim();
                            decimal horas = Convert.ToDecimal(percepcion["HorasExtra"]);
                            horas = (Decimal.ToInt32(horas) == 0) ? 1 : Decimal.ToInt32(horas);
                            decimal importe = Convert.ToDecimal(percepcion["ImporteHorasExtra"]);
                            detail.HorasExtra.Add(dias, Decimal.ToInt32(horas), importe);
                        }
                        else if (detail.Tipo == "022" || detail.Tipo == "023" || detail.Tipo == "025")
                        {
                            //Es Separación por indemnización y se agregan sus conceptos especificos
                            if (reciboNomina.Details.FirstOrDefault(r => r.Indemnizacion) == null)
                            {
                                // Types "022", "023" and "025" build the indemnización line from
                                // the same employee's rows with NumConcepto 30001 to 30004. Only
                                // the first such perception does this, because of the
                                // Indemnizacion check above. Nothing is built without a 30001 row.
                                // The 30002 and 30003 rows must each appear once, and a missing
                                // 30004 row gives 0.
                                var aniosServicio = dt.AsEnumerable()
                                   .Where(p => Convert.ToInt32(p["NumConcepto"]) == 30001 && p.Field<string>("NumEmpleado") == numEmpleado);

                                var ultimoSueldo = dt.AsEnumerable()
                                    .Where(p => Convert.ToInt32(p["NumConcepto"]) == 30002 && p.Field<string>("NumEmpleado") == numEmpleado);

                                var ing_acumulable = dt.AsEnumerable()
                                    .Where(p => Convert.ToInt32(p["NumConcepto"]) == 30003 && p.Field<string>("NumEmpleado") == numEmpleado);

                                var ing_noacumulable = dt.AsEnumerable()
                                    .Where(p => Convert.ToInt32(p["NumConcepto"]) == 30004 && p.Field<string>("NumEmpleado") == numEmpleado);

                                if (aniosServicio.Count() > 0)
                                {
                                    ReciboNominaDetail deta_ind = new ReciboNominaDetail();
                                    deta_ind.Indemnizacion = true;
                                    deta_ind.Importe = Convert.ToDecimal(percepcion["Importe"]);

                                    if (aniosServicio.Count() == 0)
                                        throw new BusinessException("No se encontró el concepto de numero de años de servicio");
                                    if (aniosServicio.Count() > 1)
                                        throw new BusinessException("Se han encontrado más de un concepto para los años de servicio");

                                    if (ultimoSueldo.Count() == 0)
                                        throw new BusinessException("No se encontró el concepto último sueldo");
                                    if (ultimoSueldo.Count() > 1)
                                        throw new BusinessException("Se han encontrado más de un concepto para último sueldo");

                                    if (ing_acumulable.Count() == 0)
                                        throw new BusinessException("No se encontró el concepto de ingreso acumulable");
                                    if (ing_acumulable.Count() > 1)
                                        throw new BusinessException("Se han encontrado más de un concepto para ingreso acumulable");

                                    if (ing_noacumulable.Count() > 1)
                                        throw new BusinessException("Se han encontrado más de un concepto para ingreso no acumulable");

                                    deta_ind.NumAniosServicio = Convert.ToInt32(aniosServicio.Single()["Importe"]);
                                    deta_ind.UltimoSueldoMensOrd = Convert.ToDecimal(ultimoSueldo.Single()["Importe"]);
                                    deta_ind.IngresoAcumulable = Convert.ToDecimal(ing_acumulable.Single()["Importe"]);
                                    deta_ind.IngresoNoAcumulable = ing_noacumulable.Count() == 0 ? 0 :
                                      Convert.ToDecimal(ing_noacumulable.Single()["Importe"]);

                                    deta_ind.SetAdded();
                                    reciboNomina.Details.Add(deta_ind);
                                }

                            }
                        }

                        // Reached for every perception that was not skipped. When an indemnización
                        // line was built, it comes before this perception line in Details.
                        detail.SetAdded();
                        reciboNomina.Details.Add(detail);
                    }
                    else if (percepcionAdam.TipoTransaccion == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.OTRO_PAGO)
                    {
                        // The rows were already filtered to PERCEPCION, so only Importe >= 0
                        // decides here. Negative perception rows are handled by LoadDeducciones
                        // instead.
                        if (Convert.ToInt32(percepcion["TipoTransaccion"]) != (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.PERCEPCION
                             || Convert.ToDecimal(percepcion["Importe"]) >= 0)
                        {
                            LoadOtroPago(reciboNomina, percepcionAdam.Codigo, percepcion, nominaAdam);
                        }
                    }
                    else if (percepcion["TipoConcepto"].ToString() == "P" && Convert.ToDecimal(percepcion["Importe"]) > 0)
                    {
                        // GetTipoPerDed runs while this message is built, so an unknown catalog
                        // type raises its own "Tipo no definido" error instead of this one.
                        throw new BusinessException("El concepto de ADAM " + Convert.ToInt32(percepcion["NumConcepto"]) +
                             " es una percepción clasificada como una " + GetTipoPerDed(percepcionAdam.TipoTransaccion));
                    }
                }
            }

            // Groups lines of Tipo "014" that carry an IdIncapacidad by id, type, clave and
            // concepto. Each group is replaced with one line holding summed Gravado and Exento.
            // Example: two matching lines taxed at 100 and 50 become one line taxed at 150.
            var incapacidades = reciboNomina.Details.Where(p => p.Tipo == "014" && p.IdIncapacidad > 0);

            var gincapacidades = incapacidades.GroupBy(p => new { p.IdIncapacidad, p.Tipo, p.Clave, p.Concepto }).Select(inca => new
            {
                IdIncapacidad = inca.Key.IdIncapacidad,
                TipoPercepcion = inca.Key.Tipo,
                Clave = inca.Key.Clave,
                Concepto = inca.Key.Concepto,
                Gravado = inca.Sum(p => p.Gravado),
                Exento = inca.Sum(p => p.Exento)
            });

            if (gincapacidades.Count() > 0)
            {
                foreach (var percepcion in gincapacidades)
                {
                    ReciboNominaDetail detail = new ReciboNominaDetail();
                    detail.IdIncapacidad = percepcion.IdIncapacidad;
                    detail.Tipo = percepcion.TipoPercepcion;
                    detail.Clave = percepcion.Clave;
                    detail.Concepto = percepcion.Concepto;
                    detail.Gravado = percepcion.Gravado;
                    detail.Exento = percepcion.Exento;
                    reciboNomina.Details.RemoveAll(p => p.Tipo == "014" && p.Clave == percepcion.Clave && p.IdIncapacidad > 0);
                    detail.SetAdded();
                    reciboNomina.Details.Add(detail);
                }
            }
        }

        /// <summary>
        /// Handles DEDUCCION rows plus PERCEPCION rows with a negative amount. Each row must match
        /// exactly one catalog concept, and only Acumulable concepts with a non-zero amount are
        /// used. Positive deductions and negative perceptions become deduction lines; other cases
        /// go to LoadOtroPago or raise an error.
        /// </summary>
        public void LoadDeducciones(ReciboNominaInfo reciboNomina, DataTable dt, string numEmpleado, NominaAdamInfo nominaAdam)
        {
            var deducciones = dt.AsEnumerable()
            .Where(d => (Convert.ToInt32(d["TipoTransaccion"]) == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.DEDUCCION && d.Field<string>("NumEmpleado") == numEmpleado)
                || (Convert.ToInt32(d["TipoTransaccion"]) == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.PERCEPCION && d.Field<string>("NumEmpleado") == numEmpleado
                    && Convert.ToDecimal(d["Importe"]) < 0));

            foreach (DataRow deduccion in deducciones)
            {
                var deduccionesAdam = nominaAdam.DataTiposPerDed.AsEnumerable().Where(t =>
                                         (int)t["Concepto"] == Convert.ToInt32(deduccion["NumConcepto"])).Select(t => new
                                         {
                                             IdTipoPerDed = Convert.ToInt32(t["IdTipoPerDed"]),
                                             Concepto = Convert.ToInt32(t["Concepto"]),
                                             Codigo = t["Codigo"].ToString(),
                                             TipoTransaccion = Convert.ToInt32(t["TipoTransaccion"]),
                                             Acumulable = Convert.ToBoolean(t["Acumulable"])
                                         });

                if (deduccionesAdam.Count() == 0)
                    throw new BusinessException("El concepto de ADAM " + Convert.ToInt32(deduccion["NumConcepto"]) +
                        " no se encuentra registrado o relacionado con el concepto del SAT");
                if (deduccionesAdam.Count() > 1)
                    throw new BusinessException("Se encontró mas de una coincidencia en el concepto del SAT para el concepto de adam " +
                        Convert.ToInt32(deduccion["NumConcepto"]));

                var deduccionAdam = deduccionesAdam.Single();

                if (deduccionAdam.Acumulable)
                {
                    decimal importe_ded = Convert.ToDecimal(deduccion["Importe"]);

                    if (importe_ded != 0)
                    {
                        // A negative perception becomes deduction type "004" with a positive
                        // Importe. Example: a perception of -250 yields a "004" line of 250. A
                        // positive deduction keeps its catalog code and amount.
                        if ((deduccionAdam.TipoTransaccion == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.DEDUCCION && Convert.ToDecimal(deduccion["Importe"]) > 0) ||
                                (Convert.ToInt32(deduccion["TipoTransaccion"]) == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.PERCEPCION
                                       && Convert.ToDecimal(deduccion["Importe"]) < 0)) //deducciones que vienen negativas y las considero como percepcion de nomina
                        {
                            ReciboNominaDetail detail = new ReciboNominaDetail();
                            detail.IdDeducccion = deduccionesAdam.Single().IdTipoPerDed;
                            detail.Tipo = (Convert.ToInt32(deduccion["TipoTransaccion"]) == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.PERCEPCION
                                        && Convert.ToDecimal(deduccion["Importe"]) < 0) ? "004"
                                                : deduccionAdam.Codigo;
                            detail.Clave = deduccion["Clave"].ToString().Trim();
                            detail.Concepto = Regex.Match(deduccion["Concepto"].ToString(), @"([A-Z]|[a-z]|[0-9]| |Ñ|ñ|!|&quot;|%|&amp;|&apos;|´|-|:|;|&gt;|=|&lt;|@|_|,|\{|\}|`|~|á|é|í|ó|ú|Á|É|Í|Ó|Ú|ü|Ü){1,100}").Value.Trim();

                            detail.Importe = Convert.ToInt32(deduccion["TipoTransaccion"]) == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.PERCEPCION
                                        && Convert.ToDecimal(deduccion["Importe"]) < 0 ? (Convert.ToDecimal(deduccion["Importe"]) * -1) : Convert.ToDecimal(deduccion["Importe"]);

                            detail.SetAdded();
                            reciboNomina.Details.Add(detail);
                        }
                        else if (deduccionAdam.TipoTransaccion == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.DEDUCCION)
                        {
                            // Reached when a DEDUCCION concept has a negative amount, because the
                            // positive case was taken above. LoadOtroPago then maps it to code
                            // "999". Example: -80 becomes a "999" other payment of 80.
                            LoadOtroPago(reciboNomina, deduccionAdam.Codigo, deduccion, nominaAdam);
                        }
                        else if (deduccionAdam.TipoTransaccion == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.OTRO_PAGO && nominaAdam != null)
                        {
                            LoadOtroPago(reciboNomina, deduccionAdam.Codigo, deduccion, nominaAdam);
                        }
                        else if (deduccion["TipoConcepto"].ToString() == "D" && Convert.ToDecimal(deduccion["Importe"]) != 0)
                        {
                            throw new BusinessException("El concepto de ADAM " + Convert.ToInt32(deduccion["NumConcepto"]) +
                                " es una percepción clasificada como una " + GetTipoPerDed(deduccionAdam.TipoTransaccion));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds an incapacity line for the perception row. The catalog match only supplies
        /// IdIncapacidad. Tipo is TipoIncapacidad formatted to two digits, so 3 becomes "03". Days
        /// and Importe are read from the row, and Gravado and Exento are not set.
        /// </summary>
        private void LoadIncapacidad(ReciboNominaInfo reciboNomina, DataRow incapacidad, NominaAdamInfo nominaAdam)
        {
            var tipoIncapacidadAdam = nominaAdam.DataTiposPerDed.AsEnumerable().Where(t =>
                                       (int)t["Concepto"] == Convert.ToInt32(incapacidad["NumConcepto"])).Select(t => new
                                       {
                                           IdTipoPerDed = Convert.ToInt32(t["IdTipoPerDed"]),
                                           Concepto = Convert.ToInt32(t["Concepto"]),
                                           Codigo = t["Codigo"].ToString()
                                       });

            if (tipoIncapacidadAdam.Count() == 0)
                throw new BusinessException("El concepto de ADAM " + Convert.ToInt32(incapacidad["NumConcepto"]) +
                    " no se encuentra registrado o relacionado con el concepto del SAT");
            if (tipoIncapacidadAdam.Count() > 1)
                throw new BusinessException("Se encontró mas de una coincidencia en el concepto del SAT para el concepto de adam " +
                    Convert.ToInt32(incapacidad["NumConcepto"]));

            ReciboNominaDetail detail = new ReciboNominaDetail();
            detail.IdIncapacidad = tipoIncapacidadAdam.Single().IdTipoPerDed;
            detail.DiasIncapacidad = Convert.ToInt32(incapacidad["DiasIncapacidad"]);
            detail.Tipo = Convert.ToInt32(incapacidad["TipoIncapacidad"].ToString()).ToString("00");
            detail.Importe = Convert.ToDecimal(incapacidad["Importe"].ToString());
            detail.SetAdded();
            reciboNomina.Details.Add(detail);
        }

        /// <summary>
        /// Adds an other-payment line. A negative amount switches the code to "999", fetched from
        /// TipoPerDedService and also looked up in the catalog. Non-negative amounts must find
        /// their code in the catalog. A line is added when the catalog entry is Acumulable or the
        /// "999" entry was found, and the amount is always stored as positive.
        /// </summary>
        public void LoadOtroPago(ReciboNominaInfo reciboNomina, string tipoPerDedCodigo, DataRow dr, NominaAdamInfo nominaAdam)
        {
            var tipoPerDedService = new TipoPerDedService(this.SessionID, this.Connection, this.Transaction);
            TipoPerDedInfo tipoPerDedInfo = null;
            decimal importeConcepto = Convert.ToDecimal(dr["Importe"]);
            if (importeConcepto < 0)
            {
                tipoPerDedInfo = tipoPerDedService.GetByTipoTransaccion("999", (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.OTRO_PAGO);
            }
            var tipoOtroPago = nominaAdam.DataTiposPerDed.AsEnumerable().Where(t =>
                                 t["Codigo"].ToString() == (importeConcepto < 0 ? "999" : tipoPerDedCodigo) &&
                                 (int)t["TipoTransaccion"] == (int)Miratix.Kernel.Server.NOMINA_ADAM_TIPO_TRANSACCION.OTRO_PAGO).Select(t => new
                                 {
                                     IdTipoPerDed = Convert.ToInt32(t["IdTipoPerDed"]),
                                     Concepto = Convert.ToInt32(t["Concepto"]),
                                     Codigo = t["Codigo"].ToString(),
                                     Acumulable = Convert.ToBoolean(t["Acumulable"])
                                 });

            if (tipoOtroPago.Count() == 0 && importeConcepto >= 0)
                throw new BusinessException("El concepto de ADAM " + tipoPerDedCodigo +
                   " no se encuentra registrado o relacionado con el concepto del SAT");

            var otroPago = tipoOtroPago.FirstOrDefault();

            // A negative amount with neither a "999" service entry nor a catalog row adds nothing
            // and raises no error. When the service entry exists, its Identity is preferred over
            // the catalog id.
            if (otroPago?.Acumulable == true || tipoPerDedInfo != null)
            {
                ReciboNominaDetail detail = new ReciboNominaDetail();
                detail.IdOtroPago = tipoPerDedInfo?.Identity ?? otroPago.IdTipoPerDed;
                detail.Tipo = importeConcepto < 0 ? "999" : tipoPerDedCodigo;
                detail.Clave = dr["Clave"].ToString().Trim();
                detail.Concepto = Regex.Match(dr["Concepto"].ToString(), @"([A-Z]|[a-z]|[0-9]| |Ñ|ñ|!|&quot;|%|&amp;|&apos;|´|-|:|;|&gt;|=|&lt;|@|_|,|\{|\}|`|~|á|é|í|ó|ú|Á|É|Í|Ó|Ú|ü|Ü){1,100}").Value.Trim();
                detail.Importe = importeConcepto < 0 ? importeConcepto * -1 : importeConcepto;

                // For companies "35", "31" and "33", a "002" line is dropped here, because
                // LoadSubsidioAlEmpleo creates it. For other companies SubsidioCausado takes the
                // signed amount while Importe holds the absolute value.
                if (detail.Tipo == "002") //Reportar subsidio para el empleo
                {
                    switch (nominaAdam.Nomina.Compania.Trim())
                    {
                        case "35":
                        case "31":
                        case "33":
                            return;
                        default:
                            detail.SubsidioCausado = importeConcepto;
                            break;
                    }

                }
                else if (detail.Tipo == "004")
                {
                    detail.SaldoAFavor = Convert.ToDecimal(dr["SaldoAFavor"]);
                    // Code "004" reports a balance in favour for the year before FechaPago. This
                    // needs FechaPago set first, which GenerarComprobante does before loading
                    // concepts. A missing Remanente column gives 0.
                    detail.Anio = reciboNomina.FechaPago.Year - 1;
                    if (dr.Table.Columns.Contains("Remanente"))
                        detail.RemanenteSalFav = Convert.ToDecimal(dr["Remanente"]);
                    else
                        detail.RemanenteSalFav = 0;
                }
                if (detail.Importe != 0)
                {
                    detail.SetAdded();
                    reciboNomina.Details.Add(detail);
                }
            }
        }

        /// <summary>
        /// Builds one "002" line from the employee's first row with NumConcepto 419 (Importe) and
        /// first row with 529 (SubsidioCausado), using absolute values. The rows are matched by
        /// concept number only, not by transaction type. The catalog must contain an OTRO_PAGO
        /// "002" entry, and the first match is used.
        /// </summary>
        public void LoadSubsidioAlEmpleo(ReciboNominaInfo reciboNomina, DataTable dt, string numEmpleado, NominaAdamInfo nominaAdam, decimal subsidioParaEmpleo = 0)
        {
            
            var subsidioAlEmpleo = dt.AsEnumerable().Where(p => p.Field<string>("NumEmpleado") == numEmpleado && Convert.ToInt32(p["NumConcepto"]) == 419);
            var subsidioAlEmpleoCausado = dt.AsEnumerable().Where(p => p.Field<string>("NumEmpleado") == numEmpleado && Convert.ToInt32(p["NumConcepto"]) == 529);

            DataRow subsidioAdam = subsidioAlEmpleo.FirstOrDefault();
            DataRow subsidioAdamCausado = subsidioAlEmpleoCausado.FirstOrDefault();

            var tipoOtroPago = nominaAdam.DataTiposPerDed.AsEnumerable().Where(t =>
                  t["Codigo"].ToString() == "002" && (int)t["TipoTransaccion"] == (int)NOMINA_ADAM_TIPO_TRANSACCION.OTRO_PAGO).Select(t => new
                  {
                      IdTipoPerDed = Convert.ToInt32(t["IdTipoPerDed"]),
                      Concepto = Convert.ToInt32(t["Concepto"]),
                      Codigo = t["Codigo"].ToString(),
                      Acumulable = Convert.ToBoolean(t["Acumulable"])
                  });

            if (tipoOtroPago.Count() == 0)
                throw new BusinessException("El concepto del SAT 002 no se encuentra registrado o relacionado con el concepto del SAT");

            var otroPago = tipoOtroPago.First();

            if (otroPago.Acumulable)
            {
                ReciboNominaDetail detail = new ReciboNominaDetail();
                detail.Tipo = "002";
                detail.IdOtroPago = tipoOtroPago.FirstOrDefault().IdTipoPerDed;
                decimal importeSubEmp = subsidioAdam == null ? 0 :
                  Convert.ToDecimal(subsidioAdam["Importe"]) < 0 ? Convert.ToDecimal(subsidioAdam["Importe"]) * -1 : Convert.ToDecimal(subsidioAdam["Importe"]);

                decimal importeSubEmpCau = subsidioAdamCausado == null ? 0 :
                    Convert.ToDecimal(subsidioAdamCausado["Importe"]) < 0 ? Convert.ToDecimal(subsidioAdamCausado["Importe"]) * -1 : Convert.ToDecimal(subsidioAdamCausado["Importe"]);

                // Both amounts positive: the clave comes from the 529 row and the concept text is
                // fixed. Example: 419 at -300 and 529 at -450 give Importe 300 and SubsidioCausado
                // 450. If the 419 amount is zero, Importe stays 0 and no line is added even when
                // 529 is positive.
                if (importeSubEmp > 0 && importeSubEmpCau > 0)
                {
                    detail.Clave = subsidioAdamCausado["Clave"].ToString().Trim();
                    detail.Concepto = "Subsidio para el empleo (efectivamente entregado al trabajador).";
                    detail.Importe = importeSubEmp;
                    detail.SubsidioCausado = importeSubEmpCau;
                }
                else if (importeSubEmp > 0)
                {
                    if (subsidioAdam != null)
                    {
                        detail.Clave = subsidioAdam["Clave"].ToString().Trim();
                        detail.Concepto = Regex.Match(subsidioAdam["Concepto"].ToString(), @"([A-Z]|[a-z]|[0-9]| |Ñ|ñ|!|&quot;|%|&amp;|&apos;|´|-|:|;|&gt;|=|&lt;|@|_|,|\{|\}|`|~|á|é|í|ó|ú|Á|É|Í|Ó|Ú|ü|Ü){1,100}").Value.Trim();
                        detail.Importe = importeSubEmp;
                        detail.SubsidioCausado = importeSubEmp;
                    }
                }
                if (detail.Importe != 0)
                {
                    detail.SetAdded();
                    reciboNomina.Details.Add(detail);
                }
            }
        }

        /// <summary>
        /// Turns a catalog TipoTransaccion into the label used in classification errors. Only
        /// values 1 to 4 have a label; any other value throws.
        /// </summary>
        public String GetTipoPerDed(int idTipoPerDed)
        {
            switch (idTipoPerDed)
            {
                case 1:
                    return "Percepciones";
                case 2:
                    return "Deducciones";
                case 3:
                    return "Otros Pagos";
                case 4:
                    return "Incapacidades";
                default:
                    throw new BusinessException("Tipo no definido");
            }
        }

        /// <summary>
        /// Maps the function's rows to objects. No row returns null. More than one row makes
        /// SingleOrDefault throw, and that error is wrapped.
        /// </summary>
        public ReciboNominaAdamEmpleado GetReciboNominaAdamEmpleado(string compania, string claseNomina, string tipoNomina, int anio, int periodo, string numTrabajador, int numeroLiquidacion)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxRecibosNominasAdamEmpleadosSEL", this.Connection, this.Transaction);
                function.Parameters.Add("@Compania", DbType.String).Value = compania;
                function.Parameters.Add("@ClaseNomina", DbType.String).Value = claseNomina;
                function.Parameters.Add("@TipoNomina", DbType.String).Value = tipoNomina;
                function.Parameters.Add("@Anio", DbType.Int32).Value = anio;
                function.Parameters.Add("@Periodo", DbType.Int32).Value = periodo;
                function.Parameters.Add("@NumTrabajador", DbType.String).Value = numTrabajador;
                function.Parameters.Add("@NumeroLiquidacion", DbType.Int32).Value = numeroLiquidacion;

                DataTable dt = function.GetTable();

                return dt.ToList<ReciboNominaAdamEmpleado>().SingleOrDefault();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar le recbio de nomina de amda del empleado", ex);
            }
        }

        /// <summary>
        /// Records in the employee payroll table which document (Identity and FechaSys) covers the
        /// given payroll key. Update calls it after base.Update, so the values come from the saved
        /// document.
        /// </summary>
        public void UpdateNominaAdamEmpleado(ReciboNominaAdamInfo nominaAdam)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("RH", "RecibosNominasAdamEmpleadosUPD", this.Connection, this.Transaction);
                sp.Parameters.Add("@Compania", DbType.String).Value = nominaAdam.Compania;
                sp.Parameters.Add("@ClaseNomina", DbType.String).Value = nominaAdam.ClaseNomina;
                sp.Parameters.Add("@TipoNomina", DbType.String).Value = nominaAdam.TipoNomina;
                sp.Parameters.Add("@Anio", DbType.Int32).Value = nominaAdam.Anio;
                sp.Parameters.Add("@Periodo", DbType.Int32).Value = nominaAdam.Periodo;
                sp.Parameters.Add("@NumTrabajador", DbType.String).Value = nominaAdam.NumTrabajador;
                sp.Parameters.Add("@NumeroLiquidacion", DbType.Int32).Value = nominaAdam.NumeroLiquidacion;
                sp.Parameters.Add("@IdReciboNominaAdam", DbType.String).Value = nominaAdam.Identity;
                sp.Parameters.Add("@FechaReciboNominaAdam", DbType.DateTime).Value = nominaAdam.FechaSys;
                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el recibo de nomina del trabajador " + nominaAdam.NumTrabajador, ex);
            }
        }

        /// <summary>
        /// The stored procedure is built without this.Transaction, so this update runs on the
        /// connection outside the service's transaction. The Error flag is true for any error other
        /// than the empty string; a null error also sets it.
        /// </summary>
        public void UpdateTimbrado(string idReciboNominaAdam, bool timbrado, string error)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("RH", "RecibosNominasAdamTimbradoUPD", this.Connection);
                sp.Parameters.Add("@ID", DbType.String).Value = idReciboNominaAdam;
                sp.Parameters.Add("@Timbrado", DbType.Boolean).Value = timbrado;
                sp.Parameters.Add("@Error", DbType.Boolean).Value = error != string.Empty;
                sp.Parameters.Add("@ErrorTimbrado", DbType.String).Value = error;
                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el estado de timbrado del recibo de nomina adam " + idReciboNominaAdam, ex);
            }
        }

        /// <summary>
        /// Sends each linked receipt through ReciboNominaService.EnviarRecibo, in detail order. The
        /// first failure stops the loop, and receipts already sent are not undone here.
        /// </summary>
        public void EnviarRecibo(string idReciboNominaAdam)
        {
            try
            {
                ReciboNominaAdamService reciboNominaAdamService = new ReciboNominaAdamService(this.SessionID, this.Connection, this.Transaction);
                ReciboNominaAdamInfo reciboNominaAdam = reciboNominaAdamService.GetDetail(idReciboNominaAdam);

                foreach (ReciboNominaAdamDetail item in reciboNominaAdam.Details)
                {
                    ReciboNominaService reciboNominaService = new ReciboNominaService(this.SessionID, this.Connection, this.Transaction);
                    reciboNominaService.EnviarRecibo(item.IdReciboNomina);
                };
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al enviar el comprobante fiscal por correo electrónico.", ex);
            }
        }

        /// <summary>
        /// Lists the documents of one payroll period. DownloadRecibo reads the IdReciboNominaAdam,
        /// RFCReceptor, Serie and Folio columns from these rows.
        /// </summary>
        public DataTable GetRecibosAdamEmpleadoByNomina(string compania, string claseNomina, string tipoNomina, int anio, int periodo)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxRecibosNominasAdamEmpleadosByNomina", this.Connection, this.Transaction);
                function.Parameters.Add("@Compania", DbType.String).Value = compania;
                function.Parameters.Add("@ClaseNomina", DbType.String).Value = claseNomina;
                function.Parameters.Add("@TipoNomina", DbType.String).Value = tipoNomina;
                function.Parameters.Add("@Anio", DbType.Int32).Value = anio;
                function.Parameters.Add("@Periodo", DbType.Int32).Value = periodo;

                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar los recibos de empleados por nómina", ex);
            }
        }

        /// <summary>
        /// Funcion que genera un zip con el PDF y el XML de cada recibo (RFCReceptor_SerieFolio) y regresa el nombre del archivo zip
        /// </summary>
        /// <param name="compania"></param>
        /// <param name="claseNomina"></param>
        /// <param name="tipoNomina"></param>
        /// <param name="anio"></param>
        /// <param name="periodo"></param>
        /// <returns></returns>
        public string DownloadRecibo(string compania, string claseNomina, string tipoNomina, int anio, int periodo)
        {
            // Writes files into a new GUID-named folder under FileServerPath/pdf/recibo, zips that
            // folder next to it, and deletes the folder. Example: RFCReceptor "ABC", Serie "A" and
            // Folio "15" give ABC_A15.pdf and ABC_A15.xml. The returned name is relative to the
            // pdf/recibo folder.
            string path;
            DataTable dtReciboNominaAdam = GetRecibosAdamEmpleadoByNomina(compania, claseNomina, tipoNomina, anio, periodo);
            if (dtReciboNominaAdam.Rows.Count > 0)
            {
                string guid = Guid.NewGuid().ToString();
                path = Path.Combine(FileServerPath, "pdf", "recibo", guid);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                foreach (DataRow dataRow in dtReciboNominaAdam.Rows)
                {
                    ReciboNominaAdamService reciboNominaAdamService = new ReciboNominaAdamService(this.SessionID, this.Connection, this.Transaction);
                    ReciboNominaAdamInfo reciboNominaAdam = reciboNominaAdamService.GetDetail(dataRow["IdReciboNominaAdam"].ToString());
                    foreach (ReciboNominaAdamDetail item in reciboNominaAdam.Details)
                    {
                        ReciboNominaService reciboNominaService = new ReciboNominaService(this.SessionID, this.Connection, this.Transaction);
                        Byte[] bytes = reciboNominaService.GenerarPDF(item.IdReciboNomina);
                        using (FileStream fs = new FileStream(Path.Combine(path, dataRow["RFCReceptor"].ToString() + "_" + dataRow["Serie"].ToString() + dataRow["Folio"].ToString() + ".pdf"), FileMode.Create, FileAccess.Write))
                        {
                            fs.Write(bytes, 0, bytes.Length);
                        }
                        string xml = reciboNominaService.GetXmlRecibo(item.IdReciboNomina);
                        File.WriteAllText(Path.Combine(path, dataRow["RFCReceptor"].ToString() + "_" + dataRow["Serie"].ToString() + dataRow["Folio"].ToString() + ".xml"), xml);
                    }
                };
                ZipFile.CreateFromDirectory(path, path + ".zip");
                Directory.Delete(path, true);
                // Housekeeping runs on every download: any file in pdf/recibo created before today
                // is deleted, which includes zips produced on earlier days. The zip just created
                // is kept.
                var files = Directory.GetFiles(Path.Combine(FileServerPath, "pdf", "recibo"));
                foreach (var item in files)
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(item);
                    if (fileInfo.CreationTime.Date < DateTime.Now.Date)
                    {
                        fileInfo.Delete();
                    }
                }
                return guid + ".zip";
            }
            else
                throw new BusinessException("No se encontraron recibos");
        }

        /// <summary>
        /// Returns the comprobantes listed for one employee and date. Errors are wrapped.
        /// </summary>
        public DataTable LoadComprobanteEmpleado(string numEmpleado, DateTime fecha)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxComprobantesEmpleadoLST", this.Connection, this.Transaction);
                function.Parameters.Add("@NumEmpleado", DbType.String).Value = numEmpleado;
                function.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar los recibos del empleado", ex);
            }
        }

        /// <summary>
        /// Stamps each linked receipt in detail order by reloading it and calling TimbrarRecibo.
        /// The first failure stops the rest, and receipts already stamped are not reverted here.
        /// </summary>
        public void TimbrarReciboNominaAdam(string idReciboNominaAdam)
        {
            try
            {
                ReciboNominaAdamService reciboNominaAdamService = new
                    ReciboNominaAdamService(this.SessionID, this.Connection, this.Transaction);
                ReciboNominaAdamInfo reciboNominaAdam = reciboNominaAdamService.GetDetail(idReciboNominaAdam);
                reciboNominaAdam.Details.ForEach(item =>
                {
                    ReciboNominaService reciboNominaService = new
                        ReciboNominaService(this.SessionID, this.Connection, this.Transaction);
                    ReciboNominaInfo reciboNomina = reciboNominaService.GetDetail(item.IdReciboNomina);
                    reciboNominaService.TimbrarRecibo(reciboNomina);
                });
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al timbrar el recibo de nomina adam " + idReciboNominaAdam, ex);
            }
        }

        /// <summary>
        /// First reverses every linked receipt through CancelarFacturarRecibo, then cancels the
        /// ADAM document itself. GenerarComprobante calls this when replacing a receipt by
        /// substitution.
        /// </summary>
        public void CancelarReciboNominaAdam(string idReciboNominaAdam)
        {
            try
            {
                ReciboNominaAdamService reciboNominaAdamService = new
                    ReciboNominaAdamService(this.SessionID, this.Connection, this.Transaction);
                ReciboNominaAdamInfo reciboNominaAdam = reciboNominaAdamService.GetDetail(idReciboNominaAdam);
                CancelarFacturarRecibo(reciboNominaAdam);
                CancelDocument(reciboNominaAdam);

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al timbrar el recibo de nomina adam " + idReciboNominaAdam, ex);
            }
        }

        /// <summary>
        /// periodo is the periodicity description from the header row, not a period number. The
        /// scalar is unboxed as decimal, so a NULL result fails and is wrapped.
        /// </summary>
        public decimal GetSubsidioTabla(string periodo, decimal importeGravado)
        {
            try
            {
                FunctionSQL functionSQL = new FunctionSQL("RH", "fxSubsidioAlEmpleo", this.Connection, this.Transaction);
                functionSQL.Parameters.Add("@Periodo", DbType.String).Value = periodo;
                functionSQL.Parameters.Add("@Gravado", DbType.Decimal).Value = importeGravado;
                return (decimal)functionSQL.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el subsidio tabla", ex);
            }
        }
        /// <summary>
        /// Runs when the FACTURAR_RECIBO activity is applied: each linked receipt is activated and
        /// then invoiced, in detail order.
        /// </summary>
        public void FacturarRecibo(ReciboNominaAdamInfo reciboNominaAdam)
        {
            try
            {
                reciboNominaAdam.Details.ForEach(item =>
                {
                    ReciboNominaService reciboNominaService = new
                        ReciboNominaService(this.SessionID, this.Connection, this.Transaction);
                    ReciboNominaInfo reciboNomina = reciboNominaService.GetDetail(item.IdReciboNomina);
                    reciboNominaService.Activate(reciboNomina.Identity);
                    reciboNominaService.Facturar(reciboNomina);
                });
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error en la actividad Aplicar recibo nomina adam", ex);
            }
        }

        /// <summary>
        /// Undoes FacturarRecibo for each linked receipt in reverse order: cancel stamping, cancel
        /// invoicing, then deactivate.
        /// </summary>
        public void CancelarFacturarRecibo(ReciboNominaAdamInfo reciboNominaAdam)
        {
            try
            {
                reciboNominaAdam.Details.ForEach(item =>
                {
                    ReciboNominaService reciboNominaService = new
                        ReciboNominaService(this.SessionID, this.Connection, this.Transaction);
                    ReciboNominaInfo reciboNomina = reciboNominaService.GetDetail(item.IdReciboNomina);
                    reciboNominaService.CancelarTimbrarRecibo(reciboNomina);
                    reciboNominaService.CancelarFacturar(reciboNomina);
                    reciboNominaService.Deactivate(item.IdReciboNomina);
                });
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cancelar la actividad Aplicar recibo nomina adam", ex);
            }
        }

        #endregion

        #region "Generic Methods"

        /// <summary>
        /// The base receives the schema, header and detail tables, a key and the identity column.
        /// The connection and transaction stored here are handed to every service this class
        /// creates.
        /// </summary>
        public ReciboNominaAdamService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH",
                "RecibosNominasAdam", "RecibosNominasAdamDet", "RH_RECIBOS_NOMINA_ADAM", "IdReciboNominaAdam", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Shorter constructors pass null for the transaction, or for both connection and
        /// transaction. The internal one also uses Guid.Empty as the session.
        /// </summary>
        public ReciboNominaAdamService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public ReciboNominaAdamService(Guid sessionID) : this(sessionID, null) { }
        internal ReciboNominaAdamService() : this(Guid.Empty) { }

        public override ReciboNominaAdamInfo Create()
        {
            return new ReciboNominaAdamInfo();
        }

        /// <summary>
        /// base.GetDetail loads the header into DocInfo, and the extra columns are copied from
        /// there. The direct casts require exact column types. A NULL FechaLiquidacion leaves the
        /// default value, which Update later writes back as NULL.
        /// </summary>
        public override ReciboNominaAdamInfo GetDetail(string documentId)
        {
            ReciboNominaAdamInfo info = base.GetDetail(documentId);

            info.FechaAfectacion = (DateTimeOffset)this.DocInfo["FechaAfectacion"];
            info.NumTrabajador = this.DocInfo["NumTrabajador"].ToString();
            info.Trabajador = this.DocInfo["Trabajador"].ToString();
            info.ClaseNomina = this.DocInfo["ClaseNomina"].ToString();
            info.TipoNomina = this.DocInfo["TipoNomina"].ToString();
            info.Anio = (int)this.DocInfo["Anio"];
            info.Periodo = (int)this.DocInfo["Periodo"];
            info.Compania = this.DocInfo["Compania"].ToString();
            info.NumeroLiquidacion = (int)this.DocInfo["NumeroLiquidacion"];
            if (this.DocInfo["FechaLiquidacion"] != DBNull.Value)
                info.FechaLiquidacion = (DateTime)this.DocInfo["FechaLiquidacion"];
            info.TipoRecibo = this.DocInfo["TipoRecibo"].ToString();
            info.Timbrado = (Boolean)this.DocInfo["Timbrado"];
            info.Error = (Boolean)this.DocInfo["Error"];
            info.ErrorTimbrado = this.DocInfo["ErrorTimbrado"].ToString();

            return info;
        }

        /// <summary>
        /// The extra columns are added to SPUpdate before base.Update, so they are sent with the
        /// base parameters. Dates before year 1900, such as the default DateTime, are stored as
        /// NULL. The employee link is then refreshed from the saved document.
        /// </summary>
        public override ReciboNominaAdamInfo Update(ReciboNominaAdamInfo reciboNominaAdam)
        {
            this.SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = reciboNominaAdam.FechaAfectacion;
            this.SPUpdate.Parameters.Add("@NumTrabajador", DbType.String).Value = reciboNominaAdam.NumTrabajador;
            this.SPUpdate.Parameters.Add("@Trabajador", DbType.String).Value = reciboNominaAdam.Trabajador;
            this.SPUpdate.Parameters.Add("@ClaseNomina", DbType.String).Value = reciboNominaAdam.ClaseNomina;
            this.SPUpdate.Parameters.Add("@TipoNomina", DbType.String).Value = reciboNominaAdam.TipoNomina;
            this.SPUpdate.Parameters.Add("@Anio", DbType.Int32).Value = reciboNominaAdam.Anio;
            this.SPUpdate.Parameters.Add("@Periodo", DbType.Int32).Value = reciboNominaAdam.Periodo;
            this.SPUpdate.Parameters.Add("@Compania", DbType.String).Value = reciboNominaAdam.Compania;
            this.SPUpdate.Parameters.Add("@NumeroLiquidacion", DbType.Int32).Value = reciboNominaAdam.NumeroLiquidacion;

            if (reciboNominaAdam.FechaLiquidacion.Year < 1900)
                this.SPUpdate.Parameters.Add("@FechaLiquidacion", DbType.DateTime).Value = DBNull.Value;
            else
                this.SPUpdate.Parameters.Add("@FechaLiquidacion", DbType.DateTime).Value = reciboNominaAdam.FechaLiquidacion;

            this.SPUpdate.Parameters.Add("@TipoRecibo", DbType.String).Value = reciboNominaAdam.TipoRecibo;

            ReciboNominaAdamInfo currentReciboNominaAdam = base.Update(reciboNominaAdam);
            UpdateNominaAdamEmpleado(currentReciboNominaAdam);

            return currentReciboNominaAdam;
        }

        /// <summary>
        /// Saves one detail row. ID is InputOutput, so the procedure can return a new id. FechaSys
        /// is taken from the header document.
        /// </summary>
        protected override void UpdateDetail(ReciboNominaAdamInfo document, ReciboNominaAdamDetail docDetail)
        {
            StoredProcedure sp = new StoredProcedure("RH", "RecibosNominasAdamDetUPD", this.Connection, this.Transaction);
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            sp.Parameters.Add("@IdReciboNominaAdam", DbType.String).Value = document.Identity;
            sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            sp.Parameters.Add("@IdReciboNomina", DbType.String).Value = docDetail.IdReciboNomina;
            sp.Parameters.Add("@FechaReciboNomina", DbType.DateTime).Value = docDetail.FechaReciboNomina;
            sp.Execute();
        }

        /// <summary>
        /// Only the FACTURAR_RECIBO activity has an effect; any other tag is ignored.
        /// </summary>
        protected override void ApplyActivity(ReciboNominaAdamInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "FACTURAR_RECIBO")
            {
                FacturarRecibo(document);
            }
        }

        /// <summary>
        /// Mirrors ApplyActivity: cancelling FACTURAR_RECIBO reverses invoicing and stamping of
        /// every linked receipt.
        /// </summary>
        protected override void CancelActivity(ReciboNominaAdamInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "FACTURAR_RECIBO")
            {
                CancelarFacturarRecibo(document);
            }
        }

        public override ReciboNominaAdamDetail CreateDetail()
        {
            return new ReciboNominaAdamDetail();
        }

        /// <summary>
        /// A document with the same employee, company, class, type, year, period and settlement
        /// number is rejected before base validation runs.
        /// </summary>
        protected override bool ValidateInfo(ReciboNominaAdamInfo document)
        {
            if (ExisteRecibo(document.NumTrabajador, document.Compania, document.ClaseNomina, document.TipoNomina, document.Anio, document.Periodo, document.NumeroLiquidacion))
                throw new BusinessException($"El recibo de nómina del trabajador {document.NumTrabajador} ya existe");
            return base.ValidateInfo(document);
        }

        public override int GetTotalRecords(int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection cond = new SearchConditionCollection();
            SearchManager.SearchParameterCollection param = new SearchManager.SearchParameterCollection();
            SearchManager search = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            search.UseLocalCache = false;
            param.Add("@IdUsuario", System.Data.DbType.Int32).Value = this.Session.User.Identity;
            param.Add("@IdSucursal", System.Data.DbType.Int32).Value = idBranch;
            LoadConditions(conditions, param);
            if (ValidaCondiciones(conditions))
            {
                return search.GetTotalRecords("RH.fxRecibosNominasAdamByFechaLstSitioNominas", param, idBranch, cond);

            }
            else
            {
                return search.GetTotalRecords("RH.fxRecibosNominasAdamByFechaLST", param, idBranch, cond);
            }


        }

        /// <summary>
        /// Uses the same parameters and the same function choice as GetTotalRecords and Search, so
        /// page counts match the rows returned.
        /// </summary>
        public override int GetNumberOfPages(int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection cond = new SearchConditionCollection();
            SearchManager.SearchParameterCollection param = new SearchManager.SearchParameterCollection();
            SearchManager search = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            search.UseLocalCache = false;
            param.Add("@IdUsuario", System.Data.DbType.Int32).Value = this.Session.User.Identity;
            param.Add("@IdSucursal", System.Data.DbType.Int32).Value = idBranch;
            LoadConditions(conditions, param);
            if (ValidaCondiciones(conditions))
            {
                return search.GetNumberOfPages("RH.fxRecibosNominasAdamByFechaLstSitioNominas", param, idBranch, cond);
            }
            else
            {
                return search.GetNumberOfPages("RH.fxRecibosNominasAdamByFechaLST", param, idBranch, cond);
            }
        }

        /// <summary>
        /// A sitio equality condition selects the site variant of the list function; otherwise the
        /// general date list is used. Paging and sorting are passed through unchanged.
        /// </summary>
        public override DataTable Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {

            SearchConditionCollection cond = new SearchConditionCollection();
            SearchManager.SearchParameterCollection param = new SearchManager.SearchParameterCollection();
            SearchManager search = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            search.UseLocalCache = false;
            param.Add("@IdUsuario", System.Data.DbType.Int32).Value = this.Session.User.Identity;
            param.Add("@IdSucursal", System.Data.DbType.Int32).Value = idBranch;
            LoadConditions(conditions, param);

            if (ValidaCondiciones(conditions))
            {
                return search.Search("RH.fxRecibosNominasAdamByFechaLstSitioNominas", param, idBranch, cond, sortOrder, page, pageSize);
            }
            else
            {
                return search.Search("RH.fxRecibosNominasAdamByFechaLST", param, idBranch, cond, sortOrder, page, pageSize);
            }
        }

        /// <summary>
        /// Returns true when any condition has field "sitio" with operator Igual. A null collection
        /// or any exception during the scan returns false.
        /// </summary>
        private bool ValidaCondiciones(SearchConditionCollection conditions)
        {
            bool r = false;
            try
            {
                if (conditions != null)
                {
                    foreach (SearchCondition cond in conditions)
                    {
                        if (cond.Field == "sitio" && cond.Operator == ConditionOperator.Igual)
                        {
                            r = true;
                        }
                    }
                }
                else
                {
                    return r;
                }
            }
            catch (Exception)
            {
                return r;
            }
            return r;
        }

        private void LoadConditions(SearchConditionCollection conditions, SearchManager.SearchParameterCollection parameters)
        {
            List<SearchCondition> removeCond = new List<SearchCondition>();

            if (conditions != null)
            {
                foreach (SearchCondition cond in conditions)
                {
                    if (cond.Field == "fechaCreacion" && cond.Operator == ConditionOperator.MayorIgual)
                    {
                        DateTime fecha = (DateTime)cond.Value;
                        parameters.Add("@FechaIni", DbType.DateTime).Value = fecha.Date;
                    }
                    else if (cond.Field == "fechaCreacion" && cond.Operator == ConditionOperator.MenorIgual)
                    {
                        DateTime fecha = (DateTime)cond.Value;
                        parameters.Add("@FechaFin", DbType.DateTime).Value = fecha.Date;
                    }
                }
                foreach (SearchCondition cond in removeCond)
                {
                    conditions.Remove(cond);
                }
            }
        }
        #endregion
    }
}
