/*
 * Manages the cashier catalog of the Credit schema, tying an employee, a user and an account
 * together through the generic CatalogService detail, update and JSON creation flow. IsCajero is
 * its only query of its own: it asks a SQL function about the session user and turns the scalar
 * result into a bool, wrapping any failure in a BusinessException.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Manejo de la entidad Cajero (empleado y usuario que cobran en caja)
    /// </summary>
    public class CajeroService : CatalogService<CajeroInfo>
    {
        #region Constructors
        /// <summary>
        /// Connection and Transaction are stored as given; the shorter constructors pass null for
        /// what they omit, and the internal one also uses Guid.Empty as the session.
        /// </summary>
        public CajeroService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "Cajeros", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public CajeroService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public CajeroService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal CajeroService()
            : this(Guid.Empty)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Indica si el usuario de la sesión está registrado como cajero activo
        /// </summary>
        public bool IsCajero()
        {
            try
            {
                FunctionSQL function = new FunctionSQL("Credit", "fxUsuarioEsCajero", Connection, Transaction);
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                // Convert.ToBoolean maps a null scalar to false and a nonzero number to true; a
                // DBNull result throws InvalidCastException, which the catch below rewraps.
                return Convert.ToBoolean(function.GetScalar());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al validar si el usuario es cajero.", ex);
            }
        }

        public override void GetDetail(int idCajero, CajeroInfo cajero, bool checkStatus)
        {
            base.GetDetail(idCajero, cajero, checkStatus);
            // Direct casts mean that a DBNull in any of these three columns throws
            // InvalidCastException rather than defaulting to 0.
            cajero.IdEmpleado = (int)ItemInfo["IdEmpleado"];
            cajero.IdUsuario = (int)ItemInfo["IdUsuario"];
            cajero.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override CajeroInfo Update(CajeroInfo cajero)
        {
            // Parameters must be on SPUpdate before base.Update runs, and base.Update receives the
            // same instance.
            SPUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = cajero.IdEmpleado;
            SPUpdate.Parameters.Add("@IdUsuario", DbType.Int32).Value = cajero.IdUsuario;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = cajero.IdCuenta;
            return base.Update(cajero);
        }
        #endregion

        #region Overrides
        public override CajeroInfo Create()
        {
            return new CajeroInfo();
        }

        public override CajeroInfo Create(string json)
        {
            CajeroInfo info = base.Create(json);
            JObject jObject = JObject.Parse(json);
            // A missing or null key yields 0; for example, {"IdUsuario":12} gives IdEmpleado 0,
            // IdUsuario 12 and IdCuenta 0.
            info.IdEmpleado = (int?)jObject["IdEmpleado"] ?? 0;
            info.IdUsuario = (int?)jObject["IdUsuario"] ?? 0;
            info.IdCuenta = (int?)jObject["IdCuenta"] ?? 0;
            return info;
        }
        #endregion
    }
}
