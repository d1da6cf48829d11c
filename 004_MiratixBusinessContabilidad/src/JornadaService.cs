using System;
using System.Data;
using System.Windows;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

using Miratix.Data;

namespace Miratix.Business.Contabilidad
{

    /// <summary>
    /// Catalog service for work shifts.
    /// </summary>
    public class JornadaService : CatalogService<JornadaInfo>
    {
        /// <summary>
        /// Combo-box list of shifts for the logged user and the given branch.
        /// </summary>
        public DataTable GetJornadaCBO(int idSucursal)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL("Accounting", "fxJornadasCBO", Connection, Transaction);
                // Requires an active session with a user; Session.User is read for every call.
                fx.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return fx.GetTable();
            }
            catch (BusinessException bine)
            {
                // Rethrowing the caught variable resets its stack trace; the branch keeps business
                // errors from being wrapped a second time.
                throw bine;
            }
            catch (Exception ex)
            { throw new BusinessException("Error al consultar las jornadas", ex); }
        }

        #region Constructors

        public JornadaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Accounting", "Jornadas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Creates a new instance of JornadaService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        /// <param name="connection">Current database connection.</param>
        public JornadaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Creates a new instance of JornadaService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        public JornadaService(Guid sessionID) : this(sessionID, null) { }

        internal JornadaService() : this(Guid.Empty) { }

        #endregion

        #region Overriden Methods
        /// <summary>
        /// This method is used to get detail information for JornadaInfo holder class.
        /// </summary>
        /// <param name="idJornada">Id of the shift to be fetched.</param>
        /// <param name="jornada">Object holder of the shift information.</param>
        /// <param name="checkStatus">Indicates whether to check or not the status code for individual requests.</param>
        public override void GetDetail(int idJornada, JornadaInfo jornada, bool checkStatus)
        {
            // Fills ItemInfo before the fields below are read.
            base.GetDetail(idJornada, jornada, checkStatus);
            jornada.Nombre = ItemInfo["Nombre"].ToString();
            jornada.Descripcion = ItemInfo["Descripcion"].ToString();
            jornada.CodigoFiscal = ItemInfo["CodigoFiscal"].ToString();
            // IdCuenta is cast directly, so DBNull throws; the text fields become empty strings
            // when null.
            jornada.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// This method is used to insert or update the shift information.
        /// </summary>
        /// <param name="jornada">Object holder containing the attributes new values.</param>
        /// <returns>Object holder with modifications.</returns>
        public override JornadaInfo Update(JornadaInfo jornada)
        {
            // These names must match the update procedure's parameters.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = jornada.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = jornada.Descripcion;
            SPUpdate.Parameters.Add("@CodigoFiscal", DbType.String).Value = jornada.CodigoFiscal;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = jornada.IdCuenta;
            return base.Update(jornada);
        }

        /// <summary>
        /// Validates the shift information.
        /// </summary>
        /// <param name="jornada">A JornadaInfo holder object containing shift information.</param>
        /// <returns>True or False whether the shift information is valid or not.</returns>
        protected override bool ValidateInfo(JornadaInfo jornada)
        {
            return base.ValidateInfo(jornada);
        }

        /// <summary>
        /// Creates a default row of JornadaInfo type.
        /// </summary>
        /// <returns>A JornadaInfo object.</returns>
        public override JornadaInfo Create()
        {
            return new JornadaInfo();
        }

        #endregion
    }

}
