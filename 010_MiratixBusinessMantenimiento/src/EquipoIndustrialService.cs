/*
 * Loads and saves industrial equipment entries (EquiposIndustriales in the Maintenance schema),
 * each tied to an Equipo record and an account. GetDetail reads IdEquipo and IdCuenta and then
 * fills the nested Equipo. Update saves the Equipo first as Industrial and stores its identity
 * before saving the entry itself.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Data;

namespace Miratix.Business.Mantenimiento
{
    public class EquipoIndustrialService : CatalogService<EquipoIndustrialInfo>
    {
        #region Implement Base
        public EquipoIndustrialService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "EquiposIndustriales", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public EquipoIndustrialService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public EquipoIndustrialService(Guid sessionID) : this(sessionID, null) { }

        internal EquipoIndustrialService() : this(Guid.Empty) { }

        public override void GetDetail(int idEquipoIndustrial, EquipoIndustrialInfo equipoIndustrial, bool checkStatus)
        {
            base.GetDetail(idEquipoIndustrial, equipoIndustrial, checkStatus);
            // Read after base.GetDetail has filled ItemInfo; the int casts throw if either column
            // is DBNull.
            equipoIndustrial.IdEquipo = (int)this.ItemInfo["IdEquipo"];
            equipoIndustrial.IdCuenta = (int)this.ItemInfo["IdCuenta"];
            var equipoService = new EquipoService(this.SessionID, this.Connection, this.Transaction);
            equipoService.GetDetail(equipoIndustrial.IdEquipo, equipoIndustrial.Equipo, false);
        }

        public override EquipoIndustrialInfo Update(EquipoIndustrialInfo equipoIndustrial)
        {
            EquipoService equipoService = new EquipoService(this.SessionID, this.Connection, this.Transaction);
            // Forces the service type to Industrial before saving, then links the saved Equipo's
            // Identity as IdEquipo, so the entry points at the record just written.
            equipoIndustrial.Equipo.IdServicioTipo = ServicioTipo.Industrial;
            equipoIndustrial.IdEquipo = equipoService.Update(equipoIndustrial.Equipo).Identity;
            SPUpdate.Parameters.Add("@IdEquipo", DbType.Int32).Value = equipoIndustrial.IdEquipo;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = equipoIndustrial.IdCuenta;
            return base.Update(equipoIndustrial);
        }

        protected override bool ValidateInfo(EquipoIndustrialInfo equipoIndustrial)
        {
            return base.ValidateInfo(equipoIndustrial);
        }

        public override EquipoIndustrialInfo Create()
        {
            return new EquipoIndustrialInfo();
        }
        #endregion
    }

}
