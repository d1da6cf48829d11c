/*
 * Loads and saves an individual IT-equipment record that extends a general equipment record linked
 * by IdEquipo. GetDetail relies on base.GetDetail to fill ItemInfo, copies the hardware columns
 * from it, and then loads the linked Equipo with an EquipoService on the same session, connection
 * and transaction. Update saves the Equipo first, tagged as ServicioTipo.Informatica, so that its
 * Identity can be sent as @IdEquipo. It then adds the remaining columns to SPUpdate and finishes
 * with base.Update.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Service layer for EquipoInformatica (individual IT equipment).
    /// </summary>
    public class EquipoInformaticaService : CatalogService<EquipoInformaticaInfo>
    {
        #region Constructores

        /// <summary>
        /// Every other constructor funnels into this one, and null connection or transaction values
        /// are stored as given.
        /// </summary>
        public EquipoInformaticaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "EquiposInformatica", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public EquipoInformaticaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public EquipoInformaticaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal EquipoInformaticaService()
            : this(Guid.Empty)
        {
        }

        #endregion Constructores

        #region Metodos

        public override void GetDetail(int idEquipoInformatica, EquipoInformaticaInfo equipoInformatica, bool checkStatus)
        {
            base.GetDetail(idEquipoInformatica, equipoInformatica, checkStatus);
            equipoInformatica.IdEquipo = (int)ItemInfo["IdEquipo"];
            // ToString turns a DBNull text column into an empty string, while the decimal and int
            // casts below throw on DBNull.
            equipoInformatica.Procesador = ItemInfo["Procesador"].ToString();
            equipoInformatica.VelocidadProcesador = (decimal)ItemInfo["VelocidadProcesador"];
            equipoInformatica.MemoriaRAM = (decimal)ItemInfo["MemoriaRAM"];
            equipoInformatica.CapacidadHD = (decimal)ItemInfo["CapacidadHD"];
            equipoInformatica.DireccionIP = ItemInfo["DireccionIP"].ToString();
            equipoInformatica.IdCuenta = (int)ItemInfo["IdCuenta"];

            EquipoService onEquipo = new EquipoService(this.SessionID, this.Connection, this.Transaction);
            // The nested Equipo is read with checkStatus false whatever the caller passed, and on
            // the same connection and transaction.
            onEquipo.GetDetail(equipoInformatica.IdEquipo, equipoInformatica.Equipo, false);
        }

        public override EquipoInformaticaInfo Update(EquipoInformaticaInfo equipoInformatica)
        {
            EquipoService onEquipo = new EquipoService(this.SessionID, this.Connection, this.Transaction);
            // The service type is overwritten on every save, so any value the caller set on Equipo
            // is replaced before it is written.
            equipoInformatica.Equipo.IdServicioTipo = ServicioTipo.Informatica;
            // Only the returned Identity is kept; equipoInformatica.Equipo itself is not replaced
            // by the saved object.
            equipoInformatica.IdEquipo = onEquipo.Update(equipoInformatica.Equipo).Identity;

            SPUpdate.Parameters.Add("@IdEquipo", DbType.Int32).Value = equipoInformatica.IdEquipo;
            SPUpdate.Parameters.Add("@Procesador", DbType.String).Value = equipoInformatica.Procesador;
            // The three sizes go in as DbType.Decimal, which matches the (decimal) casts GetDetail
            // uses to read them back.
            SPUpdate.Parameters.Add("@VelocidadProcesador", DbType.Decimal).Value = equipoInformatica.VelocidadProcesador;
            SPUpdate.Parameters.Add("@MemoriaRAM", DbType.Decimal).Value = equipoInformatica.MemoriaRAM;
            SPUpdate.Parameters.Add("@CapacidadHD", DbType.Decimal).Value = equipoInformatica.CapacidadHD;
            SPUpdate.Parameters.Add("@DireccionIP", DbType.String).Value = equipoInformatica.DireccionIP;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = equipoInformatica.IdCuenta;

            return base.Update(equipoInformatica);
        }

        protected override bool ValidateInfo(EquipoInformaticaInfo equipoInformatica)
        {
            return base.ValidateInfo(equipoInformatica);
        }

        public override EquipoInformaticaInfo Create()
        {
            return new EquipoInformaticaInfo();
        }

        #endregion Metodos
    }
}
