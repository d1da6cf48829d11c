using System;
using System.Data;
using Miratix.Business.Tesoreria;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Miratix.Kernel.Common;

namespace Miratix.Business.Compras
{
	/// <summary>
	/// Clase de negocios para Operación Tipo
	/// </summary>
	public class OperacionTipoService : Miratix.Kernel.Business.CatalogService<OperacionTipoInfo>
    {
        /// <summary>
        /// Obtiene la información que se utiliza como 'DataSource' en los combos, 
        /// considerando los tipos de operación a los que tiene acceso el usuario.
        /// </summary>
        /// <param name="idSucursal">Identity de la sucursal</param>
        /// <returns>Resultado de la consulta</returns>
        public DataTable LoadListByUser(int idSucursal)
        {
            DataTable tableMetadata = new DataTable();
            try
            {
                // The combo source is filtered by branch and the session user.
                FunctionSQL func = new FunctionSQL("Purchasing", "fxOperacionesTiposCBO", this.Connection);
                func.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                func.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                tableMetadata = func.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de tipo de operaciones" + ex);
            }
            return tableMetadata;
        }
        /// <summary>
        /// Obtiene la información del acceso de usuarios por tipo de operación.
        /// </summary>
        /// <param name="IdOperacionTipo"> Identity del tipo de operación </param>
        /// <returns>Resultado de la consulta</returns>
        public DataTable LoadAccesos(int IdOperacionTipo)
        {
            DataTable tableMetadata = new DataTable();
            try
            {
                // This lists the user accesses for one operation type and takes no user filter.
                FunctionSQL func = new FunctionSQL("Purchasing", "fxOperacionesTiposAccesosLST", this.Connection);
                func.Parameters.Add("@IdOperacionTipo", DbType.Int32).Value = IdOperacionTipo;
                tableMetadata = func.GetTable();
            }
            catch (Exception ex)
            {
                // This wraps the error in a plain Exception, not BusinessException, so handlers
                // that catch only BusinessException will not catch it.
                throw new Exception("Error al consultar el acceso de usuarios al tipo de operación " + ex);
            }
            return tableMetadata;
        }
        /// <summary>
        /// Ejecuta almacenado para insertar el acceso de un usuario al tipo de operación.
        /// </summary>
        /// <param name="IdOperacionTipo"> Identity del tipo de operación </param>
        /// <param name="IdUsuario"> Identity de Usuarios </param>
        public void InsertarAcceso(int IdOperacionTipo, int IdUsuario)
        {
            try
            {
                // The insert uses an INS procedure and sends no @UserUpdate, unlike the department
                // access methods.
                StoredProcedure sp = new StoredProcedure("Purchasing", "OperacionesTiposAccesosINS", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdOperacionTipo", DbType.Int32).Value = IdOperacionTipo;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = IdUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                // Failures here also surface as plain Exception.
                throw new Exception("Error al insertar el acceso " + ex);
            }
        }
        /// <summary>
        /// Elimina el acceso del usuario al tipo de operación
        /// </summary>
        /// <param name="IdOperacionTipo">Identity del tipo de operación </param>
        /// <param name="IdUsuario">Identity de Usuarios </param>
        public void RemoverAcceso(int IdOperacionTipo, int IdUsuario)
        {
            try
            {
                // The delete runs in the caller's transaction when one was supplied.
                StoredProcedure sp = new StoredProcedure("Purchasing", "OperacionesTiposAccesosDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdOperacionTipo", DbType.Int32).Value = IdOperacionTipo;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = IdUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                // Failures here also surface as plain Exception.
                throw new Exception(
                    "Error al eliminar el acceso " + ex);
            }
        }
        #region Constructors

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="OperacionTipoService"/>.
        /// </summary>
        /// <param name="sessionID">Session ID</param>
        /// <param name="connection">Conexión a la base de datos</param>
        /// <param name="transaction">Transacción para el grupo de ejecuciones</param>
        public OperacionTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Purchasing", "OperacionesTipos", sessionID) 
		{
			// The shorter constructors chain here with null for the transaction and, in the
			// session-only form, for the connection.
			this.Connection = connection;
			this.Transaction = transaction;
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="OperacionTipoService"/>.
		/// </summary>
		/// <param name="sessionID">Session ID</param>
		/// <param name="connection">Conexión a la base de datos</param>
		public OperacionTipoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="OperacionTipoService"/>.
		/// </summary>
		/// <param name="sessionID">Session ID</param>
		public OperacionTipoService(Guid sessionID) : this(sessionID, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="OperacionTipoService"/>.
		/// </summary>
		internal OperacionTipoService() : this(Guid.Empty)
		{
		}
		#endregion Constructors

		/// <summary>
		/// Consultar la información detallada del objeto especificado
		/// </summary>
		/// <param name="idOperacionTipo">ID del objeto a consultar</param>
		/// <param name="operacionTipo">Entidad de negocio donde se guardará la información</param>
		/// <param name="checkStatus">Indica si se quiere mostrar el mensaje cuando el registro esté cancelado</param>
		public override void GetDetail(int idOperacionTipo, OperacionTipoInfo operacionTipo, bool checkStatus)
		{
			// This must run first, because it fills ItemInfo for the reads below.
			base.GetDetail(idOperacionTipo, operacionTipo, checkStatus);

			operacionTipo.Nombre = ItemInfo["Nombre"].ToString();
			operacionTipo.Interno = (bool)ItemInfo["Interno"];
            // Zero or a negative value means no linked treasury operation type. In that case
            // operacionTipo.OperacionTipo is left as it was.
            int IdOperacionBase = (int)ItemInfo["IdOperacionTipoTreasury"];

            if (IdOperacionBase > 0)
            {
                //Consultar la información del tipo de operación en tesorería
                Miratix.Business.Tesoreria.OperacionTipoService opretacionBaseService = new Miratix.Business.Tesoreria.OperacionTipoService(this.SessionID, this.Connection, this.Transaction);
                // checkStatus is passed as false, so a linked treasury record is loaded without
                // the status check, whatever the caller asked for.
                opretacionBaseService.GetDetail(IdOperacionBase, operacionTipo.OperacionTipo, false);
            }
		}

		/// <summary>
		/// Guarda un objeto determinado
		/// </summary>
		/// <param name="operacionTipo">Entidad que se guardará</param>
		/// <returns></returns>
		public override OperacionTipoInfo Update(OperacionTipoInfo operacionTipo)
		{
			//Actualizar el tipo de operación de tesorería
			Miratix.Business.Tesoreria.OperacionTipoService OperacionTipoService = new Miratix.Business.Tesoreria.OperacionTipoService(this.SessionID, this.Connection, this.Transaction);
            // Name, Interno, branch and company are copied onto the treasury record so both
            // records stay aligned.
            operacionTipo.OperacionTipo.Nombre = operacionTipo.Nombre;
            // The treasury record is always saved with Afectador "C", whatever value it held
            // before.
            operacionTipo.OperacionTipo.Afectador = "C";
            operacionTipo.OperacionTipo.Interno = operacionTipo.Interno;
            operacionTipo.OperacionTipo.IdBranch = operacionTipo.IdBranch;
            operacionTipo.OperacionTipo.IdCompany = operacionTipo.IdCompany;
            // The treasury record is saved first because its Identity is needed for
            // @IdOperacionTipoTreasury. On a first save that identity comes from this call.
            operacionTipo.OperacionTipo = OperacionTipoService.Update(operacionTipo.OperacionTipo);

			//parametros de salida, entrada y entrada/salida se hereda de la transacción principal
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = operacionTipo.Nombre;

            // This links the purchasing record to the treasury record saved just above.
            SPUpdate.Parameters.Add("@IdOperacionTipoTreasury", DbType.Int32).Value = operacionTipo.OperacionTipo.Identity;            
			SPUpdate.Parameters.Add("@Interno", DbType.Boolean).Value = operacionTipo.Interno;
			// Both saves share one transaction when one was supplied, so a failure here can roll
			// back the treasury update as well.
			return base.Update(operacionTipo);
		}

		/// <summary>
		/// Validates the Operation object
		/// </summary>
		/// <param name="operacionTipo">Entity to be validated</param>
		/// <returns></returns>
		protected override bool ValidateInfo(OperacionTipoInfo operacionTipo)
		{
			// No checks beyond the base class are applied.
			return base.ValidateInfo(operacionTipo);
		}
        
        /// <summary>
        /// Inicializar un nuevo objeto
        /// </summary>
        public override OperacionTipoInfo Create()
        {
            return new OperacionTipoInfo();
        }
	}
}
