using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
	/// <summary>
	/// Defines a service class that provides methods to access the <see cref="TipoPerDedInfo"/> objects.
	/// </summary>
	/// <remarks>This class provides methods to retrieve data from the data layer.</remarks>
    public class TipoPerDedService : CatalogService<TipoPerDedInfo>
    {
        /// <summary>
        /// Returns the earning and deduction types for a company and branch as raw rows.
        /// </summary>
        public DataTable LoadByCompania(int idcompania, int idSucursal)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxConceptoAdamCompania", Connection, Transaction);
                function.Parameters.Add("@IdCompania", DbType.Int32).Value = idcompania;
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar los tipos de percepciones, deducciones y otros pagos.", ex);
            }
        }

        /// <summary>
        /// Finds a type by code and transaction type, then loads it through the cache.
        /// </summary>
        public TipoPerDedInfo GetByTipoTransaccion(string codigo, int tipoTransaccion)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxTiposPerDedByTipoTransaccion", Connection, Transaction);
                function.Parameters.Add("@Codigo", DbType.String).Value = codigo;
                function.Parameters.Add("@TipoTransaccion", DbType.Int32).Value = tipoTransaccion;
                // The cast throws if the lookup returns no value; that failure is wrapped in a
                // business exception that names the code.
                int idTipoPerDed = (int)function.GetScalar();
                TipoPerDedService tipoPerDedService = new TipoPerDedService(SessionID, Connection, Transaction);
                return tipoPerDedService.GetDetailFromCache(idTipoPerDed);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el concepto del SAT [" + codigo + "]", ex);
            }
        }

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="TipoPerDedService"/> class using the session identifier, connection and transaction.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
		/// <param name="connection">The database connection.</param>
		/// <param name="transaction">The database transaction.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public TipoPerDedService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "TiposPerDed", sessionID)
		{
            // Connection and transaction may be null; the caller must set them before any database
            // call.
            Connection = connection;
            Transaction = transaction;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="TipoPerDedService"/> class using the session identifier and connection.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
		/// <param name="connection">The database connection.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public TipoPerDedService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="TipoPerDedService"/> class using the session identifier.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public TipoPerDedService(Guid sessionID) : this(sessionID, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="TipoPerDedService"/> class.
		/// </summary>
        internal TipoPerDedService() : this(Guid.Empty) { }
        #endregion

		#region Overrides Services Methods
		/// <summary>
		/// Retrieves an existing <see cref="TipoPerDedInfo"/> for the given identifier completed from the database.
		/// </summary>
		/// <param name="idTipoPerDed">The <see cref="TipoPerDedInfo"/> identifier to use to obtain information for.</param>
		/// <param name="tipoPerDed">An <see cref="TipoPerDedInfo"/> to use to set values from the database.</param>
		/// <param name="checkStatus">true to include the status in the select, false otherwise.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public override void GetDetail(int idTipoPerDed, TipoPerDedInfo tipoPerDed, bool checkStatus) 
		{
			// The base class fills ItemInfo first. The cast on TipoTransaccion throws if the
			// column is DBNull.
			base.GetDetail(idTipoPerDed, tipoPerDed, checkStatus);
            tipoPerDed.Descripcion = this.ItemInfo["Descripcion"].ToString();
            tipoPerDed.TipoTransaccion = (int)this.ItemInfo["TipoTransaccion"];
        }

		/// <summary>
		/// Insert or update an existing <see cref="TipoPerDedInfo"/> into/from the database.
		/// </summary>
		/// <param name="tipoPerDed">An <see cref="TipoPerDedInfo"/> to use to set values from the database or update her.</param>
		/// <exception cref="AzDbException">An error occurred while trying to update information.</exception>
        public override TipoPerDedInfo Update(TipoPerDedInfo tipoPerDed) 
		{
			// Parameters are added before base.Update runs the stored procedure.
			this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = tipoPerDed.Descripcion;
			this.SPUpdate.Parameters.Add("@TipoTransaccion", DbType.Int32).Value = tipoPerDed.TipoTransaccion;

            return base.Update(tipoPerDed);
        }

		/// <summary>
		/// Compare the values from an <see cref="TipoPerDedInfo"/> with database.
		/// </summary>
		/// <param name="tipoPerDed">An <see cref="TipoPerDedInfo"/> to use to compare with database.</param>
		/// <exception cref="AzDbArgumentException"><paramref name="tipoPerDed"/> is invalid.</exception>
        protected override bool ValidateInfo(TipoPerDedInfo tipoPerDed)
        {
            return base.ValidateInfo(tipoPerDed);
        }

		/// <summary>
		/// Creates a new instance of the <see cref="TipoPerDedInfo"/> class.
		/// </summary>
        public override TipoPerDedInfo Create()
        {
            return new TipoPerDedInfo();
        }
        #endregion
    }
}
