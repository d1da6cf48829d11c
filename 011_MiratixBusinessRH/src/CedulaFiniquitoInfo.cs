/*
 * Carries every input and result of one severance sheet as a single JSON-serializable object
 * derived from CatalogInfo. It holds the employee data, key dates, salary bases, per-item amounts
 * and the employee's payroll class. It also holds lists of negotiated, support, ISR and prior
 * concepts, IMSS insurance entries, tax tariffs, employment subsidies, commission periods,
 * variables and concepts flagged for removal. It has no logic of its own. The constructor only
 * sets defaults, so code that fills or reads the sheet relies on those defaults to add items
 * without checking for null.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    /// <summary>
    /// With OptOut, Json.NET serializes every public field and property, including IdTaskComision
    /// and the Empleado and Clase wrappers, unless a member is marked to be ignored. The internal
    /// backing fields are reached only through those properties.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CedulaFiniquitoInfo :CatalogInfo
    {
        #region Atributos

        /// <summary>
        /// This is a public field, not a property, but OptOut still serializes it. The constructor
        /// never sets it, so it starts at 0.
        /// </summary>
        public int IdTaskComision;

        /// <summary>
        /// These fields are internal, so other code in the assembly can replace them directly
        /// without going through Empleado or Clase. The constructor gives both a new instance.
        /// </summary>
        internal EmpleadoInfo _EmpleadoInfo;
        internal ClaseNomina _ClaseNomina; 

        #endregion


        #region Propiedades

        public Int32 IdEmpleado { get; set; }
        public String Departamento { get; set; }
        public String Bodega { get; set; }
        public String Puesto { get; set; }
        public Boolean Sindicalizado { get; set; }

        public Int32 IdRescicionLaboral { get; set; }
        public DateTime FechaAntiguedad { get; set; }
        public DateTime UltimoDiaLaborado { get; set; }
        public DateTime FechaBaja { get; set; }
        public DateTime FechaUltimoAguinaldo { get; set; }

        public Int32 DiasAguinaldoContrato { get; set; }
        public Boolean DisfrutePrevioAguinaldo { get; set; }
        public Boolean PrimaVacacionalPendiente { get; set; }
        public decimal PirmaVacExentaPagada { get; set; }

        public decimal PorcentajePrimaVacacional { get; set; }
        public decimal DiasVacacionesPendiente { get; set; }
        public decimal DiasVacacionesGeneradas { get; set; }
        public decimal TotalDiasVacaciones { get; set; }

        public decimal PorcentajePrimaAntiguedad { get; set; }
        public decimal PorcentajeVeinteDiasAnio { get; set; }

        public decimal SueldoDiario { get; set; }
        public decimal SueldoPromedio { get; set; }
        public decimal SueldoDiarioIntegrado { get; set; }
        public decimal Ausentismo { get; set; }
        public decimal SueldoDias { get; set; }
        public decimal SueldoImporte { get; set; }
        public decimal Comisiones { get; set; }
        public decimal Incentivos { get; set; }
        public decimal HorasExtraImporte { get; set; }
        public decimal PrimaVacacionalPendienteEntrega { get; set; }
        public decimal PrimaDominicalNumDomingos { get; set; }
        public decimal PrimaDominicalImporte { get; set; }
        public decimal RepartoUtilidades { get; set; }
        public decimal DiasNegociadoIndemnizacion { get; set; }
        public decimal IndemnnizacionAdicional { get; set; }
        public decimal Otros { get; set; }

        public decimal SalarioMinimoZona { get; set; }
        public decimal UMA { get; set; }

        public Int32 IdStatus { get; set; }

        /// <summary>
        /// This string is separate from the Clase object of type ClaseNomina, and nothing here
        /// keeps the two in step.
        /// </summary>
        public String ClaseNomina { get; set; }
        
        /// <summary>
        /// These share names with fields of ClaseNomina, but nothing here copies them from Clase.
        /// </summary>
        public int AguinaldoSindicato { get; set; }
        public int LimiteAguinaldoSindicato { get; set; }
        public decimal SueldoIntegradoRedondeado { get; set; }
        /// <summary>
        /// Both Periodos and ComisionPeriodos hold ComisionPeriodo items. Only ComisionPeriodos is
        /// created by the constructor, so Periodos is null until assigned.
        /// </summary>
        public List<ComisionPeriodo> Periodos { get; set; }

        public decimal Infonavit { get; set; }
        public decimal Fonacot { get; set; }
        public int PeriodoPago { get; set; }
        public decimal Adeudo { get; set; }
        public String Autoriza { get; set; }
        public bool InfonavitOrFonacot { get; set; }

        public decimal PrimaVacacionalExento { get; set; }

        /// <summary>
        /// This is a plain pass-through to _EmpleadoInfo. Assigning null replaces the default
        /// instance the constructor created.
        /// </summary>
        public EmpleadoInfo Empleado
        {
            get
            {
                return _EmpleadoInfo;
            }
            set
            {
                _EmpleadoInfo = value;
            }
        }

        public ClaseNomina Clase
        {
            get
            {
                return _ClaseNomina;
            }
            set
            {
                _ClaseNomina = value;
            }
        }

        public List<CedulaConcepto> ConceptosNegociacion { get; set; }
        public List<CedulaConcepto> ConceptosApoyo{ get; set; }
        public List<CedulaConcepto> ConceptosIsr { get; set; }
        public List<SeguroIMSS> Seguros { get; set; }
        public List<CedulaConcepto> ConceptosPrevio { get; set; }
        public List<TarifaPagoProvicional> TarifasPagosProvicionales { get; set; }
        public List<SubsidioEmpleo> SubsidiosEmpleo { get; set; }
        public List<ComisionPeriodo> ComisionPeriodos { get; set; }
        public List<Variable> Variables { get; set; }
        public List<CedulaConcepto> Eliminar { get; set; }
        /// <summary>
        /// The constructor does not create this list, so it is null unless a caller assigns it.
        /// </summary>
        public List<AcumuladoBajaTit> AcumuladoBajas { get; set; }
        #endregion

        /// <summary>
        /// The DateTime members are left at DateTime.MinValue, and all numeric and boolean members
        /// are left at zero or false.
        /// </summary>
        public CedulaFiniquitoInfo() {
            Departamento = String.Empty;
            Bodega = String.Empty;
            Puesto = String.Empty;
            Autoriza = String.Empty;

            // The nested objects are created up front so that Empleado and Clase never return null
            // unless a caller sets them to null.
            _EmpleadoInfo = new EmpleadoInfo();
            _ClaseNomina = new ClaseNomina();

            // Every list except Periodos and AcumuladoBajas starts empty here, so callers can add
            // to them right away.
            ConceptosNegociacion = new List<CedulaConcepto>();
            ConceptosApoyo = new List<CedulaConcepto>();
            ConceptosIsr = new List<CedulaConcepto>();
            Seguros = new List<SeguroIMSS>();
            ConceptosPrevio = new List<CedulaConcepto>();
            TarifasPagosProvicionales = new List<TarifaPagoProvicional>();
            SubsidiosEmpleo = new List<SubsidioEmpleo>();
            ComisionPeriodos = new List<ComisionPeriodo>();

            Variables = new List<Variable>();
            Eliminar = new List<CedulaConcepto>();
        }
    }
}
