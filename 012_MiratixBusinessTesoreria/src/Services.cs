/*
 * Data-access services for a treasury module, each bound to the "Treasury" schema and one table
 * through CatalogService<T>. Every service reads a record by calling base.GetDetail and then
 * copying columns out of ItemInfo into the typed info object. It saves a record by adding named
 * parameters to SPUpdate and then calling base.Update. Constructors chain down to one that stores
 * a connection and transaction, so services built inside another service share its transaction.
 * ConceptoService also writes and reloads tax assignment rows through their own stored procedures,
 * and EmpresaService and SucursalService merge their rows with records from the kernel security
 * services.
 */
using System;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Security;
using Miratix.Kernel.Common;

namespace Miratix.Business.Tesoreria
{	
	#region ChequeraService
	
	/// <summary>
	/// Catalog service for the "Chequeras" table; it adds the account, format and folio columns to
	/// the base catalog fields.
	/// </summary>
	public class ChequeraService : CatalogService<ChequeraInfo>
	{
		#region Constructors

        /// <summary>
        /// All other constructors end here; the one-argument form passes a null connection and null
        /// transaction, and the internal parameterless form also uses Guid.Empty as the session.
        /// </summary>
        public ChequeraService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction) : base("Treasury", "Chequeras", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}

		public ChequeraService(Guid sessionID, System.Data.IDbConnection connection) : this(sessionID, connection, null) {}

		public ChequeraService(Guid sessionID) : this(sessionID, null) {}

		internal ChequeraService() : this(Guid.Empty) {}

		#endregion

		#region Retrieval Methods

		/// <summary>
		/// base.GetDetail must run first because each line below reads ItemInfo after it; a DBNull
		/// in any integer column makes its unboxing cast throw InvalidCastException.
		/// </summary>
		public override void GetDetail(int idChequera, ChequeraInfo chequera, bool checkStatus)
		{
			base.GetDetail(idChequera, chequera, checkStatus);
			
			chequera.Nombre = ItemInfo["Nombre"].ToString();
			chequera.IdCuentaBancaria = (int)ItemInfo["IdCuentaBancaria"];
			chequera.IdFormato = (int)ItemInfo["IdFormato"];
			chequera.FolioCheque = (int)ItemInfo["FolioCheque"];
			chequera.FolioTransferencia = (int)ItemInfo["FolioTransferencia"];
		    chequera.IdCuenta = (int) ItemInfo["IdCuenta"];
        }

		#endregion
		
		#region Update

		/// <summary>
		/// Parameters are added to SPUpdate before base.Update so they travel with the base fields
		/// in the same call; each name must match a parameter of the table's update procedure.
		/// </summary>
		public override ChequeraInfo Update(ChequeraInfo chequera)
		{
			SPUpdate.Parameters.Add("@Nombre", System.Data.DbType.String).Value = chequera.Nombre;
			SPUpdate.Parameters.Add("@IdCuentaBancaria", System.Data.DbType.Int32).Value = chequera.IdCuentaBancaria;
			SPUpdate.Parameters.Add("@IdFormato", System.Data.DbType.Int32).Value = chequera.IdFormato;
			SPUpdate.Parameters.Add("@FolioCheque", System.Data.DbType.Int32).Value = chequera.FolioCheque;
            SPUpdate.Parameters.Add("@FolioTransferencia", System.Data.DbType.Int32).Value = chequera.FolioTransferencia;
            SPUpdate.Parameters.Add("@IdCuenta", System.Data.DbType.Int32).Value = chequera.IdCuenta;
            return base.Update(chequera);			
		}
        #endregion

		#region Validation Methods

		/// <summary>
		/// No checks beyond the base class; extra rules for this catalog would go here.
		/// </summary>
		protected override bool ValidateInfo(ChequeraInfo chequera)
		{
			return base.ValidateInfo(chequera);
		}

		#endregion

        /// <summary>
        /// Returns a new, unsaved info object with default field values.
        /// </summary>
        public override ChequeraInfo Create()
        {
            return new ChequeraInfo();
        }
	}
	#endregion
	
	#region ConceptoService
	
	/// <summary>
	/// Catalog service for the "Conceptos" table; besides name and account, each concept carries a
	/// list of tax assignments kept in a separate table.
	/// </summary>
	public class ConceptoService : CatalogService<ConceptoInfo>
	{
        /// <summary>
        /// Replaces Concepto.Impuestos with the rows returned by the table function
        /// fxConceptosImpuestos, then fills each row's Impuesto from the tax cache. It uses this
        /// service's Connection and Transaction, so inside a transaction it sees rows written
        /// earlier in it. Any failure is rethrown as a BusinessException carrying the concept id,
        /// with the original as inner exception.
        /// </summary>
        private void LoadImpuestos(int idConcepto, ConceptoInfo Concepto)
        {
            try
            {
                FunctionSQL functionsql = new FunctionSQL("Treasury", "fxConceptosImpuestos", Connection, Transaction);

                functionsql.Parameters.Add("@IdConcepto", System.Data.DbType.Int32).Value = idConcepto;

                System.Data.DataTable Result = functionsql.GetTable();

                Concepto.Impuestos = Result.ToList<ImpuestoAsignacionInfo>();

                Concepto.Impuestos
                    .ForEach(i =>
                                 {
                                     // A new ImpuestoService is built for each row, sharing the
                                     // session, connection and transaction; an empty result list
                                     // creates none.
                                     ImpuestoService impuestoService = new ImpuestoService(SessionID, Connection, Transaction);


                                     i.Impuesto = impuestoService.GetDetailFromCache(i.IdImpuesto);
                                 });
            }
            catch (Exception Ex)
	        {
		        throw new BusinessException("Error al cargar los impuestos del concepto: " + idConcepto, Ex);
	        }	
        }


        /// <summary>
        /// Writes the tax assignment changes for one concept, using each row's State. Deletes run
        /// first, then inserts and updates, so a key deleted and added again in one save ends up
        /// present. Rows with any other State are skipped.
        /// </summary>
        private void UpdateImpuestos(int IdConcepto, ConceptoInfo Concepto)
        {
            try
            {
                

                // Only rows already stored, with IdImpuesto > 0, reach the delete procedure. The
                // delete key is concept, tax and TipoAplicacion, so the same tax under another
                // TipoAplicacion stays. For example, with IdConcepto 7, IdImpuesto 3 and
                // TipoAplicacion "A", only that one row is removed.
                Concepto.Impuestos
                    .FindAll(i => i.State == "DELETED" && i.IdImpuesto > 0)
                    .ForEach(i =>
                    {
                        StoredProcedure spConceptoImpuestoDelete = new StoredProcedure("Treasury", "ConceptosImpuestosDEL", Connection, Transaction);
                        spConceptoImpuestoDelete.Parameters.Add("@IdConcepto", System.Data.DbType.Int32).Value = IdConcepto;
                        spConceptoImpuestoDelete.Parameters.Add("@IdImpuesto", System.Data.DbType.Int32).Value = i.IdImpuesto;
                        spConceptoImpuestoDelete.Parameters.Add("@TipoAplicacion", System.Data.DbType.String).Value = i.TipoAplicacion;
                        spConceptoImpuestoDelete.Execute();
                    });


                // ADDED and MODIFIED rows both go through ConceptosImpuestosUPD with every field,
                // so that procedure must handle both a new key and an existing one.
                Concepto.Impuestos
                    .FindAll(i => i.State == "ADDED" || i.State == "MODIFIED")
                    .ForEach(i =>
                    {
                        StoredProcedure spConceptoImpuestoUpdate = new StoredProcedure("Treasury", "ConceptosImpuestosUPD", Connection, Transaction);
                        spConceptoImpuestoUpdate.Parameters.Add("@IdConcepto", System.Data.DbType.Int32).Value = IdConcepto;
                        spConceptoImpuestoUpdate.Parameters.Add("@IdImpuesto", System.Data.DbType.Int32).Value = i.IdImpuesto;
                        spConceptoImpuestoUpdate.Parameters.Add("@Base", System.Data.DbType.Decimal).Value = i.Base;
                        spConceptoImpuestoUpdate.Parameters.Add("@TasaOCuota", System.Data.DbType.Decimal).Value = i.TasaOCuota;
                        spConceptoImpuestoUpdate.Parameters.Add("@TipoCalculo", System.Data.DbType.String).Value = i.TipoCalculo;
                        spConceptoImpuestoUpdate.Parameters.Add("@OrdenCalculo", System.Data.DbType.Int32).Value = i.OrdenCalculo;
                        spConceptoImpuestoUpdate.Parameters.Add("@TipoAplicacion", System.Data.DbType.String).Value = i.TipoAplicacion;
                        spConceptoImpuestoUpdate.Execute();
                    });
                
            }
            catch (Exception Ex)
            {
                throw new BusinessException("Error al guardar los impuestos del concepto: " + IdConcepto, Ex);
            }
        }


		#region Constructors

        public ConceptoService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Treasury", "Conceptos", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}

        public ConceptoService(Guid sessionID, System.Data.IDbConnection connection) : this(sessionID, connection, null) {}

		public ConceptoService(Guid sessionID) : this(sessionID, null) {}

		internal ConceptoService() : this(Guid.Empty) {}

		#endregion

		#region Retrieval Methods

		/// <summary>
		/// Tax rows are loaded only after the scalar fields are set; a failure there surfaces as
		/// the BusinessException from LoadImpuestos.
		/// </summary>
		public override void GetDetail(int idConcepto, ConceptoInfo concepto, bool checkStatus)
		{
			base.GetDetail(idConcepto, concepto, checkStatus);
			
			concepto.Nombre = ItemInfo["Nombre"].ToString();
            concepto.IdCuenta = (int)ItemInfo["IdCuenta"];

            LoadImpuestos(idConcepto, concepto);
		}

		#endregion
		
		#region Update

		/// <summary>
		/// The base update runs first so that bcConcepto.Identity is known before any tax row is
		/// written. For a new concept, that is the identity the update just assigned.
		/// </summary>
		public override ConceptoInfo Update(ConceptoInfo concepto)
        {
            SPUpdate.Parameters.Add("@Nombre", System.Data.DbType.String).Value = concepto.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", System.Data.DbType.Int32).Value = concepto.IdCuenta;
			ConceptoInfo bcConcepto = base.Update(concepto);

            // The tax list is read from the argument, not from the returned object, and written
            // under the returned identity.
            UpdateImpuestos(bcConcepto.Identity, concepto);
            // Reloading puts the rows as stored, from the database, back onto the returned object,
            // including any the procedures changed.
            LoadImpuestos(bcConcepto.Identity, bcConcepto);
            return bcConcepto;			
		}
        #endregion

		#region Validation Methods

		protected override bool ValidateInfo(ConceptoInfo concepto)
		{
			return base.ValidateInfo(concepto);
		}

		#endregion

        public override ConceptoInfo Create()
        {
            return new ConceptoInfo();
        }
	}
	#endregion

    #region EmpresaService

    /// <summary>
    /// Catalog service for the "Empresas" table, which adds an account to a company record kept by
    /// the kernel security module.
    /// </summary>
    public class EmpresaService : CatalogService<EmpresaInfo>
    {
        #region Constructors

        public EmpresaService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Treasury", "Empresas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public EmpresaService(Guid sessionID, System.Data.IDbConnection connection) : this(sessionID, connection, null) { }

        public EmpresaService(Guid sessionID) : this(sessionID, null) { }

        internal EmpresaService() : this(Guid.Empty) { }

        #endregion

        #region Retrieval Methods

        /// <summary>
        /// If the treasury row exists, the treasury fields and the kernel record are both loaded.
        /// If it does not, only the kernel record is loaded and its Code is copied, so a company
        /// with no treasury row can still be opened; IdCuenta then keeps its default value.
        /// </summary>
        public override void GetDetail(int idEmpresa, EmpresaInfo empresa, bool checkStatus)
        {
            if (Exists(idEmpresa))
            {
                base.GetDetail(idEmpresa, empresa, checkStatus);
                
                empresa.IdCuenta = (int)ItemInfo["IdCuenta"];
                
                // The kernel service is named in full because this class has the same short name;
                // passing true for checkStatus applies the kernel's status check to the base
                // record.
                var EmpresaService = new Miratix.Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
                EmpresaService.GetDetail(empresa.Identity, empresa.EmpresaBase, true);
            }
            else
            {
                var EmpresaService = new Miratix.Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
                EmpresaService.GetDetail(idEmpresa, empresa.EmpresaBase, true);
                
                // Without the treasury row, the base call never sets Code, so it is taken from the
                // kernel record.
                empresa.Code = empresa.EmpresaBase.Code;
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Only IdCuenta is sent beyond the base fields; the company's other data lives in the
        /// kernel record and is not saved here.
        /// </summary>
        public override EmpresaInfo Update(EmpresaInfo empresa)
		{
			SPUpdate.Parameters.Add("@IdCuenta", System.Data.DbType.Int32).Value = empresa.IdCuenta;
			return base.Update(empresa);			
		}
        #endregion

        #region Validation Methods

        /// <summary>
        /// No checks beyond the base class.
        /// </summary>
        protected override bool ValidateInfo(EmpresaInfo empresa)
        {
            return base.ValidateInfo(empresa);
        }

        #endregion

        public override EmpresaInfo Create()
        {
            return new EmpresaInfo();
        }
    }
    #endregion

    #region OperacionTipoService

    /// <summary>
    /// Catalog service for the "OperacionesTipos" table; it also manages which users may use each
    /// operation type.
    /// </summary>
    public class OperacionTipoService : CatalogService<OperacionTipoInfo>
    {
        #region Metodos Personalizados

        /// <summary>
        /// Returns the operation types offered to the current session user in one branch, taking
        /// the user id from Session.User.Identity. The call uses Connection without Transaction. A
        /// failure is rethrown with the original exception's text appended to the message rather
        /// than kept as inner exception.
        /// </summary>
        public DataTable LoadListByUser(int IdSucursal)
        {
            DataTable dt = new DataTable();
            try
            {
                FunctionSQL fnList = new FunctionSQL("[Treasury]", "[fxOperacionesTiposCBO]", Connection);
                fnList.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = Session.User.Identity;
                fnList.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = IdSucursal;
                dt = fnList.GetTable();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }

            return dt;
        }

        /// <summary>
        /// Lists the user access rows for one operation type through fxOperacionesTiposAccesosLST;
        /// failures are rethrown as a plain Exception with the original's full text.
        /// </summary>
        public DataTable LoadAccesos(int IdOperacionTipo)
        {
            DataTable dt = new DataTable();
            try
            {
                FunctionSQL fnList = new FunctionSQL("Treasury", "fxOperacionesTiposAccesosLST", Connection);
                fnList.Parameters.Add("@IdOperacionTipo", System.Data.DbType.Int32).Value = IdOperacionTipo;
                dt = fnList.GetTable();

            }catch(Exception ex)
            {
                throw new Exception("Error al consultar el acceso de usuarios al tipo de operación " + ex.ToString());
            }

            return dt;
        }

        /// <summary>
        /// Grants one user access to one operation type. It runs inside this service's Transaction,
        /// so the grant is undone if the caller rolls back.
        /// </summary>
        public void InsertarAcceso(int IdOperacionTipo, int IdUsuario)
        {
            try
            {
                StoredProcedure spInsert = new StoredProcedure("Treasury", "OperacionesTiposAccesosINS", Connection, Transaction);
                spInsert.Parameters.Add("@IdOperacionTipo", System.Data.DbType.Int32).Value = IdOperacionTipo;
                spInsert.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = IdUsuario;
                spInsert.Execute();
            }catch(Exception ex)
            {
                throw new Exception("Error al insertar el acceso " + ex.ToString());
            }
        }

        /// <summary>
        /// Removes one user's access to one operation type; it uses the same transaction rules as
        /// InsertarAcceso.
        /// </summary>
        public void RemoverAcceso(int IdOperacionTipo, int IdUsuario)
        {
            try
            {
                StoredProcedure spEliminar = new StoredProcedure("Treasury", "OperacionesTiposAccesosDEL", Connection, Transaction);
                spEliminar.Parameters.Add("@IdOperacionTipo", System.Data.DbType.Int32).Value = IdOperacionTipo;
                spEliminar.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = IdUsuario;
                spEliminar.Execute();
            }
            catch(Exception ex)
            {
                throw new Exception("Error al eliminar el acceso " + ex.ToString());
            }
        }
        #endregion
        #region Constructors

        public OperacionTipoService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction) : base("Treasury", "OperacionesTipos", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}

		public OperacionTipoService(Guid sessionID, System.Data.IDbConnection connection) : this(sessionID, connection, null) {}

		public OperacionTipoService(Guid sessionID) : this(sessionID, null) {}

		internal OperacionTipoService() : this(Guid.Empty) {}

		#endregion

		#region Retrieval Methods

		/// <summary>
		/// Interno and Desglozado are unboxed as bool, so those columns must hold bit values that
		/// are not null.
		/// </summary>
		public override void GetDetail(int idOperacionTipo, OperacionTipoInfo operacionTipo, bool checkStatus)
		{
			base.GetDetail(idOperacionTipo, operacionTipo, checkStatus);
			
			operacionTipo.Nombre = ItemInfo["Nombre"].ToString();
			operacionTipo.Afectador = ItemInfo["Afectador"].ToString();
			operacionTipo.Interno = (bool) ItemInfo["Interno"];
            operacionTipo.Desglozado = (bool)ItemInfo["Desglozado"];
            operacionTipo.IdRacTit = (int)ItemInfo["IdRacTit"];
            operacionTipo.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

		#endregion
		
		#region Update

		/// <summary>
		/// Sends the same six fields that GetDetail reads, so a record read and saved again keeps
		/// all of them.
		/// </summary>
		public override OperacionTipoInfo Update(OperacionTipoInfo operacionTipo)
		{
			SPUpdate.Parameters.Add("@Nombre", System.Data.DbType.String).Value = operacionTipo.Nombre;
			SPUpdate.Parameters.Add("@Afectador", System.Data.DbType.String).Value = operacionTipo.Afectador;
			SPUpdate.Parameters.Add("@Interno", System.Data.DbType.Boolean).Value = operacionTipo.Interno;
            SPUpdate.Parameters.Add("@Desglozado", System.Data.DbType.Boolean).Value = operacionTipo.Desglozado;
            SPUpdate.Parameters.Add("@IdRacTit", System.Data.DbType.Int32).Value = operacionTipo.IdRacTit;
            SPUpdate.Parameters.Add("@IdCuenta", System.Data.DbType.Int32).Value = operacionTipo.IdCuenta;
            return base.Update(operacionTipo);			
		}
        #endregion

		#region Validation Methods

		/// <summary>
		/// No checks beyond the base class.
		/// </summary>
		protected override bool ValidateInfo(OperacionTipoInfo operacionTipo)
		{
			return base.ValidateInfo(operacionTipo);
		}

		#endregion

        public override OperacionTipoInfo Create()
        {
            return new OperacionTipoInfo();
        }
	}
	#endregion

    #region PagoTipoService

    /// <summary>
    /// Catalog service for the "PagosTipo" table; each payment type points to an operation type and
    /// an account.
    /// </summary>
    public class PagoTipoService : CatalogService<PagoTipoInfo>
    {
        #region Constructors

        public PagoTipoService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction) : base("Treasury", "PagosTipo", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public PagoTipoService(Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public PagoTipoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal PagoTipoService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Retrieval Methods

        /// <summary>
        /// Returns the payment types for one branch through fxPagosTipoCBO, using Connection
        /// without Transaction. Errors are rethrown with the original's text in the message.
        /// </summary>
        public DataTable LoadList(int idSUcursal)
        {
            DataTable dt = new DataTable();
            try
            {
                FunctionSQL fnList = new FunctionSQL("Treasury", "[fxPagosTipoCBO]", Connection);
                fnList.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = idSUcursal;
                dt = fnList.GetTable();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }

            return dt;
        }
        
        /// <summary>
        /// Interno is unboxed as bool and the id columns as int, so none of them may be null in the
        /// row.
        /// </summary>
        public override void GetDetail(int idPagoTipo, PagoTipoInfo pagoTipo, bool checkStatus)
        {
            base.GetDetail(idPagoTipo, pagoTipo, checkStatus);

            pagoTipo.Nombre = ItemInfo["Nombre"].ToString();
            pagoTipo.IdOperacionTipo = (int)ItemInfo["IdOperacionTipo"];
            pagoTipo.Interno = (bool)ItemInfo["Interno"];
            pagoTipo.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        #endregion

        #region Update

        /// <summary>
        /// Adds the four payment type fields before the base update; the names must match the
        /// update procedure's parameters.
        /// </summary>
        public override PagoTipoInfo Update(PagoTipoInfo pagoTipo)
        {
            SPUpdate.Parameters.Add("@Nombre", System.Data.DbType.String).Value = pagoTipo.Nombre;
            SPUpdate.Parameters.Add("@IdOperacionTipo", System.Data.DbType.Int32).Value = pagoTipo.IdOperacionTipo;
            SPUpdate.Parameters.Add("@Interno", System.Data.DbType.Boolean).Value = pagoTipo.Interno;
            SPUpdate.Parameters.Add("@IdCuenta", System.Data.DbType.Int32).Value = pagoTipo.IdCuenta;
            return base.Update(pagoTipo);
        }
        #endregion

        #region Validation Methods

        /// <summary>
        /// No checks beyond the base class.
        /// </summary>
        protected override bool ValidateInfo(PagoTipoInfo pagoTipo)
        {
            return base.ValidateInfo(pagoTipo);
        }

        #endregion

        public override PagoTipoInfo Create()
        {
            return new PagoTipoInfo();
        }
    }
    #endregion

    #region SucursalService

    /// <summary>
    /// Catalog service for the "Sucursales" table, which adds a default cash box and an account to
    /// a branch record kept by the kernel security module.
    /// </summary>
    public class SucursalService : CatalogService<SucursalInfo>
    {
        #region Constructors

        public SucursalService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Treasury", "Sucursales", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public SucursalService(Guid sessionID, System.Data.IDbConnection connection) : this(sessionID, connection, null) { }

        public SucursalService(Guid sessionID) : this(sessionID, null) { }

        internal SucursalService() : this(Guid.Empty) { }

        #endregion

        #region Retrieval Methods

        /// <summary>
        /// Follows the same two-branch pattern as EmpresaService.GetDetail, but both branches pass
        /// idSucursal and false for checkStatus to the kernel service. A branch with no treasury
        /// row returns kernel data and its Code only.
        /// </summary>
        public override void GetDetail(int idSucursal, SucursalInfo sucursal, bool checkStatus)
        {
            if(Exists(idSucursal))
            {
                base.GetDetail(idSucursal, sucursal, checkStatus);
                
                sucursal.IdCajaPredeterminada = (int)ItemInfo["IdCajaPredeterminada"];
                sucursal.IdCuenta = (int)ItemInfo["IdCuenta"];

                var SucursalService = new Miratix.Kernel.Security.SucursalService(SessionID, Connection, Transaction);
                SucursalService.GetDetail(idSucursal, sucursal.SucursalBase, false);
            }
            else
            {
                var SucursalService = new Miratix.Kernel.Security.SucursalService(SessionID, Connection, Transaction);
                SucursalService.GetDetail(idSucursal, sucursal.SucursalBase, false);
                
                sucursal.Code = sucursal.SucursalBase.Code;
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Only the default cash box and account are written beyond the base fields; the rest of
        /// the branch belongs to the kernel record.
        /// </summary>
        public override SucursalInfo Update(SucursalInfo sucursal)
        {
            SPUpdate.Parameters.Add("@IdCajaPredeterminada", System.Data.DbType.Int32).Value = sucursal.IdCajaPredeterminada;
            SPUpdate.Parameters.Add("@IdCuenta", System.Data.DbType.Int32).Value = sucursal.IdCuenta;
            return base.Update(sucursal);
        }

        #endregion

        #region Validation Methods

        /// <summary>
        /// No checks beyond the base class.
        /// </summary>
        protected override bool ValidateInfo(SucursalInfo sucursal)
        {
            return base.ValidateInfo(sucursal);
        }

        #endregion

        public override SucursalInfo Create()
        {
            return new SucursalInfo();
        }
                
    }
    #endregion

    #region CuentaPorPagarFacade

    /// <summary>
    /// Facade over CuentaPorPagarService that adds one operation managing its own connection and
    /// transaction.
    /// </summary>
    public class CuentaPorPagarFacade : Kernel.Business.DocumentFacade<CuentaPorPagarInfo, CuentaPorPagarDetail, CuentaPorPagarService>
    {
        public CuentaPorPagarFacade() : base(new CuentaPorPagarService()) { }


        /// <summary>
        /// The session is validated before any connection opens. The work then runs in a new
        /// transaction that is committed on success or rolled back before HandlException is called
        /// on any error. The connection is closed in every case.
        /// </summary>
        public void FotografiaEstadoCuenta(Guid sessionID, DateTime Fecha)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                Transaction = Connection.BeginTransaction();
                // The service receives this facade's connection and transaction, so everything
                // FotografiaEstadoCuenta writes commits or rolls back as one unit.
                CuentaPorPagarService svc = new CuentaPorPagarService(sessionID, Connection, Transaction);
                svc.FotografiaEstadoCuenta(Fecha);
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.Rollback();
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }


    }
    #endregion

    #region ContrareciboFacade

/// <summary>
/// Facade over ContrareciboService with no members beyond those of DocumentFacade.
/// </summary>
public class ContrareciboFacade : Kernel.Business.DocumentFacade<ContrareciboInfo, ContrareciboDetail, ContrareciboService>
	{
		public ContrareciboFacade() : base(new ContrareciboService()) {}
	}
	#endregion

    
}
