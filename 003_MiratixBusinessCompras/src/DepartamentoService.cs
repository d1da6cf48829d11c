using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Miratix.Kernel.Common;

namespace Miratix.Business.Compras
{
	/// <summary>
	/// Clase de negocios para Departamento
	/// </summary>
	public class DepartamentoService : Miratix.Kernel.Business.CatalogService<DepartamentoInfo>
	{
        /// <summary>
        /// Validar la lista de Departamentos compatibles con el usuario que tiene acceso
        /// </summary>
        /// <param name="idSucursal">identity de la sucursal</param>
        public DataTable LoadList(int idSucursal)
        {
            // The empty table is only a starting value. On success it is replaced by the function
            // result, and on failure the method throws, so callers never receive this placeholder.
            DataTable tableMetadata = new DataTable();
            try
            {               
                FunctionSQL func = new FunctionSQL("Purchasing", "fxDepartamentosByUser", this.Connection);
                // The list depends on the logged-in user.
                func.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                func.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                tableMetadata = func.GetTable();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a BusinessException. The text of the original
                // exception is appended to the message.
                throw new BusinessException("Error al cargar la lista de departamentos" + ex);
            }
            return tableMetadata;
        }


        /// <summary>
        /// Validar la lista de Departamentos compatibles con el usuario que tiene acceso filtrando por idCentral
        /// </summary>
        /// <param name="idCentral">identity de la central</param>
        /// <param name="idSucursal">identity de la sucursal</param>
        public DataTable LoadListByCentralUser(int idCentral, int idSucursal)
        {
            DataTable tableMetadata = new DataTable();
            try
            {
                // This uses the same user and branch filter as LoadList, plus the central.
                // Parameter names must match those declared by the database function.
                FunctionSQL func = new FunctionSQL("Purchasing", "fxDepartamentosByCentralUser", this.Connection);
                func.Parameters.Add("@IdCentral", DbType.Int32).Value = idCentral;
                func.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                func.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                tableMetadata = func.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de departamentos" + ex);
            }
            return tableMetadata;
        }

        /// <summary>
        /// Elimina el acceso del usuario al departamento
        /// </summary>
        /// <param name="IdDepartamento">identity del departamento</param>
        /// <param name="idUsuario">identity del usuario</param>
        public void RemoverAcceso(int IdDepartamento, int idUsuario)
        {
            try
            {
                // The delete runs in this.Transaction when the service was built with one, so it
                // commits or rolls back with the caller's other changes. Without a transaction it
                // executes on its own.
                StoredProcedure sp = new StoredProcedure("[Purchasing]", "DepartamentosAccesosDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = IdDepartamento;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + ex);
            }
        }

        /// <summary>
        /// Actualiza el acceso del usuario al departamento
        /// </summary>
        /// <param name="IdDepartamento">identity del departamento</param>
        /// <param name="idUsuario">identity del usuario</param>
        public void InsertaAcceso(int IdDepartamento, int idUsuario)
        {
            try
            {
                // Granting access calls the UPD procedure, not an INS one. It also sends the
                // session user as @UserUpdate to record who made the change.
                StoredProcedure sp = new StoredProcedure("[Purchasing]", "[DepartamentosAccesosUPD]", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = IdDepartamento;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + ex);
            }
        }

        /// <summary>
        /// Cargar la lista de lo accesos por Departamento
        /// </summary>
        /// <param name="IdDepartamento">identity del departamento</param>
        public DataTable LoadAccesos(int IdDepartamento)
        {
            DataTable tableMetadata = new DataTable();
            try
            {
                FunctionSQL func = new FunctionSQL("[Purchasing]", "[fxDepartamentosAccesosLST]", this.Connection);
                func.Parameters.Add("@IdDepartamento", DbType.Int32).Value = IdDepartamento;
                tableMetadata = func.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return tableMetadata;
        }

        /// <summary>
        /// Elimina el centro de recepción de la autorización del departamento
        /// </summary>
        /// <param name="IdDepartamento">identity del departamento</param>
        /// <param name="IdCentroRecepcion">identity del centro de recepción</param>
        public void RemoveCentroRecepcion(int IdDepartamento, int IdCentroRecepcion)
        {
            try
            {
                // This enlists in the caller's transaction like the other write methods, so
                // removing a reception centre can be rolled back with related changes.
                StoredProcedure sp = new StoredProcedure("[Purchasing]", "DepartamentosCentrosRecepcionDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = IdDepartamento;
                sp.Parameters.Add("@IdCentroRecepcion", DbType.Int32).Value = IdCentroRecepcion;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + ex);
            }
        }

        /// <summary>
        /// Agrega el Centro de recepción de la autorización del departamento
        /// </summary>
        /// <param name="IdDepartamento">identity del departamento</param>
        /// <param name="IdCentroRecepcion">identity del centro de recepción</param>
        public void AddCentroRecepcion(int IdDepartamento, int IdCentroRecepcion)
        {
            try
            {
                // Adding a reception centre uses the UPD procedure and records the session user in
                // @UserUpdate.
                StoredProcedure sp = new StoredProcedure("[Purchasing]", "[DepartamentosCentrosRecepcionUPD]", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = IdDepartamento;
                sp.Parameters.Add("@IdCentroRecepcion", DbType.Int32).Value = IdCentroRecepcion;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + ex);
            }
        }

        /// <summary>
        /// Cargar la lista de los Centros de Recepción por departamento
        /// </summary>
        /// <param name="IdDepartamento">identity del departamento</param>
        public DataTable LoadCentrosRecepcion(int IdDepartamento)
        {
            DataTable tableMetadata = new DataTable();
            try
            {
                FunctionSQL func = new FunctionSQL("[Purchasing]", "[fxDepartamentosCentrosRecepcionLST]", this.Connection);
                func.Parameters.Add("@IdDepartamento", DbType.Int32).Value = IdDepartamento;
                tableMetadata = func.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return tableMetadata;
        }



        /// <summary>
        /// Elimina la categoria presupuestal de la autorización del departamento
        /// </summary>
        /// <param name="IdDepartamento">identity del departamento</param>
        /// <param name="IdCategoriaPresupuestal">identity de Categoria presupuestal</param>
        public void RemoveCategoriaPresupuestal(int IdDepartamento, int IdCategoriaPresupuestal)
        {
            try
            {
                // This is tied to the caller's transaction when one was supplied. The message in
                // the catch is specific to budget categories.
                StoredProcedure sp = new StoredProcedure("[Purchasing]", "DepartamentosCategoriasPresupuestalesDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = IdDepartamento;
                sp.Parameters.Add("@IdCategoriaPresupuestal", DbType.Int32).Value = IdCategoriaPresupuestal;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al eliminar la categoria presupuestal del departamento" + ex);
            }
        }

        /// <summary>
        /// Agrega la categoria presupuestal de la autorización del departamento
        /// </summary>
        /// <param name="IdDepartamento">identity del departamento</param>
        /// <param name="IdCategoriaPresupuestal">identity de la categoria presupuestal</param>
        public void AddCategoriaPresupuestal(int IdDepartamento, int IdCategoriaPresupuestal)
        {
            try
            {
                // Adding a budget category records the session user as @UserUpdate, the same as
                // the access and reception-centre additions.
                StoredProcedure sp = new StoredProcedure("[Purchasing]", "[DepartamentosCategoriasPresupuestalesUPD]", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = IdDepartamento;
                sp.Parameters.Add("@IdCategoriaPresupuestal", DbType.Int32).Value = IdCategoriaPresupuestal;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al agregar la categoria presupuestal al departamento" + ex);
            }
        }

        /// <summary>
        /// Cargar la lista de las categorias presupuestales por departamento
        /// </summary>
        /// <param name="IdDepartamento">identity del departamento</param>
        public DataTable LoadCategoriasPresupuestales(int IdDepartamento)
        {
            DataTable tableMetadata = new DataTable();
            try
            {
                // This returns the department's budget categories for display. It takes no user
                // filter, unlike LoadList.
                FunctionSQL func = new FunctionSQL("[Purchasing]", "[fxDepartamentosCategoriasPresupuestalesLST]", this.Connection);
                func.Parameters.Add("@IdDepartamento", DbType.Int32).Value = IdDepartamento;
                tableMetadata = func.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return tableMetadata;
        }
        /// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="DepartamentoService"/>.
		/// </summary>
		/// <param name="sessionID">Session ID</param>
		/// <param name="connection">Conexión a la base de datos</param>
		/// <param name="transaction">Transacción para el grupo de ejecuciones</param>
		public DepartamentoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Purchasing", "Departamentos", sessionID)
		{
			// The shorter constructors chain here, passing null for the transaction and, in the
			// session-only form, for the connection.
			this.Connection = connection;
			this.Transaction = transaction;
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="DepartamentoService"/>.
		/// </summary>
		/// <param name="sessionID">Session ID</param>
		/// <param name="connection">Conexión a la base de datos</param>
		public DepartamentoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="DepartamentoService"/>.
		/// </summary>
		/// <param name="sessionID">Session ID</param>
		public DepartamentoService(Guid sessionID) : this(sessionID, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="DepartamentoService"/>.
		/// </summary>
		internal DepartamentoService() : this(Guid.Empty)
		{
		}

		/// <summary>
		/// Consultar la información detallada del objeto especificado
		/// </summary>
		/// <param name="idDepartamento">ID del objeto a consultar</param>
		/// <param name="departamento">Entidad de negocio donde se guardará la información</param>
		/// <param name="checkStatus">Indica si se quiere mostrar el mensaje cuando el registro esté cancelado</param>
		public override void GetDetail(int idDepartamento, DepartamentoInfo departamento, bool checkStatus)
		{
			// base.GetDetail loads the row into ItemInfo. The field reads below depend on it, so
			// it must run first.
			base.GetDetail(idDepartamento, departamento, checkStatus);

			departamento.Nombre = ItemInfo["Nombre"].ToString();
			// Direct casts throw if the column is DBNull or of another type, so the row must carry
			// non-null integer values for IdCaja, IdCuenta and IdCentroCosto.
			departamento.IdCaja = (int)ItemInfo["IdCaja"];
			departamento.TipoPresupuesto = ItemInfo["TipoPresupuesto"].ToString();
            // A DBNull in CapturaDetallada would also make this cast throw.
            departamento.CapturaDetallada = (bool)ItemInfo["CapturaDetallada"];
			departamento.IdCuenta = (int)ItemInfo["IdCuenta"];
			departamento.IdCentroCosto = (int)ItemInfo["IdCentroCosto"];
		}
        
		/// <summary>
		/// Guarda un objeto determinado
		/// </summary>
		/// <param name="departamento"></param>
        /// <returns></returns>
        public override DepartamentoInfo Update(DepartamentoInfo departamento)
        {
            // These parameters must be added before base.Update, which executes SPUpdate. Anything
            // added after that call would not reach the procedure.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = departamento.Nombre;
            SPUpdate.Parameters.Add("@IdCaja", DbType.Int32).Value = departamento.IdCaja;
            SPUpdate.Parameters.Add("@TipoPresupuesto", DbType.String).Value = departamento.TipoPresupuesto;
            SPUpdate.Parameters.Add("@CapturaDetallada", DbType.Boolean).Value = departamento.CapturaDetallada;            
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = departamento.IdCuenta;
            SPUpdate.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = departamento.IdCentroCosto;
			return base.Update(departamento);
		}

		/// <summary>
		/// Validates the Department object
		/// </summary>
		/// <param name="departamento">Entity to be validated</param>
		/// <returns></returns>
		protected override bool ValidateInfo(DepartamentoInfo departamento)
		{
			// Whitespace-only names are rejected because of Trim. A null Nombre reaches Trim and
			// throws NullReferenceException instead of this BusinessException.
			if (departamento.Nombre.Trim() == string.Empty)
			{
				throw new BusinessException("El nombre del departamento no puede estar vacío.");
			}            

			// Base validation runs only after the name check has passed.
			return base.ValidateInfo(departamento);
		}

        /// <summary>
        /// Inicializar un nuevo objeto
        /// </summary>
        public override DepartamentoInfo Create()
        {
            return new DepartamentoInfo();
        }
	}
}
