/*
 * Defines the employee data passed between facades and services: a light EmpleadoItem for lists
 * and searches, and the full EmpleadoInfo catalog record. EmpleadoInfo owns linked person,
 * beneficiary, debtor and company objects, which its constructor creates and which are exposed
 * read-only. Its payroll fields, contributor, parameters and documents are settable.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Business.Tesoreria;
using Miratix.Business.Credito;
using Miratix.Business.Contabilidad;
using FileInfo=Miratix.Kernel.Business.FileInfo;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Row used for searches and lists. Its strings start empty rather than null.
    /// </summary>
    public class EmpleadoItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Departamento { get; set; }

        public EmpleadoItem()
        {
            this.Codigo = String.Empty;
            this.Nombre = String.Empty;
            this.Departamento = String.Empty;
        }
    }

    /// <summary>
    /// Full employee catalog record, combining personal, payroll and linked-entity fields.
    /// </summary>
    public class EmpleadoInfo : CatalogInfo, IParametrizable
    {
        /// <summary>
        /// These fields are internal, so code in the same assembly can replace the objects, while
        /// outside callers only read them through the getter-only properties below.
        /// </summary>
        internal PersonaInfo _Persona;
        internal BeneficiarioInfo _Beneficiario;
        internal DeudorInfo _Deudor;
        internal CompaniaInfo _Compania;

        public string Sexo { get; set; }
        public DateTime FechaNacimiento { get; set; }
        public string Titulo { get; set; }
        public DateTime FechaIngreso { get; set; }
        public int IdPlaza { get; set; }
        public string IMSS { get; set; }
        public string CURP { get; set; }
        public string RFC { get; set; }
        public decimal Sueldo { get; set; }
        public bool HorasExtras { get; set; }
        public int IdTurno { get; set; }
        public FileInfo Foto { get; set; }
        // Entidades secundarias
        public int IdPersona { get; set; }
        public int IdCuenta { get; set; }
        public int IdBeneficiario { get; set; }
        public int IdDeudor { get; set; }
        public int IdContribuyente { get; set; }
        // Entidades secundarias para nomina
        public int IdCompania { get; set; }
        public int IdTipoRegimen { get; set; }
        public int IdClaseNomina { get; set; }
        public int IdTipoContrato { get; set; }
        public bool Sindicalizado { get; set; }
        public string Departamento { get; set; }
        public string Puesto { get; set; }
        public string RiesgoPuesto { get; set; }
        public string PeriodicidadPago { get; set; }
        public string ClaveEntFed { get; set; }
        public string ClaveTipoContrato { get; set; }


        public PersonaInfo Persona { get { return this._Persona; } }
        public BeneficiarioInfo Beneficiario { get { return this._Beneficiario; } }
        public DeudorInfo Deudor { get { return this._Deudor; } }
        public ContribuyenteInfo Contribuyente { get; set; }
        public List<ParametroValor> Parametros { get; set; }
        public List<DocumentoEmpleadoItem> Documentos { get; set; }

        public CompaniaInfo Compania { get { return this._Compania; } }
        
        /// <summary>
        /// Creates every linked object and list up front, so Persona, Beneficiario, Deudor,
        /// Compania, Contribuyente, Parametros and Documentos are all non-null on a new instance.
        /// </summary>
        public EmpleadoInfo()
            : base()
        {
            this._Persona = new PersonaInfo();
            this._Beneficiario = new BeneficiarioInfo();
            this._Deudor = new DeudorInfo();
            this._Compania = new CompaniaInfo();

            this.Titulo = String.Empty;
            this.IMSS = String.Empty;
            this.CURP = String.Empty;
            this.RFC = String.Empty;
            // Sexo defaults to "M". Sueldo, IdTurno and the other numeric ids start at zero, and
            // the dates start at DateTime.MinValue.
            this.Sexo = "M";
            this.Departamento = String.Empty;
            this.Puesto = String.Empty;
            this.RiesgoPuesto = String.Empty;
            this.PeriodicidadPago = String.Empty;
            this.ClaveEntFed = String.Empty;
            // Foto gets a FileInfo built from the two fixed strings shown. ClaveTipoContrato,
            // unlike the other strings, is not assigned here and starts null.
            this.Foto = new FileInfo("images", "dbo-Empleados");

            this.Contribuyente = new ContribuyenteInfo();
            this.Parametros = new List<ParametroValor>();
            this.Documentos = new List<DocumentoEmpleadoItem>();
        }
    }
}
