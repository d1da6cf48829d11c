using System;
using System.Data;
using System.Windows;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

using Miratix.Data;

namespace Miratix.Business.Contabilidad
{

    /// <summary>
    /// Catalog service for fiscal year types stored in the Accounting "EjerciciosTipos" catalog;
    /// the base class supplies SPUpdate, ItemInfo and the cache.
    /// </summary>
    public class EjercicioTipoService : CatalogService<EjercicioTipoInfo>
    {
        /// <summary>
        /// Returns the combo-box list of fiscal year types for one branch; any failure, including a
        /// database error, is rethrown as a BusinessException wrapping the original.
        /// </summary>
        public DataTable LoadList(int IdSucursal)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL("Accounting", "fxEjerciciosTiposCBO", Connection, Transaction);
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = IdSucursal;
                DataTable dt = fx.GetTable();
                return dt;
            }
            catch (Exception ex)
            { throw new BusinessException("Error al cargar la lista de tipos de ejercicios.", ex); }
        }

        #region Constructors

        /// <summary>
        /// Creates a new instance of EjercicioTipoService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        /// <param name="connection">Current database connection.</param>
        /// <param name="transaction">Current database transaction.</param>
        public EjercicioTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Accounting", "EjerciciosTipos", sessionID)
        {
            // Connection and transaction may be null when the shorter constructors are used; every
            // command built here receives whatever is stored.
            Connection  = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Creates a new instance of EjercicioTipoService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        /// <param name="connection">Current database connection.</param>
        public EjercicioTipoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Creates a new instance of EjercicioTipoService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        public EjercicioTipoService(Guid sessionID) : this(sessionID, null) { }

        /// <summary>
        /// Internal parameterless form runs with Guid.Empty as the session, so it carries no logged
        /// user.
        /// </summary>
        internal EjercicioTipoService() : this(Guid.Empty) { }

        #endregion

        #region Overriden Methods
        /// <summary>
        /// This method is used to get detail information for EjercicioTipoInfo holder class.
        /// </summary>
        /// <param name="idEjercicioTipo">Id of the exercise type to be fetched.</param>
        /// <param name="ejercicioTipo">Object holder of the exercise type information.</param>
        /// <param name="checkStatus">Indicates whether to check or not the status code for individual requests.</param>
        public override void GetDetail(int idEjercicioTipo, EjercicioTipoInfo ejercicioTipo, bool checkStatus)
        {
            // The base call must run first because it loads ItemInfo, which the following lines
            // read; reading ItemInfo earlier would give the previous record.
            base.GetDetail(idEjercicioTipo, ejercicioTipo, checkStatus);
            ejercicioTipo.Nombre = ItemInfo["Nombre"].ToString();
            // A direct cast, so a DBNull in IdCuenta throws InvalidCastException instead of
            // yielding zero.
            ejercicioTipo.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// This method is used to insert or update the exercise type information.
        /// </summary>
        /// <param name="ejercicioTipo">Object holder containing the attributes new values.</param>
        /// <returns>Object holder with modifications.</returns>
        public override EjercicioTipoInfo Update(EjercicioTipoInfo ejercicioTipo)
        {
            // Parameters are added to the shared SPUpdate before base.Update executes it; their
            // names must match the stored procedure's parameters.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = ejercicioTipo.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = ejercicioTipo.IdCuenta;
            return base.Update(ejercicioTipo);
        }

        /// <summary>
        /// Validates the exercise type information.
        /// </summary>
        /// <param name="ejercicioTipo">An EjercicioTipoInfo holder object containing exercise type information.</param>
        /// <returns>True or False whether the exercise type information is valid or not.</returns>
        /// <exception cref="Miratix.Kernel.Business.BusinessException">raise when the attribute "Nombre" is empty.</exception>
        protected override bool ValidateInfo(EjercicioTipoInfo ejercicioTipo)
        {
            // Trim is called on Nombre, so a null name throws NullReferenceException rather than
            // this business message; whitespace-only names are rejected.
            if (ejercicioTipo.Nombre.Trim() == string.Empty)
                throw new BusinessException("Se debe especificar un nombre para el tipo de ejercicio.");

            return base.ValidateInfo(ejercicioTipo);
        }

        /// <summary>
        /// Creates a default row of EjercicioTipoInfo type.
        /// </summary>
        /// <returns>An EjercicioTipoInfo object.</returns>
        public override EjercicioTipoInfo Create()
        {
            return new EjercicioTipoInfo();
        }

        #endregion
    }

}
