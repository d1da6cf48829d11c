/*
 * Loads and saves tire models, which carry size, load, pressure and depth fields plus an account,
 * each model tied to a shared equipment group by IdEquipoGrupo. GetDetail copies these columns
 * from the ItemInfo row that base.GetDetail prepares and then fills the nested GrupoEquipos on the
 * same session, connection and transaction. Update saves the nested group first, uses its Identity
 * as the foreign key, adds every column to SPUpdate and calls base.Update last.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Service layer for LlantaModelo (tire models).
    /// </summary>
    public class LlantaModeloService : CatalogService<LlantaModeloInfo>
    {
        #region Constructores

        /// <summary>
        /// Every constructor funnels here: a missing connection or transaction arrives as null, and
        /// the internal constructor uses Guid.Empty as the session.
        /// </summary>
        public LlantaModeloService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "LlantasModelos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public LlantaModeloService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public LlantaModeloService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal LlantaModeloService()
            : this(Guid.Empty)
        {
        }

        #endregion Constructores

        #region Metodos

        public override void GetDetail(int idLlantaModelo, LlantaModeloInfo llantaModelo, bool checkStatus)
        {
            base.GetDetail(idLlantaModelo, llantaModelo, checkStatus);
            llantaModelo.IdEquipoGrupo = (int)ItemInfo["IdEquipoGrupo"];
            llantaModelo.IdSubMarca = (int)ItemInfo["IdSubMarca"];
            // Tipo is the only text column and becomes an empty string on DBNull; all the int and
            // decimal casts that follow throw on DBNull instead.
            llantaModelo.Tipo = ItemInfo["Tipo"].ToString();
            llantaModelo.Ancho = (int)ItemInfo["Ancho"];
            llantaModelo.Alto = (int)ItemInfo["Alto"];
            llantaModelo.DiametroRin = (int)ItemInfo["DiametroRin"];
            llantaModelo.IndiceCarga = (int)ItemInfo["IndiceCarga"];
            llantaModelo.LimiteCarga = (int)ItemInfo["LimiteCarga"];
            llantaModelo.PresionMax = (int)ItemInfo["PresionMax"];
            // The depth limits are read as decimal and written back as DbType.Decimal, so a column
            // of another numeric type makes this cast fail.
            llantaModelo.ProfundidadMin = (decimal)ItemInfo["ProfundidadMin"];
            llantaModelo.ProfundidadMax = (decimal)ItemInfo["ProfundidadMax"];
            llantaModelo.IdCuenta = (int)ItemInfo["IdCuenta"];

            GrupoEquiposService onGrupoEquipos = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            // The nested group is read with checkStatus false regardless of the caller's value, on
            // the same transaction.
            onGrupoEquipos.GetDetail(llantaModelo.IdEquipoGrupo, llantaModelo.GrupoEquipos, false);
        }

        public override LlantaModeloInfo Update(LlantaModeloInfo llantaModelo)
        {
            GrupoEquiposService onGrupoEquipos = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            // Saving the group before this row supplies its Identity as the value of
            // @IdEquipoGrupo; a newly inserted group given 8, for example, is linked as 8.
            llantaModelo.GrupoEquipos = onGrupoEquipos.Update(llantaModelo.GrupoEquipos);
            llantaModelo.IdEquipoGrupo = llantaModelo.GrupoEquipos.Identity;

            // Nothing here checks ranges, such as ProfundidadMin not exceeding ProfundidadMax, and
            // ValidateInfo below only calls the base version.
            SPUpdate.Parameters.Add("@IdEquipoGrupo", DbType.Int32).Value = llantaModelo.IdEquipoGrupo;
            SPUpdate.Parameters.Add("@IdSubMarca", DbType.Int32).Value = llantaModelo.IdSubMarca;
            SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = llantaModelo.Tipo;
            SPUpdate.Parameters.Add("@Ancho", DbType.Int32).Value = llantaModelo.Ancho;
            SPUpdate.Parameters.Add("@Alto", DbType.Int32).Value = llantaModelo.Alto;
            SPUpdate.Parameters.Add("@DiametroRin", DbType.Int32).Value = llantaModelo.DiametroRin;
            SPUpdate.Parameters.Add("@IndiceCarga", DbType.Int32).Value = llantaModelo.IndiceCarga;
            SPUpdate.Parameters.Add("@LimiteCarga", DbType.Int32).Value = llantaModelo.LimiteCarga;
            SPUpdate.Parameters.Add("@PresionMax", DbType.Int32).Value = llantaModelo.PresionMax;
            SPUpdate.Parameters.Add("@ProfundidadMin", DbType.Decimal).Value = llantaModelo.ProfundidadMin;
            SPUpdate.Parameters.Add("@ProfundidadMax", DbType.Decimal).Value = llantaModelo.ProfundidadMax;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = llantaModelo.IdCuenta;

            return base.Update(llantaModelo);
        }

        protected override bool ValidateInfo(LlantaModeloInfo llantaModelo)
        {
            return base.ValidateInfo(llantaModelo);
        }

        public override LlantaModeloInfo Create()
        {
            return new LlantaModeloInfo();
        }

        #endregion Metodos
    }
}
