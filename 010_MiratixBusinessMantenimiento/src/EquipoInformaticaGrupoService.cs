/*
 * Loads and saves an IT-equipment group record that points at a shared equipment-group record
 * through IdEquipoGrupo. GetDetail lets the base class read the row, copies its extra columns from
 * ItemInfo, and then fills the nested GrupoEquipos through a GrupoEquiposService built on the same
 * session, connection and transaction. Update runs in the other direction: it saves the nested
 * group first, takes that group's Identity as the foreign key, adds the extra parameters to
 * SPUpdate and only then calls base.Update.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Service layer for EquipoInformatica grupos.
    /// </summary>
    public class EquipoInformaticaGrupoService : CatalogService<EquipoInformaticaGrupoInfo>
    {
        #region Constructores

        /// <summary>
        /// The three shorter constructors chain down to this one and pass null for anything the
        /// caller leaves out; the internal parameterless one also uses Guid.Empty as the session.
        /// </summary>
        public EquipoInformaticaGrupoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "EquiposInformaticaGrupos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public EquipoInformaticaGrupoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public EquipoInformaticaGrupoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal EquipoInformaticaGrupoService()
            : this(Guid.Empty)
        {
        }

        #endregion Constructores

        #region Metodos

        public override void GetDetail(int idEquipoInformatica, EquipoInformaticaGrupoInfo equipoInformatica, bool checkStatus)
        {
            base.GetDetail(idEquipoInformatica, equipoInformatica, checkStatus);
            // These are direct unboxing casts, so a DBNull or a differently typed column value
            // throws instead of yielding zero.
            equipoInformatica.IdEquipoGrupo = (int)ItemInfo["IdEquipoGrupo"];
            equipoInformatica.IdSubMarca = (int)ItemInfo["IdSubMarca"];
            equipoInformatica.IdEquipoInformaticaTipo = (int)ItemInfo["IdEquipoInformaticaTipo"];
            equipoInformatica.IdCuenta = (int)ItemInfo["IdCuenta"];

            GrupoEquiposService onGrupoEquipos = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            // The caller's checkStatus applies only to this record; the nested group is always
            // read with false.
            onGrupoEquipos.GetDetail(equipoInformatica.IdEquipoGrupo, equipoInformatica.GrupoEquipos, false);
        }

        public override EquipoInformaticaGrupoInfo Update(EquipoInformaticaGrupoInfo equipoInformatica)
        {
            GrupoEquiposService onGrupoEquipos = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            // The saved group is assigned back so that its Identity becomes @IdEquipoGrupo below;
            // a newly inserted group given Identity 57, for example, is linked as 57.
            equipoInformatica.GrupoEquipos = onGrupoEquipos.Update(equipoInformatica.GrupoEquipos);
            equipoInformatica.IdEquipoGrupo = equipoInformatica.GrupoEquipos.Identity;

            SPUpdate.Parameters.Add("@IdEquipoGrupo", DbType.Int32).Value = equipoInformatica.IdEquipoGrupo;
            SPUpdate.Parameters.Add("@IdSubMarca", DbType.Int32).Value = equipoInformatica.IdSubMarca;
            SPUpdate.Parameters.Add("@IdEquipoInformaticaTipo", DbType.Int32).Value = equipoInformatica.IdEquipoInformaticaTipo;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = equipoInformatica.IdCuenta;

            return base.Update(equipoInformatica);
        }

        protected override bool ValidateInfo(EquipoInformaticaGrupoInfo equipoInformatica)
        {
            return base.ValidateInfo(equipoInformatica);
        }

        public override EquipoInformaticaGrupoInfo Create()
        {
            return new EquipoInformaticaGrupoInfo();
        }

        #endregion Metodos
    }
}
