/*
 * Reads and writes vehicle group records in the Maintenance VehiculosGrupos catalog, each paired
 * with an equipment group. Create, GetDetail and Update hand the nested group to a
 * GrupoEquiposService built on this service's session, connection and transaction, so both are
 * handled on one connection. LoadVehiculosList separately lists a group's vehicles into a
 * DataTable.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json.Linq;
using System;
using System.Data;

namespace Miratix.Business.Mantenimiento
{
    public class GrupoVehiculosService : CatalogService<GrupoVehiculosInfo>
    {
        #region Methods

        public DataTable LoadVehiculosList(int idGrupoVehiculos)
        {
            DataTable vehiculosGruposList = new DataTable();
            try
            {
                // Fills the table from fxVehiculos_GrupoVehiculosLST, run on this service's
                // Connection and Transaction, with the group id as its only parameter.
                FunctionSQL eFunctionSQL = new FunctionSQL("Maintenance", "fxVehiculos_GrupoVehiculosLST", Connection, Transaction);
                eFunctionSQL.Parameters.Add("@IdGrupoVehiculos", DbType.Int32).Value = idGrupoVehiculos;
                eFunctionSQL.Fill(vehiculosGruposList);
            }
            catch (Exception e)
            {
                // Any failure while building or filling the query surfaces as a BusinessException
                // that wraps the original exception.
                throw new Kernel.Business.BusinessException("Error al obtener el listado de vehículos.", e);
            }
            return vehiculosGruposList;
        }

        #endregion

        #region Constructors

        public GrupoVehiculosService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "VehiculosGrupos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }
        public GrupoVehiculosService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        public GrupoVehiculosService(Guid sessionID)
            : this(sessionID, null)
        { }

        /// <summary>
        /// The facade builds its default service with this constructor; LoadVehiculosList in the
        /// facade replaces it with one holding the caller's session and an open connection.
        /// </summary>
        internal GrupoVehiculosService()
            : this(Guid.Empty)
        { }

        #endregion

        #region Create

        public override GrupoVehiculosInfo Create(string json)
        {
            GrupoVehiculosInfo grupoVehiculos = base.Create(json);

            JObject jObject = JObject.Parse(json);

            // The JSON must have a GrupoEquipos member. If it is absent, the indexer yields null
            // and ToString throws, so the result of base.Create is never returned.
            string grupoEgruposInfoJson = jObject["GrupoEquipos"].ToString();

            GrupoEquiposService grupoGruposService = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            grupoVehiculos.GrupoEquipos = grupoGruposService.Create(grupoEgruposInfoJson);

            return grupoVehiculos;
        }

        #endregion

        #region GetDetail

        public override void GetDetail(int idGrupoVehiculos, GrupoVehiculosInfo grupoVehiculos, bool checkStatus)
        {
            base.GetDetail(idGrupoVehiculos, grupoVehiculos, checkStatus);

            // ItemInfo is read only after base.GetDetail has run. Each (int) cast needs a non-null
            // integer column, because a DBNull value throws InvalidCastException.
            grupoVehiculos.IdEquipoGrupo = (int)this.ItemInfo["IdEquipoGrupo"];
            grupoVehiculos.Anio = (int)this.ItemInfo["Anio"];
            grupoVehiculos.IdSubMarca = (int)this.ItemInfo["IdSubMarca"];
            grupoVehiculos.Version = this.ItemInfo["Version"].ToString();
            grupoVehiculos.IdTipoMotor = (int)this.ItemInfo["IdTipoMotor"];
            grupoVehiculos.IdTipoTransmision = (int)this.ItemInfo["IdTipoTransmision"];
            grupoVehiculos.IdCuenta = (int)this.ItemInfo["IdCuenta"];

            GrupoEquiposService grupoEquiposService = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            // Loads into grupoVehiculos.GrupoEquipos, which must not be null, and passes
            // checkStatus as false whatever the caller asked for.
            grupoEquiposService.GetDetail(grupoVehiculos.IdEquipoGrupo, grupoVehiculos.GrupoEquipos, false);
        }

        #endregion

        #region Update

        public override GrupoVehiculosInfo Update(GrupoVehiculosInfo grupoVehiculos)
        {
            GrupoEquiposService grupoEquiposService = new GrupoEquiposService(this.SessionID, this.Connection, this.Transaction);
            // The equipment group is saved first, with Modelo copied from the year (Anio 2019
            // gives Modelo "2019"). Its returned Identity then becomes IdEquipoGrupo, so the
            // vehicle group row references the saved group.
            grupoVehiculos.GrupoEquipos.Modelo = grupoVehiculos.Anio.ToString();
            grupoVehiculos.GrupoEquipos = grupoEquiposService.Update(grupoVehiculos.GrupoEquipos);
            grupoVehiculos.IdEquipoGrupo = grupoVehiculos.GrupoEquipos.Identity;

            // These parameters go onto SPUpdate before base.Update so they are present when
            // base.Update runs.
            this.SPUpdate.Parameters.Add("@IdEquipoGrupo", DbType.Int32).Value = grupoVehiculos.IdEquipoGrupo;
            this.SPUpdate.Parameters.Add("@Anio", DbType.Int32).Value = grupoVehiculos.Anio;
            this.SPUpdate.Parameters.Add("@IdSubMarca", DbType.Int32).Value = grupoVehiculos.IdSubMarca;
            this.SPUpdate.Parameters.Add("@Version", DbType.String).Value = grupoVehiculos.Version;
            this.SPUpdate.Parameters.Add("@IdTipoMotor", DbType.Int32).Value = grupoVehiculos.IdTipoMotor;
            this.SPUpdate.Parameters.Add("@IdTipoTransmision", DbType.Int32).Value = grupoVehiculos.IdTipoTransmision;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = grupoVehiculos.IdCuenta;

            return base.Update(grupoVehiculos);
        }

        #endregion

        #region ValidateInfo

        protected override bool ValidateInfo(GrupoVehiculosInfo grupoVehiculos)
        {
            return base.ValidateInfo(grupoVehiculos);
        }

        #endregion

        public override GrupoVehiculosInfo Create()
        {
            return new GrupoVehiculosInfo();
        }

    }
}
