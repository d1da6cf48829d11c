/*
 * Loads and saves refrigerator-group records that reference a shared equipment group by
 * IdEquipoGrupo. GetDetail depends on base.GetDetail filling ItemInfo, copies three ints from it,
 * and then loads the nested GrupoEquipos with the same session, connection and transaction. Update
 * saves that nested group first, links its Identity, sets the extra SPUpdate parameters and calls
 * base.Update last.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Service layer for GrupoRefrigeradores (refrigerator groups).
    /// </summary>
    public class GrupoRefrigeradoresService : CatalogService<GrupoRefrigeradoresInfo>
    {
        #region Constructores

        /// <summary>
        /// The other constructors forward here with null for any connection or transaction they
        /// were not given.
        /// </summary>
        public GrupoRefrigeradoresService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "RefrigeradoresGrupos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public GrupoRefrigeradoresService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public GrupoRefrigeradoresService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal GrupoRefrigeradoresService()
            : this(Guid.Empty)
        {
        }

        #endregion Constructores

        #region Metodos

        public override void GetDetail(int idGrupoRefrigeradores, GrupoRefrigeradoresInfo grupoRefrigeradores, bool checkStatus)
        {
            base.GetDetail(idGrupoRefrigeradores, grupoRefrigeradores, checkStatus);
            // Casting straight to int requires the column to hold a non-null Int32; a null or a
            // wider type such as Int64 throws.
            grupoRefrigeradores.IdEquipoGrupo = (int)ItemInfo["IdEquipoGrupo"];
            grupoRefrigeradores.IdSubMarca = (int)ItemInfo["IdSubMarca"];
            grupoRefrigeradores.IdCuenta = (int)ItemInfo["IdCuenta"];

            GrupoEquiposService onGrupoEquipos = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            // False is passed for checkStatus whatever the caller asked for this record.
            onGrupoEquipos.GetDetail(grupoRefrigeradores.IdEquipoGrupo, grupoRefrigeradores.GrupoEquipos, false);
        }

        public override GrupoRefrigeradoresInfo Update(GrupoRefrigeradoresInfo grupoRefrigeradores)
        {
            GrupoEquiposService onGrupoEquipos = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            // If this nested save throws, this row is never written, because base.Update has not
            // yet been reached.
            grupoRefrigeradores.GrupoEquipos = onGrupoEquipos.Update(grupoRefrigeradores.GrupoEquipos);
            grupoRefrigeradores.IdEquipoGrupo = grupoRefrigeradores.GrupoEquipos.Identity;

            // These values have to be on SPUpdate before the base.Update call at the end of the
            // method.
            SPUpdate.Parameters.Add("@IdEquipoGrupo", DbType.Int32).Value = grupoRefrigeradores.IdEquipoGrupo;
            SPUpdate.Parameters.Add("@IdSubMarca", DbType.Int32).Value = grupoRefrigeradores.IdSubMarca;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = grupoRefrigeradores.IdCuenta;

            return base.Update(grupoRefrigeradores);
        }

        protected override bool ValidateInfo(GrupoRefrigeradoresInfo grupoRefrigeradores)
        {
            return base.ValidateInfo(grupoRefrigeradores);
        }

        public override GrupoRefrigeradoresInfo Create()
        {
            return new GrupoRefrigeradoresInfo();
        }

        #endregion Metodos
    }
}
