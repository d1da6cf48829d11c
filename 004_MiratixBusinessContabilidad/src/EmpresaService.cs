/*
 * Reads and writes accounting company records and runs the procedures that open and close fiscal
 * exercises and periods. Each accounting company is paired with a kernel security company
 * (EmpresaBase) and a taxpayer record (Contribuyente). GetDetail, Update and Create touch all
 * three, reusing this instance's session, connection and transaction so they share one unit of
 * work. Lookup lists for fiscal regimes and CFDI uses are served from Server.Cache when their key
 * is present. The exercise and period procedures catch no errors, which leaves rollback to the
 * caller that owns the transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using Miratix.Kernel;
using Miratix.Data;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Miratix.Utils;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Proporciona los elementos necesarios para manejar los datos de empresas contables en SQL Server.
    /// </summary>
    public class EmpresaService : CatalogService<EmpresaInfo>
    {
        #region Constructors

        /// <summary>
        /// Inicializa una nueva instancia de <see cref="EmpresaService"/>, con la conexion y el item seleccionado en la interface de usuario.
        /// </summary>
        /// <param name="sessionID">La sesión actual para la que se ejecuta la operación.</param>
        /// <param name="connection">La conexion de datos ya establecida con el motor de base de datos.</param>
        public EmpresaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Accounting", "Empresas", sessionID)
        {
            // Both values are stored exactly as given and either may be null. Every SQL object
            // below is built from these two properties, and nothing in this class opens, commits
            // or closes them.
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Chains to the three-argument constructor with a null transaction, for calls made outside
        /// a transaction.
        /// </summary>
        public EmpresaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public EmpresaService(Guid sessionID) : this(sessionID, null) { }

        /// <summary>
        /// Produces a service with Guid.Empty as its session and a null connection and transaction.
        /// </summary>
        internal EmpresaService() : this(Guid.Empty) { }
        #endregion

        #region Public methods

        /// <summary>
        /// Recupera el detalle de una empresa particular.
        /// </summary>
        public override void GetDetail(int idEmpresa, EmpresaInfo empresa, bool checkStatus)
        {

            // When the id has no accounting record, the else branch loads only the kernel company.
            if (Exists(idEmpresa))
            {

                base.GetDetail(idEmpresa, empresa, checkStatus);

                // These columns are read from ItemInfo only after base.GetDetail has run. Each
                // (int) cast unboxes and needs the column to hold an Int32; a DBNull or any other
                // type throws InvalidCastException.
                empresa.FormatoContable = ItemInfo["FormatoContable"].ToString();
                empresa.Niveles = (int)ItemInfo["Niveles"];
                empresa.IdRegimenFiscal = (int)ItemInfo["IdRegimenFiscal"];
                empresa.IdPac = (int)ItemInfo["IdPac"];
                // Both columns must hold a valid GUID. A DBNull becomes an empty string through
                // ToString, and Guid.Parse then throws FormatException.
                empresa.EjercicioActual = Guid.Parse(ItemInfo["EjercicioActual"].ToString());
                empresa.PeriodoActual = Guid.Parse(ItemInfo["PeriodoActual"].ToString());
                empresa.IdDivisa = (int)ItemInfo["IdDivisa"];
                empresa.IdContribuyente = (int)ItemInfo["IdContribuyente"];
                empresa.IdCuenta = (int)ItemInfo["IdCuenta"];
                empresa.IdFormatoIngreso = (int)ItemInfo["IdFormatoIngreso"];
                empresa.IdFormatoEgreso = (int)ItemInfo["IdFormatoEgreso"];
                empresa.IdFormatoPago = (int)ItemInfo["IdFormatoPago"];
                empresa.IdFormatoReciboNomina = (int)ItemInfo["IdFormatoReciboNomina"];
                empresa.IdRemitenteComprobantes = (int)ItemInfo["IdRemitenteComprobantes"];
                // A DBNull here fails the string cast with InvalidCastException.
                empresa.TipoCambio = (string)ItemInfo["TipoCambio"];

                // The kernel company is loaded by empresa.Identity on the same connection and
                // transaction, so it reads inside the caller's unit of work.
                Miratix.Kernel.Security.EmpresaService empresaBase = new Miratix.Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
                empresaBase.GetDetail(empresa.Identity, empresa.EmpresaBase, true);

                ContribuyenteService contribuyenteService = new ContribuyenteService(SessionID, Connection, Transaction);
                // Uses the IdContribuyente value assigned above, so this call must stay after the
                // field assignments.
                contribuyenteService.GetDetail(empresa.IdContribuyente, empresa.Contribuyente, true);
            }

            else
            {
                // For an id with no accounting record, EmpresaBase is filled from the kernel and
                // only Code is copied across; the accounting fields keep whatever values empresa
                // already had.
                Miratix.Kernel.Security.EmpresaService empresaService = new Miratix.Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
                empresaService.GetDetail(idEmpresa, empresa.EmpresaBase, true);
                empresa.Code = empresa.EmpresaBase.Code;

            }

        }

        /// <summary>
        /// Actualiza un item existente.
        /// </summary>
        public override EmpresaInfo Update(EmpresaInfo empresa)
        {
            //Primer se actualiza en la base de kernel el item EmpresaBase que contine el resto de
            //la informacion comun de catalogo.
            Miratix.Kernel.Security.EmpresaService empresaService = new Miratix.Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
            // The returned EmpresaBase replaces the old one, so its Identity and Code are the
            // values copied into the accounting record below.
            empresa.EmpresaBase = empresaService.Update(empresa.EmpresaBase);

            ContribuyenteService contribuyenteService = new ContribuyenteService(SessionID, Connection, Transaction);

            // The returned Contribuyente likewise supplies the identity sent as @IdContribuyente,
            // instead of the IdContribuyente field.
            empresa.Contribuyente = contribuyenteService.Update(empresa.Contribuyente);

            // Links the accounting record to the kernel company, and IdBranch is fixed at 0 for
            // the company record.
            empresa.IdCompany = empresa.EmpresaBase.Identity;
            empresa.Code = empresa.EmpresaBase.Code;
            empresa.IdBranch = 0;

            // The accounting-specific columns are added to SPUpdate here, and base.Update is
            // called last, only after the kernel and taxpayer records have been saved.
            SPUpdate.Parameters.Add("@FormatoContable", DbType.String).Value = empresa.FormatoContable;
            SPUpdate.Parameters.Add("@Niveles", DbType.Int32).Value = empresa.Niveles;
            SPUpdate.Parameters.Add("@IdRegimenFiscal", DbType.Int32).Value = empresa.IdRegimenFiscal;
            SPUpdate.Parameters.Add("@IdPac", DbType.Int32).Value = empresa.IdPac;
            SPUpdate.Parameters.Add("@EjercicioActual", DbType.Guid).Value = empresa.EjercicioActual;
            SPUpdate.Parameters.Add("@PeriodoActual", DbType.Guid).Value = empresa.PeriodoActual;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = empresa.IdDivisa;
            SPUpdate.Parameters.Add("@IdContribuyente", DbType.String).Value = empresa.Contribuyente.Identity;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.String).Value = empresa.IdCuenta;
            SPUpdate.Parameters.Add("@IdFormatoIngreso", DbType.Int32).Value = empresa.IdFormatoIngreso;
            SPUpdate.Parameters.Add("@IdFormatoEgreso", DbType.Int32).Value = empresa.IdFormatoEgreso;
            SPUpdate.Parameters.Add("@IdFormatoPago", DbType.Int32).Value = empresa.IdFormatoPago;
            SPUpdate.Parameters.Add("@IdFormatoReciboNomina", DbType.Int32).Value = empresa.IdFormatoReciboNomina;
            SPUpdate.Parameters.Add("@IdRemitenteComprobantes", DbType.Int32).Value = empresa.IdRemitenteComprobantes;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.String).Value = empresa.TipoCambio;

            return base.Update(empresa);
        }

        /// <summary>
        /// Valida si los datos del Item son validos o no.
        /// </summary>
        protected override bool ValidateInfo(EmpresaInfo info)
        {

            // Only an exactly empty name is rejected here; the remaining checks are left to
            // base.ValidateInfo.
            if (info.EmpresaBase.Nombre == string.Empty) { throw new BusinessException("El nombre de la empresa es un campo requerido."); }

            return base.ValidateInfo(info);
        }

        /// <summary>
        /// Crea una nueva instancia de la entidad
        /// </summary>
        public override EmpresaInfo Create()
        {
            // Returns a new, empty EmpresaInfo without touching the database.
            return new EmpresaInfo();
        }

        public override EmpresaInfo Create(String json)
        {
            // The base builds the accounting fields from the JSON, and the nested objects are then
            // built by their own services.
            EmpresaInfo info = base.Create(json);
            // Parse all of the JSON.
            JObject jsonObject = JObject.Parse(json);
            Miratix.Kernel.Security.EmpresaService empresaService = new Miratix.Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
            // The JSON must contain both an Empresa and a Contribuyente property. A missing one
            // makes the JObject indexer return null, and ToString then throws
            // NullReferenceException.
            info.EmpresaBase = empresaService.Create(jsonObject["Empresa"].ToString());
            ContribuyenteService contribuyenteService = new ContribuyenteService(SessionID, Connection, Transaction);
            info.Contribuyente = contribuyenteService.Create(jsonObject["Contribuyente"].ToString());

            return info;
        }

        #endregion

        /// <summary>
        /// Obtiene la lista de los regimenes fiscales habilitados
        /// </summary>
        public List<RegimenFiscal> LoadRegimenesFiscales(int idEmpresa)
        {
            // The cache key includes idEmpresa, so each company keeps its own list.
            string key = "ACCOUNTING_REGIMENES_FISCALES_" + idEmpresa;
            try
            {
                // Example: idEmpresa 5 uses the key ACCOUNTING_REGIMENES_FISCALES_5. The first
                // call queries fxRegimenesFiscalesCBO sorted by Nombre and adds the list with a
                // one-day TimeSpan, and later calls for 5 read it back from Server.Cache.
                List<RegimenFiscal> lista = null;
                if (Server.Cache.Contains(key)) { lista = (List<RegimenFiscal>)Server.Cache[key]; }

                else
                {
                    FunctionSQL f = new FunctionSQL("Accounting", "fxRegimenesFiscalesCBO", Connection, Transaction);
                    f.SortExpression = "Nombre";
                    f.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                    DataTable tabla = f.GetTable();
                    lista = DataTableUtils.ToList<RegimenFiscal>(tabla);
                    Server.Cache.Add(key, lista, TimeSpan.FromDays(1));
                }
                return lista;
            }
            catch (Exception ex)
            {
                // Query errors and a failed cast of the cached value both end up wrapped in
                // BusinessException, with the original as the inner exception.
                throw new BusinessException("Error al cargar la lista de Regimenes Fiscales.", ex);
            }
        }

        /// <summary>
        /// Busca el regimen fiscal que coincida con su id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public RegimenFiscal GetRegimenFiscalByID(int id)
        {
            // It passes company 0, so the list loaded and cached for company 0 is used.
            List<RegimenFiscal> lst = LoadRegimenesFiscales(0);
            // List.Find returns null when no regime has that ID.
            return lst.Find(r => r.ID == id);
        }

        /// <summary>
        /// Obtiene la lista de los usos del CFDI habilitados
        /// </summary>
        public List<UsoCFDI> GetUsosCFDI()
        {
            string key = "ACCOUNTING_USOS_CFDI";
            // Starts as an empty list and is replaced either by the cached list when the key
            // exists or by the query result.
            List<UsoCFDI> lista = new List<UsoCFDI>();
            if (Server.Cache.Contains(key)) { lista = (List<UsoCFDI>)Server.Cache[key]; }

            else
            {
                try
                {
                    FunctionSQL f = new FunctionSQL("Accounting", "fxUsosCFDI_CBO", Connection, Transaction);
                    // Company 0 is always passed, so the list does not depend on any company.
                    f.Parameters.Add("@IdEmpresa", DbType.Int32).Value = 0;
                    DataTable tabla = f.GetTable();
                    lista = DataTableUtils.ToList<UsoCFDI>(tabla);
                }
                catch (Exception ex)
                {
                    // Only the query is wrapped here; a failing cast of a cached value propagates
                    // unchanged.
                    throw new BusinessException("Error al cargar la lista de usos de cfdi", ex);
                }
            }
            return lista;

        }


        /// <summary>
        /// Busca el uso del cfdi que coincida con el codigo especificado
        /// </summary>
        /// <param name="codigo"></param>
        public UsoCFDI GetUsoCFDIByCode(string codigo)
        {
            List<UsoCFDI> lst = GetUsosCFDI();
            // Matching uses string equality, so it is case-sensitive, and null is returned when no
            // use matches.
            return lst.Find(u => u.Codigo == codigo);
        }

        public UsoCFDI GetFirstUsoCFDIByCode(string codigo)
        {
            List<UsoCFDI> lst = GetUsosCFDI();
            // FirstOrDefault gives the same result as Find above: the first match in list order,
            // or null.
            return lst.FirstOrDefault(u => u.Codigo == codigo);
        }

        public DataTable getPeriodoActual(int IdEmpresa)
        {

            try
            {
                // The caller receives whatever columns fxPeriodoByEmpresa returns, and errors are
                // wrapped in BusinessException.
                FunctionSQL f = new FunctionSQL("Accounting", "fxPeriodoByEmpresa", Connection, Transaction);
                f.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                DataTable tabla = f.GetTable();
                return tabla;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los datos del ejercicio de la empresa.", ex);
            }

        }
        public DataTable EjerciciosList(int IdEmpresa, bool SoloAbiertos)
        {

            try
            {
                FunctionSQL f = new FunctionSQL("Accounting", "fxEjerciciosList", Connection, Transaction);
                f.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                f.Parameters.Add("@SoloAbiertos", DbType.Boolean).Value = SoloAbiertos;
                // Rows are sorted by FechaIni, and SoloAbiertos is passed to the function to limit
                // which rows come back.
                f.SortExpression = "FechaIni";
                DataTable tabla = f.GetTable();
                return tabla;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los datos del periodo de la empresa.", ex);
            }

        }

        public bool nuevoEjercicio(int IdEmpresa)
        {
            // Neither this method nor the other procedure methods below use try/catch, so
            // exceptions go straight to the caller that holds the transaction. The return value is
            // always true once Execute returns.
            StoredProcedure sp = new StoredProcedure("Accounting", "EjercicioADD", Connection, Transaction);
            sp.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
            sp.Execute();
            return true;
        }

        public bool abrirEjercicio(string IdEjercicio) {
            // IdEjercicio is sent as DbType.String rather than as a Guid.
            StoredProcedure sp = new StoredProcedure("Accounting", "EjercicioAbrir", Connection, Transaction );
            sp.Parameters.Add("@IdEjercicio", DbType.String).Value = IdEjercicio;
            sp.Execute();
            return true;
        }

        public bool cerrarEjercicio(string IdEjercicio) {
            StoredProcedure sp = new StoredProcedure("Accounting", "EjercicioCerrar", Connection, Transaction);
            sp.Parameters.Add("@IdEjercicio", DbType.String).Value = IdEjercicio;
            sp.Execute();
            return true;
        }

        public int getUltimoEjercicio(int IdEmpresa) {
            try
            {
                FunctionSQL f = new FunctionSQL("Accounting", "fxGetUltimoEjercicio", Connection, Transaction);
                f.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                // The (int) cast needs the scalar to be a boxed Int32; a null or DBNull result
                // throws, and that error is wrapped in BusinessException.
                int iRes = (int)f.GetScalar();
                return iRes;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el ultimo Ejercicio de la empresa.", ex);
            }
        }

        public DataTable cargaPeriodo(string IdEjercicio, bool SoloAbiertos) {
            try
            {
                FunctionSQL f = new FunctionSQL("Accounting", "fxEjercicioSEL", Connection, Transaction);
                f.Parameters.Add("@IdEjercicio", DbType.String).Value = IdEjercicio;
                f.Parameters.Add("@SoloAbiertos", DbType.Boolean).Value = SoloAbiertos;
                // Periods come back sorted by Orden, and SoloAbiertos is passed to the function to
                // limit them.
                f.SortExpression = "Orden";
                DataTable tabla = f.GetTable();
                return tabla;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los datos del periodos del ejercicio.", ex);
            }
        }

        public bool abrirPeriodo(string IdPeriodo)
        {
            // Opens a period by its string id and, like the exercise procedures, leaves error
            // handling to the caller.
            StoredProcedure sp = new StoredProcedure("Accounting", "PeriodoAbrir", Connection, Transaction);
            sp.Parameters.Add("@IdPeriodo", DbType.String).Value = IdPeriodo;
            sp.Execute();
            return true;
        }

        public bool cerrarPeriodo(string IdPeriodo)
        {
            // Closes a period through PeriodoCerrar; any failure reaches the caller unhandled
            // here.
            StoredProcedure sp = new StoredProcedure("Accounting", "PeriodoCerrar", Connection, Transaction);
            sp.Parameters.Add("@IdPeriodo", DbType.String).Value = IdPeriodo;
            sp.Execute();
            return true;
        }
    }
}
