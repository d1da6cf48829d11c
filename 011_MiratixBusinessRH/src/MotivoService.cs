using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;


namespace Miratix.Business.RH
{
	/// <summary>
	/// Defines a service class that provides methods to access the <see cref="MotivoInfo"/> objects.
	/// </summary>
	/// <remarks>This class provides methods to retrieve data from the data layer.</remarks>
    public class MotivoService : CatalogService<MotivoInfo>
    {
        /// <summary>
        /// Regresa un DataTable que contiene los motivos de checadas manuales
        /// </summary>
        /// <param name="idSucursal">Identificador de la sucursal</param>
        /// <returns>DataTable con los motivos de checadas manuales</returns>
        public DataTable LoadCbo(int idSucursal)
        {
            // Builds the list of manual clock-in reasons for the current user and branch, so the
            // user ID comes from the session rather than from a parameter.
            try
            {
                FunctionSQL funcion = new FunctionSQL("RH", "fxMotivosCBO", Connection, Transaction);
                // Needs a loaded session with a user; a missing session fails here and is wrapped
                // in a business exception.
                funcion.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                funcion.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

                return funcion.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los motivos de checadas manuales", ex);
            }
        }

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="MotivoService"/> class using the session identifier, connection and transaction.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
		/// <param name="connection">The database connection.</param>
		/// <param name="transaction">The database transaction.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public MotivoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "Motivos", sessionID) 
		{
            // Connection and transaction may be null; the caller must set them before any database
            // call.
            Connection = connection;
            Transaction = transaction;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="MotivoService"/> class using the session identifier and connection.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
		/// <param name="connection">The database connection.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public MotivoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MotivoService"/> class using the session identifier.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public MotivoService(Guid sessionID) : this(sessionID, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MotivoService"/> class.
		/// </summary>
        internal MotivoService() : this(Guid.Empty) { }
        #endregion

		#region Overrides Services Methods
		/// <summary>
		/// Retrieves an existing <see cref="MotivoInfo"/> for the given identifier completed from the database.
		/// </summary>
		/// <param name="idMotivo">The <see cref="MotivoInfo"/> identifier to use to obtain information for.</param>
		/// <param name="motivo">An <see cref="MotivoInfo"/> to use to set values from the database.</param>
		/// <param name="checkStatus">true to include the status in the select, false otherwise.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public override void GetDetail(int idMotivo, MotivoInfo motivo, bool checkStatus) 
		{
			// The base class fills ItemInfo first, so the extra columns are read after it returns.
			base.GetDetail(idMotivo, motivo, checkStatus);
            motivo.Nombre = this.ItemInfo["Nombre"].ToString();
            motivo.Descripcion = this.ItemInfo["Descripcion"].ToString();
        }

		/// <summary>
		/// Insert or update an existing <see cref="MotivoInfo"/> into/from the database.
		/// </summary>
		/// <param name="motivo">An <see cref="MotivoInfo"/> to use to set values from the database or update her.</param>
		/// <exception cref="AzDbException">An error occurred while trying to update information.</exception>
        public override MotivoInfo Update(MotivoInfo motivo) 
		{
			// Parameters are added before base.Update runs the stored procedure.
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = motivo.Nombre;
			this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = motivo.Descripcion;

            return base.Update(motivo);
        }

		/// <summary>
		/// Compare the values from an <see cref="MotivoInfo"/> with database.
		/// </summary>
		/// <param name="motivo">An <see cref="MotivoInfo"/> to use to compare with database.</param>
		/// <exception cref="AzDbArgumentException"><paramref name="motivo"/> is invalid.</exception>
        protected override bool ValidateInfo(MotivoInfo motivo)
        {
            // Adds no checks beyond the base validation.
            return base.ValidateInfo(motivo);
        }

		/// <summary>
		/// Creates a new instance of the <see cref="MotivoInfo"/> class.
		/// </summary>
        public override MotivoInfo Create()
        {
            return new MotivoInfo();
        }
        #endregion
    }
}
