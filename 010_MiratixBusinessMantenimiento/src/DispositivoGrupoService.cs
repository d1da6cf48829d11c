/*
 * Loads and saves device groups (DispositivosGrupos in the Maintenance schema) together with their
 * linked configurations, policies and equipment group. GetDetail reads the group's own columns,
 * then fills the configuration and policy lists and the nested GrupoEquipos object. Update works
 * the other way round: it saves GrupoEquipos first, then the group row, then the pending list
 * changes keyed by the identity that save returns. Every helper service and SQL object is built
 * with this instance's session, connection and transaction, so all reads and writes of one call go
 * through the same connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class DispositivoGrupoService : CatalogService<DispositivoGrupoInfo>
    {
        #region Configuraciones
        /// <summary>
        /// Maps each row of fxDispositivosGruposConfiguraciones to an item, then completes that
        /// item's Configuracion object in place through one shared ConfiguracionService. An empty
        /// result gives an empty list, and any failure, whether from the query or from a single
        /// item's detail, surfaces as one BusinessException.
        /// </summary>
        public List<DispositivoGrupoConfiguracionItem> getConfiguraciones(int idDispositivoGrupo)
        {
            var data = new List<DispositivoGrupoConfiguracionItem>();
            try
            {
                FunctionSQL function = new FunctionSQL("Maintenance", "fxDispositivosGruposConfiguraciones", this.Connection, this.Transaction);
                function.Parameters.Add("@IdDispositivoGrupo", DbType.Int32).Value = idDispositivoGrupo;
                DataTable configuraciones = new DataTable();
                function.Fill(configuraciones);
                data = configuraciones.ToList<DispositivoGrupoConfiguracionItem>();
                var configuracionService = new ConfiguracionService(this.SessionID, this.Connection, this.Transaction);
                data.ForEach(i =>
                {
                    configuracionService.GetDetail(i.IdConfiguracion, i.Configuracion, false);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al listar configuraciones.", ex);
            }
            return data;
        }

        public void ConfiguracionesUpdate(int idDispositivoGrupo, List<DispositivoGrupoConfiguracionItem> configuraciones)
        {
            try
            {
                // Deletions run before writes, so an IdConfiguracion listed both as DELETED and as
                // ADDED ends up written by the UPD call.
                configuraciones.FindAll(i => i.State == ChangeState.DELETED).ForEach(i =>
                {
                    StoredProcedure store = new StoredProcedure("Maintenance", "DispositivosGruposConfiguracionesDEL", this.Connection, this.Transaction);
                    store.Parameters.Add("@IdDispositivoGrupo", DbType.Int32).Value = idDispositivoGrupo;
                    store.Parameters.Add("@IdConfiguracion", DbType.Int32).Value = i.IdConfiguracion;
                    store.Execute();
                });
                configuraciones.FindAll(i => i.State == ChangeState.ADDED || i.State == ChangeState.MODIFIED).ForEach(i =>
                {
                    StoredProcedure store = new StoredProcedure("Maintenance", "DispositivosGruposConfiguracionesUPD", this.Connection, this.Transaction);
                    store.Parameters.Add("@IdDispositivoGrupo", DbType.Int32).Value = idDispositivoGrupo;
                    store.Parameters.Add("@IdConfiguracion", DbType.Int32).Value = i.IdConfiguracion;
                    store.Parameters.Add("@UserUpdate", DbType.String).Value = this.Session.User.Identity;
                    store.Execute();
                });
            }
            catch (Exception ex)
            {
                // A null list and a failing procedure both land here. Procedures that already ran
                // are not reverted by this method.
                throw new BusinessException("Error al actualizar las configuraciones.", ex);
            }
        }
        #endregion
        #region Politicas
        /// <summary>
        /// Follows the same pattern as getConfiguraciones, using fxDispositivosGruposPoliticas and
        /// filling each item's Politica through one PoliticaService.
        /// </summary>
        public List<DispositivoGrupoPoliticaItem> getPoliticas(int idDispositivoGrupo)
        {
            var data = new List<DispositivoGrupoPoliticaItem>();
            try
            {
                FunctionSQL function = new FunctionSQL("Maintenance", "fxDispositivosGruposPoliticas", this.Connection, this.Transaction);
                function.Parameters.Add("@IdDispositivoGrupo", DbType.Int32).Value = idDispositivoGrupo;
                DataTable politicas = new DataTable();
                function.Fill(politicas);
                data = politicas.ToList<DispositivoGrupoPoliticaItem>();
                PoliticaService politicaService = new PoliticaService(this.SessionID, this.Connection, this.Transaction);
                data.ForEach(i =>
                {
                    politicaService.GetDetail(i.IdPolitica, i.Politica, false);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al listar políticas.", ex);
            }
            return data;
        }

        /// <summary>
        /// Mirrors ConfiguracionesUpdate for policies: deletions first, then ADDED or MODIFIED
        /// items through DispositivosGruposPoliticasUPD, keyed by group and IdPolitica.
        /// </summary>
        public void PoliticasUpdate(int idDispositivoGrupo, List<DispositivoGrupoPoliticaItem> politicas)
        {
            try
            {
                politicas.FindAll(i => i.State == ChangeState.DELETED).ForEach(i =>
                {
                    StoredProcedure store = new StoredProcedure("Maintenance", "DispositivosGruposPoliticasDEL", this.Connection, this.Transaction);
                    store.Parameters.Add("@IdDispositivoGrupo", DbType.Int32).Value = idDispositivoGrupo;
                    store.Parameters.Add("@IdPolitica", DbType.Int32).Value = i.IdPolitica;
                    store.Execute();
                });
                politicas.FindAll(i => i.State == ChangeState.ADDED || i.State == ChangeState.MODIFIED).ForEach(i =>
                {
                    StoredProcedure store = new StoredProcedure("Maintenance", "DispositivosGruposPoliticasUPD", this.Connection, this.Transaction);
                    store.Parameters.Add("@IdDispositivoGrupo", DbType.Int32).Value = idDispositivoGrupo;
                    store.Parameters.Add("@IdPolitica", DbType.Int32).Value = i.IdPolitica;
                    store.Parameters.Add("@UserUpdate", DbType.String).Value = this.Session.User.Identity;
                    store.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar las políticas.", ex);
            }
        }
        #endregion

        #region Implement Base

        /// <summary>
        /// connection and transaction may be null; they are passed on unchanged to every nested
        /// service and SQL object this class creates.
        /// </summary>
        public DispositivoGrupoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "DispositivosGrupos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public DispositivoGrupoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public DispositivoGrupoService(Guid sessionID) : this(sessionID, null) { }

        internal DispositivoGrupoService() : this(Guid.Empty) { }
        public override void GetDetail(int idDispositivoGrupo, DispositivoGrupoInfo dispositivoGrupo, bool checkStatus)
        {
            base.GetDetail(idDispositivoGrupo, dispositivoGrupo, checkStatus);
            // These reads depend on ItemInfo holding the row loaded by base.GetDetail just above.
            // An int or decimal cast throws InvalidCastException if the column is DBNull.
            dispositivoGrupo.IdEquipoGrupo = (int)this.ItemInfo["IdEquipoGrupo"];
            dispositivoGrupo.IdSubMarca = (int)this.ItemInfo["IdSubMarca"];
            dispositivoGrupo.IdSistemaOperativo = (int)this.ItemInfo["IdSistemaOperativo"];
            dispositivoGrupo.VersionOS = this.ItemInfo["VersionOS"].ToString();
            dispositivoGrupo.Memoria = (decimal)this.ItemInfo["Memoria"];
            dispositivoGrupo.Almacenamiento = (decimal)this.ItemInfo["Almacenamiento"];
            dispositivoGrupo.Alto = (decimal)this.ItemInfo["Alto"];
            dispositivoGrupo.Ancho = (decimal)this.ItemInfo["Ancho"];
            dispositivoGrupo.Espesor = (decimal)this.ItemInfo["Espesor"];
            dispositivoGrupo.IdCuenta = (int)this.ItemInfo["IdCuenta"];
            // Both lists are loaded by the group id passed in, not by a value read from the row.
            dispositivoGrupo.Configuraciones = getConfiguraciones(idDispositivoGrupo);
            dispositivoGrupo.Politicas = getPoliticas(idDispositivoGrupo);
            var grupoEquiposService = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            // Fills the existing GrupoEquipos object in place using the IdEquipoGrupo read above,
            // so that assignment must come first.
            grupoEquiposService.GetDetail(dispositivoGrupo.IdEquipoGrupo, dispositivoGrupo.GrupoEquipos, false);
        }

        public override DispositivoGrupoInfo Update(DispositivoGrupoInfo dispositivoGrupo)
        {
            // Saves the equipment group before the device group so that its Identity, for example
            // 42, can be stored as IdEquipoGrupo and sent as @IdEquipoGrupo.
            GrupoEquiposService grupoEquiposService = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            dispositivoGrupo.GrupoEquipos = grupoEquiposService.Update(dispositivoGrupo.GrupoEquipos);
            dispositivoGrupo.IdEquipoGrupo = dispositivoGrupo.GrupoEquipos.Identity;
            SPUpdate.Parameters.Add("@IdEquipoGrupo", DbType.Int32).Value = dispositivoGrupo.IdEquipoGrupo;
            SPUpdate.Parameters.Add("@IdSubMarca", DbType.Int32).Value = dispositivoGrupo.IdSubMarca;
            SPUpdate.Parameters.Add("@IdSistemaOperativo", DbType.Int32).Value = dispositivoGrupo.IdSistemaOperativo;
            SPUpdate.Parameters.Add("@VersionOS", DbType.String).Value = dispositivoGrupo.VersionOS;
            SPUpdate.Parameters.Add("@Memoria", DbType.Decimal).Value = dispositivoGrupo.Memoria;
            SPUpdate.Parameters.Add("@Almacenamiento", DbType.Decimal).Value = dispositivoGrupo.Almacenamiento;
            SPUpdate.Parameters.Add("@Alto", DbType.Decimal).Value = dispositivoGrupo.Alto;
            SPUpdate.Parameters.Add("@Ancho", DbType.Decimal).Value = dispositivoGrupo.Ancho;
            SPUpdate.Parameters.Add("@Espesor", DbType.Decimal).Value = dispositivoGrupo.Espesor;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = dispositivoGrupo.IdCuenta;
            DispositivoGrupoInfo itemInfo = new DispositivoGrupoInfo();
            // The child lists are written under the identity returned by base.Update, so the links
            // use the id of the saved row. If one of them fails, the earlier writes stay unless
            // the supplied transaction is rolled back.
            itemInfo = base.Update(dispositivoGrupo);
            ConfiguracionesUpdate(itemInfo.Identity, dispositivoGrupo.Configuraciones);
            PoliticasUpdate(itemInfo.Identity, dispositivoGrupo.Politicas);
            return itemInfo;
        }

        protected override bool ValidateInfo(DispositivoGrupoInfo dispositivoGrupo)
        {
            return base.ValidateInfo(dispositivoGrupo);
        }

        public override DispositivoGrupoInfo Create()
        {
            return new DispositivoGrupoInfo();
        }
        #endregion
    }
}
