using System;
using System.Data;
using System.Collections.Generic;
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Miratix.Kernel.Common;


namespace Miratix.Business.Compras
{
	/// <summary>
	/// Clase de negocios para GastoTipo
	/// </summary>
	public class GastoTipoService : Miratix.Kernel.Business.CatalogService<GastoTipoInfo>
    {
        /// <summary>
        /// Validar la lista compatible con el usuario que tiene acceso con filtro de sucursal
        /// </summary>
        /// <param name="idSucursal">Identity de sucursal</param>
        public List<GastoTipoItem> LoadList(int idSucursal)
        {
            // An empty query result yields an empty list, not null.
            List<GastoTipoItem> tableMetadata = new List<GastoTipoItem>();
            try
            {
                DataTable table = new DataTable();            
                FunctionSQL func = new FunctionSQL("Purchasing", "fxGastoTiposCBO", this.Connection);
                func.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                func.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                // Fill loads into the local table, which is then mapped to GastoTipoItem. Property
                // names on the item have to line up with the returned columns for the mapping.
                func.Fill(table);
                // The result is filtered by branch and by the session user, so different users may
                // get different lists.
                tableMetadata = DataTableUtils.ToList<GastoTipoItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de tipos de requisición" + ex);
            }
            return tableMetadata;
        }
        
		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="GastoTipoService"/>.
		/// </summary>
		/// <param name="sessionID">Session ID</param>
		/// <param name="connection">Conexión a la base de datos</param>
		/// <param name="transaction">Transacción para el grupo de ejecuciones</param>
		public GastoTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Purchasing", "GastosTipos", sessionID)
		{
			this.Connection = connection;
			this.Transaction = transaction;
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="GastoTipoService"/>.
		/// </summary>
		/// <param name="sessionID">Session ID</param>
		/// <param name="connection">Conexión a la base de datos</param>
		public GastoTipoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="GastoTipoService"/>.
		/// </summary>
		/// <param name="sessionID">Session ID</param>
		public GastoTipoService(Guid sessionID) : this(sessionID, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="GastoTipoService"/>.
		/// </summary>
		internal GastoTipoService() : this(Guid.Empty)
		{
		}

		/// <summary>
		/// Consultar la información detallada del objeto especificado
		/// </summary>
		/// <param name="idGastoTipo">ID del objeto a consultar</param>
		/// <param name="gastoTipo">Entidad de negocio donde se guardará la información</param>
		/// <param name="checkStatus">Indica si se quiere mostrar el mensaje cuando el registro esté cancelado</param>
		public override void GetDetail(int idGastoTipo, GastoTipoInfo gastoTipo, bool checkStatus)
		{
			// This must run before the reads below because it loads ItemInfo.
			base.GetDetail(idGastoTipo, gastoTipo, checkStatus);

			gastoTipo.Nombre = ItemInfo["Nombre"].ToString();
			// IdCuenta and IdOperacionTipo are cast directly. A DBNull in either column throws.
			gastoTipo.IdCuenta = (int)ItemInfo["IdCuenta"];
			gastoTipo.IdOperacionTipo = (int)ItemInfo["IdOperacionTipo"];
		}

		/// <summary>
		/// Guarda un objeto determinado
		/// </summary>
		/// <param name="gastoTipo">Entidad que se guardará</param>
        public override GastoTipoInfo Update(GastoTipoInfo gastoTipo)
        {
            // These parameters are added to SPUpdate before base.Update executes it.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = gastoTipo.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = gastoTipo.IdCuenta;
            SPUpdate.Parameters.Add("@IdOperacionTipo", DbType.Int32).Value = gastoTipo.IdOperacionTipo;
			return base.Update(gastoTipo);
		}

		/// <summary>
		/// Validates the expense type object
		/// </summary>
		/// <param name="gastoTipo">Entity to be validated</param>
		/// <returns></returns>
		protected override bool ValidateInfo(GastoTipoInfo gastoTipo)
		{
			// No checks beyond the base class are applied.
			return base.ValidateInfo(gastoTipo);
		}

        /// <summary>
        /// Inicializar un nuevo objeto
        /// </summary>
        public override GastoTipoInfo Create()
        {
            return new GastoTipoInfo();
        }
	}
}
