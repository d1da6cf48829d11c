/*
 * Catalog service for CausasBajas records in the Maintenance schema, adding Nombre, Descripcion
 * and IdEquipoGrupo to what the base catalog reads and writes.
 */
using System;

using System.Data;

using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class CausaBajaService : CatalogService<CausaBajaInfo>
    {
        #region Constructors

        /// <summary>
        /// Keeps the given connection and transaction; the shorter constructors pass null for them.
        /// </summary>
        public CausaBajaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "CausasBajas", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public CausaBajaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public CausaBajaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        #endregion

        #region Constructors for mock

        /// <summary>
        /// Mock constructor: empty session GUID, no connection or transaction.
        /// </summary>
        internal CausaBajaService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region CatalogService<CausaBajaInfo> Members

        /// <summary>
        /// Nombre and Descripcion use ToString, so a DBNull column becomes an empty string, while
        /// the IdEquipoGrupo cast throws on DBNull.
        /// </summary>
        public override void GetDetail(int idCausaBaja, CausaBajaInfo causaBaja, bool checkStatus)
        {
            base.GetDetail(idCausaBaja, causaBaja, checkStatus);
            causaBaja.Nombre = ItemInfo["Nombre"].ToString();
            causaBaja.Descripcion = ItemInfo["Descripcion"].ToString();
            causaBaja.IdEquipoGrupo = (int)ItemInfo["IdEquipoGrupo"];
        }

        public override CausaBajaInfo Update(CausaBajaInfo causaBaja)
        {
            // These three columns are added to SPUpdate before base.Update is called with the same
            // object.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = causaBaja.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = causaBaja.Descripcion;
            SPUpdate.Parameters.Add("@IdEquipoGrupo", DbType.Int32).Value = causaBaja.IdEquipoGrupo;

            return base.Update(causaBaja);
        }

        protected override bool ValidateInfo(CausaBajaInfo causaBaja)
        {
            return base.ValidateInfo(causaBaja);
        }

        public override CausaBajaInfo Create()
        {
            return new CausaBajaInfo();
        }

        #endregion
    }
}
