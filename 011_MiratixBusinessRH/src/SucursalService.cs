using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

using SucurService = Miratix.Kernel.Security;

namespace Miratix.Business.RH
{
	/// <summary>
	/// Defines a service class that provides methods to access the <see cref="SucursalInfo"/> objects.
	/// </summary>
	/// <remarks>This class provides methods to retrieve data from the data layer.</remarks>
    public class SucursalService : CatalogService<SucursalInfo>
    {
        #region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="SucursalService"/> class using the session identifier, connection and transaction.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
		/// <param name="connection">The database connection.</param>
		/// <param name="transaction">The database transaction.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public SucursalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "Sucursales", sessionID) {
            // Connection and transaction may be null; the caller must set them before any database
            // call.
            Connection = connection;
            Transaction = transaction;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SucursalService"/> class using the session identifier and connection.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
		/// <param name="connection">The database connection.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public SucursalService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="SucursalService"/> class using the session identifier.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public SucursalService(Guid sessionID) : this(sessionID, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="SucursalService"/> class.
		/// </summary>
        internal SucursalService() : this(Guid.Empty) { }
        #endregion

		#region Overrides Services Methods
		/// <summary>
		/// Retrieves an existing <see cref="SucursalInfo"/> for the given identifier completed from the database.
		/// </summary>
		/// <param name="idSucursal">The <see cref="SucursalInfo"/> identifier to use to obtain information for.</param>
		/// <param name="sucursal">An <see cref="SucursalInfo"/> to use to set values from the database.</param>
		/// <param name="checkStatus">true to include the status in the select, false otherwise.</param>
		/// <exception cref="AzDbArgumentException">One of the arguments is empty or invalid.</exception>
        public override void GetDetail(int idSucursal, SucursalInfo sucursal, bool checkStatus)
        {
            // A branch may exist in the security catalog without a row in this module's table. In
            // that case only the base branch data is loaded, and IdCalendario and IdCuenta keep
            // their defaults.
            if (this.Exists(idSucursal))
            {
                base.GetDetail(idSucursal, sucursal, checkStatus);
                // The cast throws on DBNull, so IdCalendario and IdCuenta must be set in every row
                // here.
                sucursal.IdCalendario = (int)ItemInfo["IdCalendario"];
                sucursal.IdCuenta = (int)ItemInfo["IdCuenta"];

                SucurService.SucursalService SucursalService = new SucurService.SucursalService(SessionID, Connection, Transaction);
                SucursalService.GetDetail(idSucursal, sucursal.SucursalBase, false);
            }
            else
            {
                SucurService.SucursalService Sucursal = new SucurService.SucursalService(SessionID, Connection, Transaction);
                Sucursal.GetDetail(idSucursal, sucursal.SucursalBase, false);
                // Code is copied by hand in this branch because the base GetDetail of this service
                // was never called to set it.
                sucursal.Code = sucursal.SucursalBase.Code;
            }
        }

		/// <summary>
		/// Insert or update an existing <see cref="SucursalInfo"/> into/from the database.
		/// </summary>
		/// <param name="sucursal">An <see cref="SucursalInfo"/> to use to set values from the database or update her.</param>
		/// <exception cref="AzDbException">An error occurred while trying to update information.</exception>
        public override SucursalInfo Update(SucursalInfo sucursal)
        {
            // The security-layer branch is saved first, so its generated identity, company and
            // code can be copied into this record before the module row is written.
            SucurService.SucursalService SucursalService = new SucurService.SucursalService(SessionID, Connection, Transaction);
            sucursal.SucursalBase = SucursalService.Update(sucursal.SucursalBase);
            sucursal.IdCompany = sucursal.SucursalBase.IdCompany;
            // IdBranch takes the identity of the base branch, which links the two records.
            sucursal.IdBranch = sucursal.SucursalBase.Identity;
            sucursal.Code = sucursal.SucursalBase.Code;

            // Parameters are added before base.Update runs the stored procedure.
            SPUpdate.Parameters.Add("@IdCalendario", DbType.Int32).Value = sucursal.IdCalendario;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = sucursal.IdCuenta;
            return base.Update(sucursal);
		}

		/// <summary>
		/// Compare the values from an <see cref="SucursalInfo"/> with database.
		/// </summary>
		/// <param name="sucursal">An <see cref="SucursalInfo"/> to use to compare with database.</param>
		/// <exception cref="AzDbArgumentException"><paramref name="sucursal"/> is invalid.</exception>
        protected override bool ValidateInfo(SucursalInfo sucursal)
        {
            return base.ValidateInfo(sucursal);
        }

		/// <summary>
		/// Creates a new instance of the <see cref="SucursalInfo"/> class.
		/// </summary>
        public override SucursalInfo Create()
        {
            return new SucursalInfo();
        }
        #endregion
    }
}
