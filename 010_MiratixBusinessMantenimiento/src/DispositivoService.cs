/*
 * Loads and saves devices (Dispositivos in the Maintenance schema) with their configurations,
 * policies, installed applications and the underlying Equipo record. GetDetail reads the device
 * columns, fills the three child lists and then the nested Equipo. Update saves the Equipo first
 * with its service type forced to Informatica, stores the device row, then writes the pending list
 * changes under the identity that save returns. Configuration and policy changes carry a value per
 * device and only additions and modifications are written for them, while application changes also
 * cover deletions, keyed by package.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class DispositivoService : CatalogService<DispositivoInfo>
    {
        #region Configuraciones
        /// <summary>
        /// Maps rows of fxDispositivosConfiguraciones to items and completes each item's
        /// Configuracion in place with one ConfiguracionService. An empty result gives an empty
        /// list, and any failure becomes a single BusinessException.
        /// </summary>
        public List<DispositivoConfiguracionItem> getConfiguraciones(int idDispositivo)
        {
            var data = new List<DispositivoConfiguracionItem>();
            try
            {
                FunctionSQL function = new FunctionSQL("Maintenance", "fxDispositivosConfiguraciones", this.Connection, this.Transaction);
                function.Parameters.Add("@IdDispositivo", DbType.Int32).Value = idDispositivo;
                DataTable configuraciones = new DataTable();
                function.Fill(configuraciones);
                data = configuraciones.ToList<DispositivoConfiguracionItem>();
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

        /// <summary>
        /// Takes the same approach for policies, through fxDispositivosPoliticas and
        /// PoliticaService.
        /// </summary>
        public List<DispositivoPoliticaItem> getPoliticas(int idDispositivo)
        {
            var data = new List<DispositivoPoliticaItem>();
            try
            {
                FunctionSQL function = new FunctionSQL("Maintenance", "fxDispositivosPoliticas", this.Connection, this.Transaction);
                function.Parameters.Add("@IdDispositivo", DbType.Int32).Value = idDispositivo;
                DataTable politicas = new DataTable();
                function.Fill(politicas);
                data = politicas.ToList<DispositivoPoliticaItem>();
                var politicaService = new PoliticaService(this.SessionID, this.Connection, this.Transaction);
                data.ForEach(i =>
                {
                    politicaService.GetDetail(i.IdPolitica, i.Politica, false);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al listar politicas.", ex);
            }
            return data;
        }

        /// <summary>
        /// Only ADDED and MODIFIED items reach DispositivosConfiguracionesUPD, each sending its
        /// ConfiguracionValue and the session user. Items in any other state, DELETED included,
        /// cause no call.
        /// </summary>
        public void ConfiguracionesUpdate(int idDispositivo, List<DispositivoConfiguracionItem> configuraciones)
        {
            try
            {
                configuraciones.FindAll(i => i.State == ChangeState.ADDED || i.State == ChangeState.MODIFIED).ForEach(i =>
                {
                    StoredProcedure store = new StoredProcedure("Maintenance", "DispositivosConfiguracionesUPD", this.Connection, this.Transaction);
                    store.Parameters.Add("@IdDispositivo", DbType.Int32).Value = idDispositivo;
                    store.Parameters.Add("@IdConfiguracion", DbType.Int32).Value = i.IdConfiguracion;
                    store.Parameters.Add("@ConfiguracionValue", DbType.String).Value = i.ConfiguracionValue;
                    store.Parameters.Add("@UserUpdate", DbType.String).Value = this.Session.User.Identity;
                    store.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar las configuraciones.", ex);
            }
        }
        #endregion
        #region Politicas

        /// <summary>
        /// Like ConfiguracionesUpdate, writes only ADDED and MODIFIED items, passing PoliticaValue
        /// for each policy.
        /// </summary>
        public void PoliticasUpdate(int idDispositivo, List<DispositivoPoliticaItem> politicas)
        {
            try
            {
                politicas.FindAll(i => i.State == ChangeState.ADDED || i.State == ChangeState.MODIFIED).ForEach(i =>
                {
                    StoredProcedure store = new StoredProcedure("Maintenance", "DispositivosPoliticasUPD", this.Connection, this.Transaction);
                    store.Parameters.Add("@IdDispositivo", DbType.Int32).Value = idDispositivo;
                    store.Parameters.Add("@IdPolitica", DbType.Int32).Value = i.IdPolitica;
                    store.Parameters.Add("@PoliticaValue", DbType.String).Value = i.PoliticaValue;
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
        #region Aplicaciones
        /// <summary>
        /// Maps rows of fxDispositivosAplicaciones to items; the matching application detail is
        /// loaded only for rows that carry a non-zero application id.
        /// </summary>
        public List<DispositivoAplicacionItem> getAplicaciones(int idDispositivo)
        {
            var data = new List<DispositivoAplicacionItem>();
            try
            {
                FunctionSQL function = new FunctionSQL("Maintenance", "fxDispositivosAplicaciones", this.Connection, this.Transaction);
                function.Parameters.Add("@IdDispositivo", DbType.Int32).Value = idDispositivo;
                DataTable dispositivosAplicaciones = new DataTable();
                function.Fill(dispositivosAplicaciones);
                data = dispositivosAplicaciones.ToList<DispositivoAplicacionItem>();
                var aplicacionService = new AplicacionService(this.SessionID, this.Connection, this.Transaction);
                data.ForEach(i =>
                {
                    // An IdAplicacion of 0 skips the lookup. That item's Aplicacion stays as the
                    // mapping left it, while the row itself remains in the result.
                    if (i.IdAplicacion != 0)
                    {
                        aplicacionService.GetDetail(i.IdAplicacion, i.Aplicacion, false);
                    }
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al listar aplicaciones.", ex);
            }
            return data;
        }
        public void AplicacionesUpdate(int idDispositivo, List<DispositivoAplicacionItem> aplicaciones)
        {
            try
            {
                aplicaciones.FindAll(i => i.State == ChangeState.DELETED).ForEach(i =>
                {
                    StoredProcedure store = new StoredProcedure("Maintenance", "DispositivosAplicacionesDEL", this.Connection, this.Transaction);
                    store.Parameters.Add("@IdDispositivo", DbType.Int32).Value = idDispositivo;
                    store.Parameters.Add("@Package", DbType.String).Value = i.Package;
                    store.Execute();
                });
                aplicaciones.FindAll(i => i.State == ChangeState.ADDED || i.State == ChangeState.MODIFIED).ForEach(i =>
                {
                    StoredProcedure store = new StoredProcedure("Maintenance", "DispositivosAplicacionesUPD", this.Connection, this.Transaction);
                    store.Parameters.Add("@IdDispositivo", DbType.Int32).Value = idDispositivo;
                    store.Parameters.Add("@IdAplicacion", DbType.Int32).Value = i.IdAplicacion;
                    store.Parameters.Add("@Nombre", DbType.String).Value = i.Nombre;
                    store.Parameters.Add("@Package", DbType.String).Value = i.Package;
                    store.Parameters.Add("@Version", DbType.String).Value = i.Version;
                    store.Parameters.Add("@Visible", DbType.Byte).Value = i.Visible;
                    store.Parameters.Add("@FirebaseToken", DbType.String).Value = i.FirebaseToken;
                    store.Parameters.Add("@Activo", DbType.Byte).Value = i.Activo;
                    store.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                    store.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar las aplicaciones.", ex);
            }
        }
        #endregion
        #region Implement Base

        /// <summary>
        /// The base receives the Maintenance schema and the Dispositivos entity with the session.
        /// connection and transaction are stored as given, possibly null, and reused by every
        /// nested service.
        /// </summary>
        public DispositivoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Dispositivos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public DispositivoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public DispositivoService(Guid sessionID) : this(sessionID, null) { }

        internal DispositivoService() : this(Guid.Empty) { }

        public override void GetDetail(int idDispositivo, DispositivoInfo dispositivo, bool checkStatus)
        {
            base.GetDetail(idDispositivo, dispositivo, checkStatus);
            // Reads the device columns from ItemInfo after base.GetDetail has loaded the row. The
            // int casts throw if a column is DBNull, while IMEI and NoLinea go through ToString.
            dispositivo.IdEquipo = (int)this.ItemInfo["IdEquipo"];
            dispositivo.IMEI = this.ItemInfo["IMEI"].ToString();
            dispositivo.IdRedTelefonica = (int)this.ItemInfo["IdRedTelefonica"];
            dispositivo.NoLinea = this.ItemInfo["NoLinea"].ToString();
            dispositivo.IdCuenta = (int)this.ItemInfo["IdCuenta"];
            // Each child list is loaded with its own query and replaces the list on the passed
            // object.
            dispositivo.Configuraciones = getConfiguraciones(idDispositivo);
            dispositivo.Politicas = getPoliticas(idDispositivo);
            dispositivo.Aplicaciones = getAplicaciones(idDispositivo);
            var equipoService = new EquipoService(this.SessionID, this.Connection, this.Transaction);
            // Fills the existing Equipo object in place, so IdEquipo must already be set from the
            // row.
            equipoService.GetDetail(dispositivo.IdEquipo, dispositivo.Equipo, false);
        }

        public override DispositivoInfo Update(DispositivoInfo dispositivo)
        {
            EquipoService equipoService = new EquipoService(this.SessionID, this.Connection, this.Transaction);
            // The service type is overwritten before saving, so whatever the caller put in
            // Equipo.IdServicioTipo is replaced by Informatica.
            dispositivo.Equipo.IdServicioTipo = ServicioTipo.Informatica;
            // The saved Equipo's Identity becomes IdEquipo, so a new Equipo is linked in the same
            // call; for example, an Equipo saved as id 7 sends @IdEquipo 7.
            dispositivo.IdEquipo = equipoService.Update(dispositivo.Equipo).Identity;
            // The device columns go onto SPUpdate before base.Update is called.
            SPUpdate.Parameters.Add("@IdEquipo", DbType.Int32).Value = dispositivo.IdEquipo;
            SPUpdate.Parameters.Add("@IMEI", DbType.String).Value = dispositivo.IMEI;
            SPUpdate.Parameters.Add("@IdRedTelefonica", DbType.Int32).Value = dispositivo.IdRedTelefonica;
            SPUpdate.Parameters.Add("@NoLinea", DbType.String).Value = dispositivo.NoLinea;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = dispositivo.IdCuenta;
            DispositivoInfo itemInfo = new DispositivoInfo();
            itemInfo = base.Update(dispositivo);
            // The three lists are written in order (configurations, policies, applications) under
            // the identity from base.Update. A failure in a later list leaves the earlier writes
            // in place unless the supplied transaction is rolled back.
            ConfiguracionesUpdate(itemInfo.Identity, dispositivo.Configuraciones);
            PoliticasUpdate(itemInfo.Identity, dispositivo.Politicas);
            AplicacionesUpdate(itemInfo.Identity, dispositivo.Aplicaciones);
            return itemInfo;
        }

        protected override bool ValidateInfo(DispositivoInfo dispositivo)
        {
            return base.ValidateInfo(dispositivo);
        }

        public override DispositivoInfo Create()
        {
            return new DispositivoInfo();
        }
        #endregion
    }
}
