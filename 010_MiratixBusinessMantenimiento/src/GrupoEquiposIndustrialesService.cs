/*
 * Loads and saves an industrial-equipment group record that hangs off a shared equipment-group
 * record through IdEquipoGrupo. GetDetail reads the base row through ItemInfo and then fills the
 * nested GrupoEquipos with a GrupoEquiposService on the same session, connection and transaction.
 * Update reverses that order. It saves the nested group before this row so that the group's
 * Identity is available as the foreign key, sets the extra SPUpdate parameters and hands off to
 * base.Update.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Service layer for GrupoEquiposIndustriales (industrial equipment groups).
    /// </summary>
    public class GrupoEquiposIndustrialesService : CatalogService<GrupoEquiposIndustrialesInfo>
    {
        #region Constructores

        /// <summary>
        /// Every constructor ends here: the two- and one-argument forms supply a null transaction
        /// and connection, and the internal form also supplies an empty session Guid.
        /// </summary>
        public GrupoEquiposIndustrialesService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "EquiposIndustrialesGrupos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public GrupoEquiposIndustrialesService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public GrupoEquiposIndustrialesService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal GrupoEquiposIndustrialesService()
            : this(Guid.Empty)
        {
        }

        #endregion Constructores

        #region Metodos

        public override void GetDetail(int idGrupoEquiposIndustriales, GrupoEquiposIndustrialesInfo grupoEquiposIndustriales, bool checkStatus)
        {
            base.GetDetail(idGrupoEquiposIndustriales, grupoEquiposIndustriales, checkStatus);
            // These unboxing casts need non-null int columns; a DBNull in any of them throws
            // InvalidCastException.
            grupoEquiposIndustriales.IdEquipoGrupo = (int)ItemInfo["IdEquipoGrupo"];
            grupoEquiposIndustriales.IdSubMarca = (int)ItemInfo["IdSubMarca"];
            grupoEquiposIndustriales.IdCuenta = (int)ItemInfo["IdCuenta"];

            GrupoEquiposService onGrupoEquipos = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            // Reusing the current connection and transaction reads the group in the same database
            // context as this row, with checkStatus forced to false.
            onGrupoEquipos.GetDetail(grupoEquiposIndustriales.IdEquipoGrupo, grupoEquiposIndustriales.GrupoEquipos, false);
        }

        public override GrupoEquiposIndustrialesInfo Update(GrupoEquiposIndustrialesInfo grupoEquiposIndustriales)
        {
            GrupoEquiposService onGrupoEquipos = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            grupoEquiposIndustriales.GrupoEquipos = onGrupoEquipos.Update(grupoEquiposIndustriales.GrupoEquipos);
            // Taking the Identity from the saved group means that a new group which receives 12,
            // say, is linked here as IdEquipoGrupo 12.
            grupoEquiposIndustriales.IdEquipoGrupo = grupoEquiposIndustriales.GrupoEquipos.Identity;

            SPUpdate.Parameters.Add("@IdEquipoGrupo", DbType.Int32).Value = grupoEquiposIndustriales.IdEquipoGrupo;
            SPUpdate.Parameters.Add("@IdSubMarca", DbType.Int32).Value = grupoEquiposIndustriales.IdSubMarca;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = grupoEquiposIndustriales.IdCuenta;

            return base.Update(grupoEquiposIndustriales);
        }

        protected override bool ValidateInfo(GrupoEquiposIndustrialesInfo grupoEquiposIndustriales)
        {
            return base.ValidateInfo(grupoEquiposIndustriales);
        }

        public override GrupoEquiposIndustrialesInfo Create()
        {
            return new GrupoEquiposIndustrialesInfo();
        }

        #endregion Metodos
    }
}
