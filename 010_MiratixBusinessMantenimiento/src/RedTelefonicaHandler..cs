/*
 * Reads and saves telephone-network catalog records under "Maintenance"/"RedesTelefonicas", and
 * lists them per branch for selection lists. Callers build the service with a session and,
 * optionally, a connection and a transaction, and every query and update here reuses them.
 * GetDetail fills the Info object from ItemInfo after the base load. Update first attaches the
 * type's own columns to SPUpdate and then hands off to the base save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class RedTelefonicaService : CatalogService<RedTelefonicaInfo>
    {
        #region Miembros de IRequestHandler<X, List<T>>

        /// <summary>
        /// Returns the rows of fxRedesTelefonicasCBO for one branch, mapped to RedTelefonicaItem by
        /// column. Any failure, including one during mapping, is rethrown as a BusinessException
        /// that keeps the original as its inner exception, so callers get either the rows or an
        /// exception.
        /// </summary>
        public List<RedTelefonicaItem> LoadList(int idSucursal)
        {
            List<RedTelefonicaItem> list = new List<RedTelefonicaItem>();
            try
            {
                DataTable table = new DataTable();
                FunctionSQL func =
                    new FunctionSQL("Maintenance", "fxRedesTelefonicasCBO", Connection, Transaction);
                func.Parameters.Add("@idSucursal", DbType.Int32).Value = idSucursal;
                func.Fill(table);
                list = table.ToList<RedTelefonicaItem>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al obtener la lista de redes telefónicas.", exception);
            }

            return list;
        }

        #endregion

        #region Constructores

        public RedTelefonicaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "RedesTelefonicas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public RedTelefonicaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public RedTelefonicaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// The internal parameterless form chains down to Guid.Empty with a null connection and a
        /// null transaction.
        /// </summary>
        internal RedTelefonicaService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Miembros de IRequestHandler<X, RedTelefonica>

        public override void GetDetail(int idRedTelefonica, RedTelefonicaInfo redTelefonica, bool checkStatus)
        {
            base.GetDetail(idRedTelefonica, redTelefonica, checkStatus);
            redTelefonica.Nombre = ItemInfo["Nombre"].ToString();
            // This is an unboxing cast, so IdCuenta must come back as a non-null int; DBNull or
            // any other type makes GetDetail throw after the base load has run.
            redTelefonica.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        #endregion

        #region Miembros de IRequestHandler<RedTelefonica, RedTelefonica>

        public override RedTelefonicaInfo Update(RedTelefonicaInfo redTelefonica)
        {
            // Both columns are attached to SPUpdate here and base.Update is called last, so the
            // save sees the full parameter set.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = redTelefonica.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = redTelefonica.IdCuenta;

            return base.Update(redTelefonica);
        }

        protected override bool ValidateInfo(RedTelefonicaInfo redTelefonica)
        {
            return base.ValidateInfo(redTelefonica);
        }

        #endregion

        #region Miembros de IRequestHandler<Guid, RedTelefonica>

        public override RedTelefonicaInfo Create()
        {
            return new RedTelefonicaInfo();
        }

        #endregion
    }
}
