/*
 * Reads, saves and prints settlement records, and gathers the figures that fill them. GetDetail
 * and Update move the record's fields between ItemInfo and SPUpdate column by column and hand off
 * to the base catalog service. The concept lines are kept in a separate table, with one section
 * tag per list. The other public methods each run one SQL function or report on the Connection and
 * Transaction fixed by the constructor, and either write the results onto a CedulaFiniquitoInfo or
 * return them. Several of these methods read cedula.Empleado and FechaBaja, so those must be set
 * first. Failures surface as BusinessException, and a message raised inside a method is passed on
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Reports;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Cédulas de finiquito ("RH"/"CedulasFiniquitos"). La fachada crea una instancia sobre la base
    /// principal y otra sobre la base ADAM de la compañía (o sobre "LorlerelEsp" para el adeudo):
    /// cada consulta corre en la conexión con la que se construyó el servicio. Las funciones de la
    /// base ADAM están en su esquema dbo; las de la base principal en RH.
    /// </summary>
    public class CedulaFiniquitoService : CatalogService<CedulaFiniquitoInfo>
    {
        #region Constructores
        /// <summary>
        /// Every stored procedure and SQL function in this class is built on the Connection and
        /// Transaction set here. Which database a call reaches, and whether its writes commit with
        /// the caller's work, depends on what was passed to this constructor.
        /// </summary>
        public CedulaFiniquitoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("RH", "CedulasFiniquitos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Passes a null transaction, so the queries run on the connection without one.
        /// </summary>
        public CedulaFiniquitoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        public CedulaFiniquitoService(Guid sessionID)
            : this(sessionID, null)
        { }

        internal CedulaFiniquitoService()
            : this(Guid.Empty)
        { }
        #endregion

        public override CedulaFiniquitoInfo Create()
        {
            return new CedulaFiniquitoInfo();
        }

        /// <summary>
        /// Lee el empleado (su identificador), los datos e importes de la cédula y sus renglones de concepto que guarda Update.
        /// </summary>
        public override void GetDetail(int idCedulaFiniquito, CedulaFiniquitoInfo cedula, bool checkStatus)
        {
            // The base call has to come first, because every line after it reads ItemInfo as that
            // load left it for this identity.
            base.GetDetail(idCedulaFiniquito, cedula, checkStatus);
            // String columns go through ToString, so a NULL there becomes an empty string. The
            // other columns, apart from the four dates, are cast directly, and a NULL in any of
            // them throws InvalidCastException.
            cedula.IdEmpleado = (int)ItemInfo["IdEmpleado"];
            cedula.Departamento = ItemInfo["Departamento"].ToString();
            cedula.Bodega = ItemInfo["Bodega"].ToString();
            cedula.Puesto = ItemInfo["Puesto"].ToString();
            cedula.Sindicalizado = (bool)ItemInfo["Sindicalizado"];
            cedula.IdRescicionLaboral = (int)ItemInfo["IdRescicionLaboral"];
            // A NULL date leaves the property at whatever it already held. On a freshly created
            // info that is DateTime.MinValue, which Fecha turns back into NULL on the next Update,
            // so a missing date survives a load-and-save round trip.
            if (ItemInfo["FechaAntiguedad"] != DBNull.Value)
                cedula.FechaAntiguedad = (DateTime)ItemInfo["FechaAntiguedad"];
            if (ItemInfo["UltimoDiaLaborado"] != DBNull.Value)
                cedula.UltimoDiaLaborado = (DateTime)ItemInfo["UltimoDiaLaborado"];
            if (ItemInfo["FechaBaja"] != DBNull.Value)
                cedula.FechaBaja = (DateTime)ItemInfo["FechaBaja"];
            if (ItemInfo["FechaUltimoAguinaldo"] != DBNull.Value)
                cedula.FechaUltimoAguinaldo = (DateTime)ItemInfo["FechaUltimoAguinaldo"];
            cedula.DiasAguinaldoContrato = (int)ItemInfo["DiasAguinaldoContrato"];
            cedula.DisfrutePrevioAguinaldo = (bool)ItemInfo["DisfrutePrevioAguinaldo"];
            cedula.PrimaVacacionalPendiente = (bool)ItemInfo["PrimaVacacionalPendiente"];
            cedula.PirmaVacExentaPagada = (decimal)ItemInfo["PirmaVacExentaPagada"];
            cedula.PorcentajePrimaVacacional = (decimal)ItemInfo["PorcentajePrimaVacacional"];
            cedula.DiasVacacionesPendiente = (decimal)ItemInfo["DiasVacacionesPendiente"];
            cedula.DiasVacacionesGeneradas = (decimal)ItemInfo["DiasVacacionesGeneradas"];
            cedula.TotalDiasVacaciones = (decimal)ItemInfo["TotalDiasVacaciones"];
            cedula.PorcentajePrimaAntiguedad = (decimal)ItemInfo["PorcentajePrimaAntiguedad"];
            cedula.PorcentajeVeinteDiasAnio = (decimal)ItemInfo["PorcentajeVeinteDiasAnio"];
            cedula.SueldoDiario = (decimal)ItemInfo["SueldoDiario"];
            cedula.SueldoPromedio = (decimal)ItemInfo["SueldoPromedio"];
            cedula.SueldoDiarioIntegrado = (decimal)ItemInfo["SueldoDiarioIntegrado"];
            cedula.Ausentismo = (decimal)ItemInfo["Ausentismo"];
            cedula.SueldoDias = (decimal)ItemInfo["SueldoDias"];
            cedula.SueldoImporte = (decimal)ItemInfo["SueldoImporte"];
            cedula.Comisiones = (decimal)ItemInfo["Comisiones"];
            cedula.Incentivos = (decimal)ItemInfo["Incentivos"];
            cedula.HorasExtraImporte = (decimal)ItemInfo["HorasExtraImporte"];
            cedula.PrimaVacacionalPendienteEntrega = (decimal)ItemInfo["PrimaVacacionalPendienteEntrega"];
            cedula.PrimaDominicalNumDomingos = (decimal)ItemInfo["PrimaDominicalNumDomingos"];
            cedula.PrimaDominicalImporte = (decimal)ItemInfo["PrimaDominicalImporte"];
            cedula.RepartoUtilidades = (decimal)ItemInfo["RepartoUtilidades"];
            cedula.DiasNegociadoIndemnizacion = (decimal)ItemInfo["DiasNegociadoIndemnizacion"];
            cedula.IndemnnizacionAdicional = (decimal)ItemInfo["IndemnnizacionAdicional"];
            cedula.Otros = (decimal)ItemInfo["Otros"];
            cedula.SalarioMinimoZona = (decimal)ItemInfo["SalarioMinimoZona"];
            cedula.UMA = (decimal)ItemInfo["UMA"];
            cedula.IdStatus = (int)ItemInfo["IdStatus"];
            cedula.ClaseNomina = ItemInfo["ClaseNomina"].ToString();
            cedula.AguinaldoSindicato = (int)ItemInfo["AguinaldoSindicato"];
            cedula.LimiteAguinaldoSindicato = (int)ItemInfo["LimiteAguinaldoSindicato"];
            cedula.SueldoIntegradoRedondeado = (decimal)ItemInfo["SueldoIntegradoRedondeado"];
            cedula.Infonavit = (decimal)ItemInfo["Infonavit"];
            cedula.Fonacot = (decimal)ItemInfo["Fonacot"];
            cedula.PeriodoPago = (int)ItemInfo["PeriodoPago"];
            cedula.Adeudo = (decimal)ItemInfo["Adeudo"];
            cedula.Autoriza = ItemInfo["Autoriza"].ToString();
            cedula.InfonavitOrFonacot = (bool)ItemInfo["InfonavitOrFonacot"];
            cedula.PrimaVacacionalExento = (decimal)ItemInfo["PrimaVacacionalExento"];
            // Replaces the four concept lists with what is stored for this cédula, discarding
            // anything appended to them before this call.
            LoadConceptosCedula(cedula);
        }

        /// <summary>
        /// Guarda con la cédula el empleado y los datos e importes que calcula LoadIngresoInformacion y
        /// captura el usuario; la cédula impresa los lee por su identificador.
        /// </summary>
        public override CedulaFiniquitoInfo Update(CedulaFiniquitoInfo cedula)
        {
            // The parameter names match the columns GetDetail reads, so a field added to one
            // method needs the same name in the other. Every parameter is attached before
            // base.Update is called.
            SPUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = cedula.IdEmpleado;
            SPUpdate.Parameters.Add("@Departamento", DbType.String).Value = cedula.Departamento;
            SPUpdate.Parameters.Add("@Bodega", DbType.String).Value = cedula.Bodega;
            SPUpdate.Parameters.Add("@Puesto", DbType.String).Value = cedula.Puesto;
            SPUpdate.Parameters.Add("@Sindicalizado", DbType.Boolean).Value = cedula.Sindicalizado;
            SPUpdate.Parameters.Add("@IdRescicionLaboral", DbType.Int32).Value = cedula.IdRescicionLaboral;
            // Only the dates go through Fecha. The numeric and boolean fields are sent as they
            // are, so zero and false are stored as values, not as NULL.
            SPUpdate.Parameters.Add("@FechaAntiguedad", DbType.DateTime).Value = Fecha(cedula.FechaAntiguedad);
            SPUpdate.Parameters.Add("@UltimoDiaLaborado", DbType.DateTime).Value = Fecha(cedula.UltimoDiaLaborado);
            SPUpdate.Parameters.Add("@FechaBaja", DbType.DateTime).Value = Fecha(cedula.FechaBaja);
            SPUpdate.Parameters.Add("@FechaUltimoAguinaldo", DbType.DateTime).Value = Fecha(cedula.FechaUltimoAguinaldo);
            SPUpdate.Parameters.Add("@DiasAguinaldoContrato", DbType.Int32).Value = cedula.DiasAguinaldoContrato;
            SPUpdate.Parameters.Add("@DisfrutePrevioAguinaldo", DbType.Boolean).Value = cedula.DisfrutePrevioAguinaldo;
            SPUpdate.Parameters.Add("@PrimaVacacionalPendiente", DbType.Boolean).Value = cedula.PrimaVacacionalPendiente;
            SPUpdate.Parameters.Add("@PirmaVacExentaPagada", DbType.Decimal).Value = cedula.PirmaVacExentaPagada;
            SPUpdate.Parameters.Add("@PorcentajePrimaVacacional", DbType.Decimal).Value = cedula.PorcentajePrimaVacacional;
            SPUpdate.Parameters.Add("@DiasVacacionesPendiente", DbType.Decimal).Value = cedula.DiasVacacionesPendiente;
            SPUpdate.Parameters.Add("@DiasVacacionesGeneradas", DbType.Decimal).Value = cedula.DiasVacacionesGeneradas;
            SPUpdate.Parameters.Add("@TotalDiasVacaciones", DbType.Decimal).Value = cedula.TotalDiasVacaciones;
            SPUpdate.Parameters.Add("@PorcentajePrimaAntiguedad", DbType.Decimal).Value = cedula.PorcentajePrimaAntiguedad;
            SPUpdate.Parameters.Add("@PorcentajeVeinteDiasAnio", DbType.Decimal).Value = cedula.PorcentajeVeinteDiasAnio;
            SPUpdate.Parameters.Add("@SueldoDiario", DbType.Decimal).Value = cedula.SueldoDiario;
            SPUpdate.Parameters.Add("@SueldoPromedio", DbType.Decimal).Value = cedula.SueldoPromedio;
            SPUpdate.Parameters.Add("@SueldoDiarioIntegrado", DbType.Decimal).Value = cedula.SueldoDiarioIntegrado;
            SPUpdate.Parameters.Add("@Ausentismo", DbType.Decimal).Value = cedula.Ausentismo;
            SPUpdate.Parameters.Add("@SueldoDias", DbType.Decimal).Value = cedula.SueldoDias;
            SPUpdate.Parameters.Add("@SueldoImporte", DbType.Decimal).Value = cedula.SueldoImporte;
            SPUpdate.Parameters.Add("@Comisiones", DbType.Decimal).Value = cedula.Comisiones;
            SPUpdate.Parameters.Add("@Incentivos", DbType.Decimal).Value = cedula.Incentivos;
            SPUpdate.Parameters.Add("@HorasExtraImporte", DbType.Decimal).Value = cedula.HorasExtraImporte;
            SPUpdate.Parameters.Add("@PrimaVacacionalPendienteEntrega", DbType.Decimal).Value = cedula.PrimaVacacionalPendienteEntrega;
            SPUpdate.Parameters.Add("@PrimaDominicalNumDomingos", DbType.Decimal).Value = cedula.PrimaDominicalNumDomingos;
            SPUpdate.Parameters.Add("@PrimaDominicalImporte", DbType.Decimal).Value = cedula.PrimaDominicalImporte;
            SPUpdate.Parameters.Add("@RepartoUtilidades", DbType.Decimal).Value = cedula.RepartoUtilidades;
            SPUpdate.Parameters.Add("@DiasNegociadoIndemnizacion", DbType.Decimal).Value = cedula.DiasNegociadoIndemnizacion;
            SPUpdate.Parameters.Add("@IndemnnizacionAdicional", DbType.Decimal).Value = cedula.IndemnnizacionAdicional;
            SPUpdate.Parameters.Add("@Otros", DbType.Decimal).Value = cedula.Otros;
            SPUpdate.Parameters.Add("@SalarioMinimoZona", DbType.Decimal).Value = cedula.SalarioMinimoZona;
            SPUpdate.Parameters.Add("@UMA", DbType.Decimal).Value = cedula.UMA;
            SPUpdate.Parameters.Add("@IdStatus", DbType.Int32).Value = cedula.IdStatus;
            SPUpdate.Parameters.Add("@ClaseNomina", DbType.String).Value = cedula.ClaseNomina;
            SPUpdate.Parameters.Add("@AguinaldoSindicato", DbType.Int32).Value = cedula.AguinaldoSindicato;
            SPUpdate.Parameters.Add("@LimiteAguinaldoSindicato", DbType.Int32).Value = cedula.LimiteAguinaldoSindicato;
            SPUpdate.Parameters.Add("@SueldoIntegradoRedondeado", DbType.Decimal).Value = cedula.SueldoIntegradoRedondeado;
            SPUpdate.Parameters.Add("@Infonavit", DbType.Decimal).Value = cedula.Infonavit;
            SPUpdate.Parameters.Add("@Fonacot", DbType.Decimal).Value = cedula.Fonacot;
            SPUpdate.Parameters.Add("@PeriodoPago", DbType.Int32).Value = cedula.PeriodoPago;
            SPUpdate.Parameters.Add("@Adeudo", DbType.Decimal).Value = cedula.Adeudo;
            SPUpdate.Parameters.Add("@Autoriza", DbType.String).Value = cedula.Autoriza;
            SPUpdate.Parameters.Add("@InfonavitOrFonacot", DbType.Boolean).Value = cedula.InfonavitOrFonacot;
            SPUpdate.Parameters.Add("@PrimaVacacionalExento", DbType.Decimal).Value = cedula.PrimaVacacionalExento;
            // The concept rows are written with resultInfo.Identity, which is why they come after
            // base.Update and not before it.
            CedulaFiniquitoInfo resultInfo = base.Update(cedula);
            // Los renglones de concepto se guardan con la cédula, cada uno con la sección de la lista de la que viene;
            // los de Eliminar se quitan. Se vuelven a leer para devolverlos con su identificador.
            cedula.Eliminar.ForEach(concepto => DeleteConcepto(concepto.IdCedulaConcepto));
            // These section tags must match the ones read back in LoadConceptosCedula. A line
            // saved from ConceptosIsr as ISR_ORDINARIO returns in ConceptosIsr. Concepts that
            // LoadConceptosInjustificado and its siblings appended to ConceptosNegociacion are
            // saved, and later read, as NEGOCIACION.
            UpdateConceptos(resultInfo.Identity, "NEGOCIACION", cedula.ConceptosNegociacion);
            UpdateConceptos(resultInfo.Identity, "APOYO", cedula.ConceptosApoyo);
            UpdateConceptos(resultInfo.Identity, "ISR_ORDINARIO", cedula.ConceptosIsr);
            UpdateConceptos(resultInfo.Identity, "PREVIO", cedula.ConceptosPrevio);
            // Reading back replaces the four lists on resultInfo, so the caller gets exactly what
            // is stored under each section, not the lists it passed in.
            LoadConceptosCedula(resultInfo);
            base.ClearCache(resultInfo.Identity);
            return resultInfo;
        }

        /// <summary>
        /// Each concept gets its own stored procedure call, in list order, and an empty list writes
        /// nothing. The id returned by the procedure is copied onto the concept, so saving the same
        /// object again passes that id back in.
        /// </summary>
        private void UpdateConceptos(int idCedulaFiniquito, string seccion, List<CedulaConcepto> conceptos)
        {
            try
            {
                conceptos.ForEach(concepto =>
                {
                    StoredProcedure sp = new StoredProcedure("RH", "CedulasFiniquitosConceptosUPD", Connection, Transaction);
                    // Input-output: the concept's current id goes in, and after Execute whatever
                    // value the procedure leaves in this parameter is written back onto the
                    // concept.
                    sp.Parameters.Add("@IdCedulaConcepto", DbType.Int32, ParameterDirection.InputOutput).Value = concepto.IdCedulaConcepto;
                    sp.Parameters.Add("@IdCedulaFiniquito", DbType.Int32).Value = idCedulaFiniquito;
                    sp.Parameters.Add("@Seccion", DbType.String).Value = seccion;
                    sp.Parameters.Add("@IdConcepto", DbType.Int32).Value = concepto.IdConcepto;
                    sp.Parameters.Add("@Concepto", DbType.String).Value = concepto.Concepto;
                    sp.Parameters.Add("@IdClasificacionConcepto", DbType.Int32).Value = concepto.IdClasificacionConcepto;
                    sp.Parameters.Add("@Cantidad", DbType.Decimal).Value = concepto.Cantidad;
                    sp.Parameters.Add("@ImporteGravado", DbType.Decimal).Value = concepto.ImporteGravado;
                    sp.Parameters.Add("@ImporteExento", DbType.Decimal).Value = concepto.ImporteExento;
                    sp.Parameters.Add("@ImporteTotal", DbType.Decimal).Value = concepto.ImporteTotal;
                    sp.Parameters.Add("@IdParent", DbType.Int32).Value = concepto.IdParent;
                    sp.Execute();
                    concepto.IdCedulaConcepto = (int)sp.Parameters["@IdCedulaConcepto"].Value;
                });
            }
            catch (Exception ex)
            {
                // A failure partway through the list becomes one BusinessException. Concepts
                // executed before the failure are not undone here, so whether they stay depends on
                // the transaction the service was built with.
                throw new BusinessException("Error al guardar los conceptos de la cédula.", ex);
            }
        }

        /// <summary>
        /// Removes a single concept line by its own id; the cédula it belongs to is not checked.
        /// </summary>
        private void DeleteConcepto(int idCedulaConcepto)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("RH", "CedulasFiniquitosConceptosDEL", Connection, Transaction);
                sp.Parameters.Add("@IdCedulaConcepto", DbType.Int32).Value = idCedulaConcepto;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el concepto de la cédula.", ex);
            }
        }

        /// <summary>
        /// Lee los renglones de concepto guardados con la cédula, cada uno en la lista de su sección.
        /// </summary>
        private void LoadConceptosCedula(CedulaFiniquitoInfo cedula)
        {
            // Each list is assigned, not appended, from one query per section.
            cedula.ConceptosNegociacion = GetConceptosCedula(cedula.Identity, "NEGOCIACION");
            cedula.ConceptosApoyo = GetConceptosCedula(cedula.Identity, "APOYO");
            cedula.ConceptosIsr = GetConceptosCedula(cedula.Identity, "ISR_ORDINARIO");
            cedula.ConceptosPrevio = GetConceptosCedula(cedula.Identity, "PREVIO");
        }

        /// <summary>
        /// Reads the lines saved for one cédula and one section. LoadConceptos, by contrast, reads
        /// the catalog of concepts for a section with no cédula involved.
        /// </summary>
        private List<CedulaConcepto> GetConceptosCedula(int idCedulaFiniquito, string seccion)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxCedulasFiniquitosConceptosSEL", Connection, Transaction);
                fn.Parameters.Add("@IdCedulaFiniquito", DbType.Int32).Value = idCedulaFiniquito;
                fn.Parameters.Add("@Seccion", DbType.String).Value = seccion;
                return fn.GetTable().ToList<CedulaConcepto>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los conceptos de la cédula.", ex);
            }
        }

        /// <summary>
        /// Una fecha sin asignar (antes de 1900, como DateTime.MinValue) se guarda como NULL: SqlClient
        /// no la acepta. Así queda, por ejemplo, el último aguinaldo que ADAM no trae.
        /// </summary>
        private static object Fecha(DateTime fecha)
        {
            // The bound is exclusive. DateTime.MinValue, in year 1, becomes DBNull, while midnight
            // on the first day of 1900 is kept because it is not less than the bound.
            return fecha < new DateTime(1900, 1, 1) ? (object)DBNull.Value : fecha;
        }

        #region Base principal

        public List<ComisionPeriodo> GetPeriodos(string numEmpleado, string compania)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxCedulasFiniquitosPeriodos", Connection, Transaction);
                fn.Parameters.Add("@NumEmpleado", DbType.String).Value = numEmpleado;
                fn.Parameters.Add("@Compania", DbType.String).Value = compania;
                return fn.GetTable().ToList<ComisionPeriodo>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los periodos del empleado.", ex);
            }
        }

        /// <summary>
        /// A non-null value goes through Convert.ToDateTime, so a time part returned by the
        /// function is kept; the fallback for an empty result carries no time.
        /// </summary>
        public DateTime LoadUltimoDiaLaborado(string numEmpleado)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxEmpleadoUltimoDiaLaborado", Connection, Transaction);
                fn.Parameters.Add("@NumEmpleado", DbType.String).Value = numEmpleado;
                object value = fn.GetScalar();
                // Sin checadas registradas el último día laborado es hoy.
                return value == null || value == DBNull.Value ? DateTime.Now.Date : Convert.ToDateTime(value);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el último día laborado.", ex);
            }
        }

        /// <summary>
        /// Convert.ToInt32 turns a null scalar into 0, so an employee with no row reads as
        /// periodicity 0. A DBNull value instead throws, and the catch below wraps it.
        /// </summary>
        public int GetPeriodicidadPago(int idEmpleado)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxEmpleadoPeriodicidadPago", Connection, Transaction);
                fn.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
                return Convert.ToInt32(fn.GetScalar());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la periodicidad de pago.", ex);
            }
        }

        /// <summary>
        /// Carga la clase de nómina del empleado (porcentajes de primas y días de aguinaldo).
        /// </summary>
        public void LoadPrestaciones(CedulaFiniquitoInfo cedula)
        {
            // Reads cedula.Empleado.IdClaseNomina, so Empleado must be assigned first. Only the
            // first returned row is used.
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxCedulasFiniquitosPrestaciones", Connection, Transaction);
                fn.Parameters.Add("@IdClaseNomina", DbType.Int32).Value = cedula.Empleado.IdClaseNomina;
                ClaseNomina clase = fn.GetTable().ToList<ClaseNomina>().FirstOrDefault();
                // An empty result throws here. The BusinessException catch below passes this
                // message on instead of replacing it with the generic one.
                if (clase == null)
                    throw new BusinessException("El empleado no tiene clase de nómina con prestaciones.");
                cedula.Clase = clase;
                // Clase holds the whole row, but only the ClaseNomina text is saved by Update and
                // restored by GetDetail; Clase itself is not stored.
                cedula.ClaseNomina = clase.Clase;
            }
            catch (BusinessException ex)
            {
                // This catch must stay above the general one, or the message raised above would be
                // wrapped in the generic error text.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las prestaciones.", ex);
            }
        }

        public string GetPersonaAutoriza(int idClaseNomina, int nivel)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxFiniquitosAutorizacionPersona", Connection, Transaction);
                fn.Parameters.Add("@IdClaseNomina", DbType.Int32).Value = idClaseNomina;
                fn.Parameters.Add("@Nivel", DbType.Int32).Value = nivel;
                object value = fn.GetScalar();
                // No match for the payroll class and level yields an empty string, not null.
                return value == null || value == DBNull.Value ? string.Empty : value.ToString();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la persona que autoriza.", ex);
            }
        }

        /// <summary>
        /// The total is rebuilt from both parts here and in LoadVacacionesPendientes, so the full
        /// figure appears only once both have run. For example, with 6 days generated and 4
        /// pending, a fresh info shows a total of 6 after this call alone and 10 after both, in
        /// either order.
        /// </summary>
        public void LoadVacacionesGeneradas(CedulaFiniquitoInfo cedula)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxEmpleadoVacacionesGeneradas", Connection, Transaction);
                fn.Parameters.Add("@IdEmpleado", DbType.Int32).Value = cedula.Empleado.Identity;
                fn.Parameters.Add("@FechaBaja", DbType.Date).Value = cedula.FechaBaja;
                cedula.DiasVacacionesGeneradas = Convert.ToDecimal(fn.GetScalar());
                cedula.TotalDiasVacaciones = cedula.DiasVacacionesGeneradas + cedula.DiasVacacionesPendiente;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las vacaciones generadas.", ex);
            }
        }

        public void LoadAdeudoIncentivo(CedulaFiniquitoInfo cedula, string compania)
        {
            // Overwrites Incentivos instead of adding to it, and the same holds for Comisiones in
            // the loader below.
            cedula.Incentivos = GetAdeudo("fxEmpleadoAdeudoIncentivo", cedula, compania);
        }

        public void LoadAdeudoComisiones(CedulaFiniquitoInfo cedula, string compania)
        {
            cedula.Comisiones = GetAdeudo("fxEmpleadoAdeudoComisiones", cedula, compania);
        }

        /// <summary>
        /// Shared by the incentive and commission loaders, which differ only in the function name.
        /// The employee's Code, not its Identity, is what the function receives. Convert.ToDecimal
        /// gives 0 for a null scalar; a DBNull throws, and the catch below wraps it.
        /// </summary>
        private decimal GetAdeudo(string funcion, CedulaFiniquitoInfo cedula, string compania)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", funcion, Connection, Transaction);
                fn.Parameters.Add("@Compania", DbType.String).Value = compania;
                fn.Parameters.Add("@NumEmpleado", DbType.String).Value = cedula.Empleado.Code;
                fn.Parameters.Add("@FechaBaja", DbType.Date).Value = cedula.FechaBaja;
                return Convert.ToDecimal(fn.GetScalar());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los adeudos del empleado.", ex);
            }
        }

        /// <summary>
        /// Appends to the existing list, so the list must already exist, and calling twice adds the
        /// same catalog concepts twice. LoadConceptosCedula, by contrast, replaces the lists.
        /// </summary>
        public void LoadConceptosNegociacion(CedulaFiniquitoInfo cedula)
        {
            cedula.ConceptosNegociacion.AddRange(LoadConceptos("NEGOCIACION"));
        }

        public void LoadConceptosApoyo(CedulaFiniquitoInfo cedula)
        {
            cedula.ConceptosApoyo.AddRange(LoadConceptos("APOYO"));
        }

        public void LoadConceptosIsrOrdinario(CedulaFiniquitoInfo cedula)
        {
            cedula.ConceptosIsr.AddRange(LoadConceptos("ISR_ORDINARIO"));
        }

        /// <summary>
        /// Los conceptos de despido injustificado, justificado, parte proporcional y percepciones
        /// adeudadas forman parte de la negociación.
        /// </summary>
        public void LoadConceptosInjustificado(CedulaFiniquitoInfo cedula)
        {
            // Because these go into ConceptosNegociacion, Update stores them under NEGOCIACION.
            // After a save they come back under that section, not under INJUSTIFICADO.
            cedula.ConceptosNegociacion.AddRange(LoadConceptos("INJUSTIFICADO"));
        }

        public void LoadConceptosJustificado(CedulaFiniquitoInfo cedula)
        {
            cedula.ConceptosNegociacion.AddRange(LoadConceptos("JUSTIFICADO"));
        }

        public void LoadConceptosParteProporcional(CedulaFiniquitoInfo cedula)
        {
            cedula.ConceptosNegociacion.AddRange(LoadConceptos("PARTE_PROPORCIONAL"));
        }

        public void LoadConceptosPercepcionesAdeudadas(CedulaFiniquitoInfo cedula)
        {
            cedula.ConceptosNegociacion.AddRange(LoadConceptos("PERCEPCIONES_ADEUDADAS"));
        }

        public void LoadConceptosPrevio(CedulaFiniquitoInfo cedula)
        {
            cedula.ConceptosPrevio.AddRange(LoadConceptos("PREVIO"));
        }

        /// <summary>
        /// Catalog of concepts for one section, used by every appending loader above; it takes no
        /// cédula.
        /// </summary>
        private List<CedulaConcepto> LoadConceptos(string seccion)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxConceptosFiniquitosSeccion", Connection, Transaction);
                fn.Parameters.Add("@Seccion", DbType.String).Value = seccion;
                return fn.GetTable().ToList<CedulaConcepto>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los conceptos del finiquito.", ex);
            }
        }

        public void LoadSeguros(CedulaFiniquitoInfo cedula)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxSegurosIMSS", Connection, Transaction);
                // Takes no parameters and appends every row the function returns to Seguros, so a
                // second call duplicates them.
                cedula.Seguros.AddRange(fn.GetTable().ToList<SeguroIMSS>());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los seguros.", ex);
            }
        }

        public List<RescisionLaboral> LoadRescisionesLaborales()
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxRescisionesLaborales", Connection, Transaction);
                return fn.GetTable().ToList<RescisionLaboral>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las rescisiones laborales.", ex);
            }
        }

        /// <summary>
        /// Amount the function returns for the company code, employee number and cut-off date. A
        /// null scalar becomes 0.
        /// </summary>
        public decimal LoadAdedudosEmpleado(string compania, string numEmpleado, DateTime fecha)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxEmpleadoAdeudos", Connection, Transaction);
                fn.Parameters.Add("@Compania", DbType.String).Value = compania;
                fn.Parameters.Add("@NumEmpleado", DbType.String).Value = numEmpleado;
                fn.Parameters.Add("@Fecha", DbType.Date).Value = fecha;
                return Convert.ToDecimal(fn.GetScalar());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el adeudo del empleado.", ex);
            }
        }

        /// <summary>
        /// Returns the raw table, unlike most methods here, and identifies the company by a numeric
        /// id, not by the company code.
        /// </summary>
        public DataTable GetComisionEmpleado(DateTime ultimoDiaLaborado, string numEmpleado, int idEmpresa)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxEmpleadoComisiones", Connection, Transaction);
                fn.Parameters.Add("@Fecha", DbType.Date).Value = ultimoDiaLaborado;
                fn.Parameters.Add("@NumEmpleado", DbType.String).Value = numEmpleado;
                fn.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                return fn.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar las comisiones del empleado.", ex);
            }
        }

        public decimal GetAdeudoDias(string numEmpleado, DateTime fechaBaja)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxEmpleadoAdeudoDias", Connection, Transaction);
                fn.Parameters.Add("@NumEmpleado", DbType.String).Value = numEmpleado;
                fn.Parameters.Add("@FechaBaja", DbType.Date).Value = fechaBaja;
                return Convert.ToDecimal(fn.GetScalar());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al calcular los días adeudados.", ex);
            }
        }

        /// <summary>
        /// The range runs from the seniority date to the leaving date, both passed as date-only
        /// values.
        /// </summary>
        public decimal GetAusentismo(string numEmpleado, DateTime fechaAntiguedad, DateTime fechaBaja)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxEmpleadoAusentismo", Connection, Transaction);
                fn.Parameters.Add("@NumEmpleado", DbType.String).Value = numEmpleado;
                fn.Parameters.Add("@FechaIni", DbType.Date).Value = fechaAntiguedad;
                fn.Parameters.Add("@FechaFin", DbType.Date).Value = fechaBaja;
                return Convert.ToDecimal(fn.GetScalar());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al calcular el ausentismo.", ex);
            }
        }

        /// <summary>
        /// Returns the company's whole table. It is queried anew on every call, including each call
        /// of the overload below.
        /// </summary>
        public List<TarifaPagoProvicional> GetTarifaPagoProvicional(int idCompania)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxTarifasPagosProvisionales", Connection, Transaction);
                fn.Parameters.Add("@IdCompania", DbType.Int32).Value = idCompania;
                return fn.GetTable().ToList<TarifaPagoProvicional>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la tarifa de pagos provisionales.", ex);
            }
        }

        /// <summary>
        /// El renglón de la tarifa cuyo rango (límite inferior a superior) contiene el importe; null
        /// si ninguno lo contiene.
        /// </summary>
        public TarifaPagoProvicional GetTarifaPagoProvicional(int idCompania, decimal importe)
        {
            // Both limits are inclusive, and the first match in returned order wins. With rows
            // 0–100 and 100–200, an amount of 100 gets the first row and an amount of 250 gets
            // null.
            return GetTarifaPagoProvicional(idCompania)
                .FirstOrDefault(t => importe >= t.LimiteInferior && importe <= t.LimiteSuperior);
        }

        public List<SubsidioEmpleo> GetSubsidioEmpleo(int idCompania)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxSubsidiosEmpleo", Connection, Transaction);
                fn.Parameters.Add("@IdCompania", DbType.Int32).Value = idCompania;
                return fn.GetTable().ToList<SubsidioEmpleo>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la tabla de subsidio al empleo.", ex);
            }
        }

        public SubsidioEmpleo GetSubsidioEmpleo(int idCompania, decimal importe)
        {
            // Same lookup as the tariff overload: inclusive limits, the first match wins, null
            // when the amount falls outside every row, and the full table is queried each time.
            return GetSubsidioEmpleo(idCompania)
                .FirstOrDefault(s => importe >= s.LimiteInferior && importe <= s.LimiteSuperior);
        }

        #endregion

        #region Base ADAM de la compañía

        /// <summary>
        /// Datos de ingreso del trabajador en ADAM: antigüedad, departamento, bodega, puesto,
        /// sindicalización y último aguinaldo.
        /// </summary>
        public void LoadIngresoInformacionAdam(CedulaFiniquitoInfo cedula, string compania)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("dbo", "fxTrabajadorIngreso", Connection, Transaction);
                fn.Parameters.Add("@Compania", DbType.String).Value = compania;
                fn.Parameters.Add("@Trabajador", DbType.String).Value = cedula.Empleado.Code;
                DataTable table = fn.GetTable();
                // An employee with no row in ADAM stops the load with this message, which the
                // first catch passes through unwrapped. When there are several rows, only the
                // first is read.
                if (table.Rows.Count == 0)
                    throw new BusinessException("El empleado no se encuentra en ADAM.");

                DataRow row = table.Rows[0];
                // Among the loaders only this one sets IdEmpleado, so a new cédula built without
                // this call is saved with whatever IdEmpleado it already had.
                cedula.IdEmpleado = cedula.Empleado.Identity;
                cedula.FechaAntiguedad = Convert.ToDateTime(row["FechaAntiguedad"]);
                cedula.Departamento = row["Departamento"].ToString();
                cedula.Bodega = row["Bodega"].ToString();
                cedula.Puesto = row["Puesto"].ToString();
                cedula.Sindicalizado = Convert.ToBoolean(row["Sindicalizado"]);
                if (row["FechaUltimoAguinaldo"] != DBNull.Value)
                    cedula.FechaUltimoAguinaldo = Convert.ToDateTime(row["FechaUltimoAguinaldo"]);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información de ingreso de ADAM.", ex);
            }
        }

        public void LoadVariables(CedulaFiniquitoInfo cedula, string compania)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("dbo", "fxTrabajadorVariables", Connection, Transaction);
                fn.Parameters.Add("@Compania", DbType.String).Value = compania;
                fn.Parameters.Add("@Trabajador", DbType.String).Value = cedula.Empleado.Code;
                // Appends, so a second call duplicates the variables.
                cedula.Variables.AddRange(fn.GetTable().ToList<Variable>());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las variables del trabajador.", ex);
            }
        }

        public decimal LoadSueldoAcumulado(string compania, string numEmpleado, DateTime fechaBaja)
        {
            return GetImporteAdam("fxTrabajadorSueldoAcumulado", compania, numEmpleado, fechaBaja);
        }

        public decimal LoadSueldoUltimaNomina(string compania, string numEmpleado, DateTime fechaBaja)
        {
            return GetImporteAdam("fxTrabajadorSueldoUltimaNomina", compania, numEmpleado, fechaBaja);
        }

        /// <summary>
        /// Shared by the two salary loaders, which differ only in the function name. A null or
        /// DBNull result becomes 0 instead of an error, unlike GetAdeudo.
        /// </summary>
        private decimal GetImporteAdam(string funcion, string compania, string numEmpleado, DateTime fecha)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("dbo", funcion, Connection, Transaction);
                fn.Parameters.Add("@Compania", DbType.String).Value = compania;
                fn.Parameters.Add("@Trabajador", DbType.String).Value = numEmpleado;
                fn.Parameters.Add("@Fecha", DbType.Date).Value = fecha;
                object value = fn.GetScalar();
                return value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el sueldo en ADAM.", ex);
            }
        }

        /// <summary>
        /// Same null handling as GetImporteAdam, with the concept number passed as an extra
        /// parameter.
        /// </summary>
        public decimal GetAcumuladoImporteConcepto(int concepto, string compania, string numEmpleado, DateTime fecha)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("dbo", "fxAcumuladoImporteConcepto", Connection, Transaction);
                fn.Parameters.Add("@Concepto", DbType.Int32).Value = concepto;
                fn.Parameters.Add("@Compania", DbType.String).Value = compania;
                fn.Parameters.Add("@Trabajador", DbType.String).Value = numEmpleado;
                fn.Parameters.Add("@Fecha", DbType.Date).Value = fecha;
                object value = fn.GetScalar();
                return value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el acumulado del concepto.", ex);
            }
        }

        /// <summary>
        /// Descuentos vigentes de Infonavit y Fonacot del trabajador.
        /// </summary>
        public void LoadInfonavitFonacot(CedulaFiniquitoInfo cedula, string compania)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("dbo", "fxTrabajadorInfonavitFonacot", Connection, Transaction);
                fn.Parameters.Add("@Compania", DbType.String).Value = compania;
                fn.Parameters.Add("@Trabajador", DbType.String).Value = cedula.Empleado.Code;
                DataTable table = fn.GetTable();
                // Only the first row counts, and with no row both amounts are 0. The flag is true
                // when either amount is above zero: Infonavit 0 with Fonacot 150 sets it, and both
                // at 0 clears it.
                cedula.Infonavit = table.Rows.Count > 0 ? Convert.ToDecimal(table.Rows[0]["Infonavit"]) : 0;
                cedula.Fonacot = table.Rows.Count > 0 ? Convert.ToDecimal(table.Rows[0]["Fonacot"]) : 0;
                cedula.InfonavitOrFonacot = cedula.Infonavit > 0 || cedula.Fonacot > 0;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar Infonavit y Fonacot.", ex);
            }
        }

        public void LoadVacacionesPendientes(CedulaFiniquitoInfo cedula, string compania)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("dbo", "fxTrabajadorVacacionesPendientes", Connection, Transaction);
                fn.Parameters.Add("@Compania", DbType.String).Value = compania;
                fn.Parameters.Add("@Trabajador", DbType.String).Value = cedula.Empleado.Code;
                fn.Parameters.Add("@Fecha", DbType.Date).Value = cedula.FechaBaja;
                object value = fn.GetScalar();
                // A missing value counts as 0 pending days. The total is then rebuilt from
                // DiasVacacionesGeneradas as it stands, which is 0 on a fresh info until
                // LoadVacacionesGeneradas has run.
                cedula.DiasVacacionesPendiente = value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value);
                cedula.TotalDiasVacaciones = cedula.DiasVacacionesGeneradas + cedula.DiasVacacionesPendiente;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las vacaciones pendientes.", ex);
            }
        }

        #endregion

        #region Impresos

        /// <summary>
        /// La cédula, el adeudo y el kárdex se imprimen en el servidor de reportes; la ruta de cada
        /// reporte la da la configuración "Configuracion/RH/Finiquitos".
        /// </summary>
        public byte[] GenerarCedulaFiniquito(int idCedulaFiniquito)
        {
            // The identity goes to the report as text, since every report parameter value here is
            // a string.
            return Imprimir("ReporteCedula", "IdCedulaFiniquito", idCedulaFiniquito.ToString());
        }

        public byte[] LoadCedulaFiniquitoAdeudo(EmpleadoInfo empleado)
        {
            // Reads empleado.Code, so a null employee fails and is reported as the generic print
            // error.
            return Imprimir("ReporteAdeudo", "NumEmpleado", empleado.Code);
        }

        public byte[] LoadKardexAsistencia(string numEmpleado, DateTime fechaIni, DateTime fechaFin)
        {
            // Dates travel as yyyy-MM-dd text, with no time part.
            return Imprimir("ReporteKardex", "NumEmpleado", numEmpleado,
                "FechaIni", fechaIni.ToString("yyyy-MM-dd"), "FechaFin", fechaFin.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// parametros holds names and values alternately. For NumEmpleado, 123, FechaIni, x,
        /// FechaFin, y, the loop visits indexes 0, 2 and 4, and each pair becomes one single-valued
        /// parameter. An odd count leaves the last name without a value, fails with an index error
        /// and is reported as the generic print error.
        /// </summary>
        private byte[] Imprimir(string claveReporte, params string[] parametros)
        {
            try
            {
                ReporteInfo reporte = new ReporteInfo();
                // claveReporte is the key looked up under the Configuracion/RH/Finiquitos section,
                // and it selects which report path is sent.
                reporte.Path = Miratix.Kernel.Server.Configuration.GetValue("Configuracion/RH/Finiquitos", claveReporte);
                reporte.Format = "PDF";
                for (int i = 0; i < parametros.Length; i += 2)
                {
                    ParametroInfo parametro = new ParametroInfo();
                    parametro.Name = parametros[i];
                    parametro.Values = new List<string>() { parametros[i + 1] };
                    reporte.Parametros.Add(parametro);
                }
                // LoadReporte returns the report with its Content, which is decoded from base64
                // into the returned bytes. Content that is not valid base64 ends in the generic
                // error.
                reporte = new ReportService(SessionID, Connection, Transaction).LoadReporte(reporte);
                return Convert.FromBase64String(reporte.Content);
            }
            catch (BusinessException ex)
            {
                // Rethrown as is, so a BusinessException raised while loading the report keeps its
                // own message instead of the generic print error.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al imprimir el reporte del finiquito.", ex);
            }
        }

        #endregion
    }
}
