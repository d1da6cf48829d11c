/*
 * Saving a Vehiculo takes three steps: it writes the EquipoInfo first through EquipoService, then
 * its own row through the CatalogService base with the resulting IdEquipo, then its Llantas
 * assignments. Each helper service it creates gets this instance's connection and transaction, so
 * a caller-supplied transaction covers all of these writes. GetDetail loads in order of
 * dependence: first the columns, then the Equipo by IdEquipo, then the Llantas list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;
using Miratix.Kernel.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Miratix.Kernel.General;



namespace Miratix.Business.Mantenimiento
{
    public class VehiculoService : CatalogService<VehiculoInfo>
    {
        public List<VehiculoLlantaItem> LoadLlantas(int idVehiculo)
        {
            List<VehiculoLlantaItem> vehiculoLlantas = new List<VehiculoLlantaItem>();
            try
            {
                DataTable dataTable = new DataTable();

                // Passes Transaction so the read runs inside the caller's transaction and can see
                // rows written earlier in it.
                FunctionSQL fn = new FunctionSQL("Maintenance", "fxLlantasVehiculoLST", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdVehiculo", DbType.Int32).Value = idVehiculo;

                fn.Fill(dataTable);

                vehiculoLlantas = dataTable.ToList<VehiculoLlantaItem>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener las llantas del vehículo.", ex);
            }
            return vehiculoLlantas;
        }

        public void LlantasUpdate(int idVehiculo, List<VehiculoLlantaItem> llantas)
        {
            try
            {
                // The LlantaService shares the connection and transaction, so its Historico
                // entries join the same transaction as the assignment procedures.
                LlantaService llantaService = new LlantaService(this.SessionID, this.Connection, this.Transaction);

                // Items whose State is exactly "DELETED" are handled first. Historico is recorded
                // with 0 where the assign branch passes idVehiculo, and the llanta is then
                // unassigned.
                llantas.FindAll(i => i.State == "DELETED").ForEach(i =>
                {
                    llantaService.Historico(i.IdLlanta, 0, i.IdLlantaPosicion, Session.User.Identity, Session.WorkStation.ToString());

                    StoredProcedure sp = new StoredProcedure("Maintenance", "LlantaVehiculoDesAsignar", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdVehiculo", DbType.Int32).Value = idVehiculo;
                    sp.Parameters.Add("@IdLlanta", DbType.Int32).Value = i.IdLlanta;

                    sp.Execute();
                });

                // "ADDED" and "MODIFIED" both run the assign procedure with the item's
                // IdLlantaPosicion. Any other State, including null, is skipped. Example: [A
                // DELETED, B ADDED, C null] unassigns A, assigns B and leaves C untouched.
                llantas.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED").ForEach(i =>
                {
                    llantaService.Historico(i.IdLlanta, idVehiculo, i.IdLlantaPosicion, Session.User.Identity, Session.WorkStation.ToString());

                    StoredProcedure sp = new StoredProcedure("Maintenance", "LlantaVehiculoAsignar", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdVehiculo", DbType.Int32).Value = idVehiculo;
                    sp.Parameters.Add("@IdLlanta", DbType.Int32).Value = i.IdLlanta;
                    sp.Parameters.Add("@IdLlantaPosicion", DbType.Int32).Value = i.IdLlantaPosicion;

                    sp.Execute();
                });
            }
            catch (Exception ex)
            {
                // A null llantas list throws on FindAll and ends up here, as does any failing
                // Historico or procedure; items processed earlier are not undone by this method.
                throw new BusinessException("Error al actualizar las llantas en el vehículo.", ex);
            }
        }

        public VehiculoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Vehiculos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public VehiculoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }
        public VehiculoService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        internal VehiculoService() 
            : this(Guid.Empty)
        { }

        public override VehiculoInfo Create(string json)
        {
            VehiculoInfo vehiculo = base.Create(json);

            // The JSON is parsed a second time to take its "Equipo" member; if that member is
            // missing, the indexer returns null and ToString throws. The member is deserialized
            // with a JavascriptDateConverter built from SessionID, and the result replaces the
            // Equipo set by base.Create.
            JObject joProducto = JObject.Parse(json);
            string equipo = joProducto["Equipo"].ToString();
            vehiculo.Equipo = JsonConvert.DeserializeObject<EquipoInfo>(equipo, new JavascriptDateConverter(SessionID));

            return vehiculo;
        }

        public override void GetDetail(int idVehiculo, VehiculoInfo vehiculo, bool checkStatus)
        {
            base.GetDetail(idVehiculo, vehiculo, checkStatus);

            // IdEquipo is read before the Equipo lookup below, which depends on it.
            vehiculo.IdEquipo = (int)ItemInfo["IdEquipo"];
            vehiculo.Placas = ItemInfo["Placas"].ToString();
            vehiculo.Color = ItemInfo["Color"].ToString();
            vehiculo.NumSerieMotor = ItemInfo["NumSerieMotor"].ToString();
            vehiculo.IdCuenta = (int)ItemInfo["IdCuenta"];

            EquipoService equipoService = new EquipoService(this.SessionID, this.Connection, this.Transaction);
            // Fills the EquipoInfo already held by vehiculo, and passes false for checkStatus
            // whatever value the caller gave.
            equipoService.GetDetail(vehiculo.IdEquipo, vehiculo.Equipo, false);

            // A second VehiculoService on the same connection and transaction loads the Llantas
            // for idVehiculo.
            VehiculoService vehiculoService = new VehiculoService(this.SessionID, this.Connection, this.Transaction);
            vehiculo.Llantas = vehiculoService.LoadLlantas(idVehiculo);
        }

        public override VehiculoInfo Update(VehiculoInfo vehiculo)
        {
            EquipoService equipoService = new EquipoService(this.SessionID, this.Connection, this.Transaction);

            // Equipo is tagged ServicioTipo.Automotriz on every save, which overrides any value
            // the caller sent.
            vehiculo.Equipo.IdServicioTipo = ServicioTipo.Automotriz;
            // The Equipo is saved first so that its returned Identity can be sent below as
            // @IdEquipo.
            vehiculo.IdEquipo = equipoService.Update(vehiculo.Equipo).Identity;

            SPUpdate.Parameters.Add("@IdEquipo", DbType.Int32).Value = vehiculo.IdEquipo;
            SPUpdate.Parameters.Add("@Placas", DbType.String).Value = vehiculo.Placas;
            SPUpdate.Parameters.Add("@Color", DbType.String).Value = vehiculo.Color;
            SPUpdate.Parameters.Add("@NumSerieMotor", DbType.String).Value = vehiculo.NumSerieMotor;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = vehiculo.IdCuenta;

            VehiculoInfo vehiculoInfo = new VehiculoInfo();

            vehiculoInfo = base.Update(vehiculo);

            // Uses the Identity of the info returned by base.Update, not the one on the object
            // passed in.
            LlantasUpdate(vehiculoInfo.Identity, vehiculo.Llantas);

            

            return vehiculoInfo;
        }

        protected override bool ValidateInfo(VehiculoInfo vehiculo)
        {
            return base.ValidateInfo(vehiculo);
        }

        public override VehiculoInfo Create()
        {
            return new VehiculoInfo();
        }
    }
}
