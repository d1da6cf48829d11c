using System;
using System.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class GrupoEquiposService : CatalogService<GrupoEquiposInfo>
    {
        #region Constructors
        /// <summary>
        /// Constructor explícito de la clase
        /// </summary>
        /// <param name="sessionID">Identificador único de sesión</param>
        /// <param name="connection">Conexión a utilizar por el servicio</param>
        /// <param name="transaction">Transacción a utilizar por el servicio</param>
        public GrupoEquiposService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "EquiposGrupos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }
        /// <summary>
        /// Constructor explícito de la clase
        /// </summary>
        /// <param name="sessionID">Identificador único de sesión</param>
        /// <param name="connection">Conexión a utilizar por el servicio</param>
        public GrupoEquiposService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {

        }
        /// <summary>
        /// Constructor explícito de la clase
        /// </summary>
        /// <param name="sessionID">Identificador único de sesión</param>
        public GrupoEquiposService(Guid sessionID)
            : this(sessionID, null)
        {

        }
        /// <summary>
        /// Constructor implícito de la clase
        /// </summary>
        internal GrupoEquiposService()
            : this(Guid.Empty)
        {

        }
        #endregion

        public override void GetDetail(Int32 idGrupoEquipos, GrupoEquiposInfo grupoEquipos, Boolean checkStatus)
        {
            // The base call must run first, because the lines below read the ItemInfo row that it
            // loads.
            base.GetDetail(idGrupoEquipos, grupoEquipos, checkStatus);

            // ToString on a DBNull column gives an empty string, so a null name or model does not
            // throw.
            grupoEquipos.Nombre = ItemInfo["Nombre"].ToString();
            grupoEquipos.Modelo = ItemInfo["Modelo"].ToString();
            // A direct cast needs the column to hold a boxed Int32; DBNull or another numeric type
            // throws InvalidCastException.
            grupoEquipos.IdMarca = (Int32)ItemInfo["IdMarca"];
            grupoEquipos.IdCuenta = (Int32)ItemInfo["IdCuenta"];

            // Zero means no brand, so no lookup is made and Marca keeps its default empty
            // instance.
            if (grupoEquipos.IdMarca != 0)
            {
                // The brand service reuses this service's connection and transaction, so the brand
                // read runs inside the same transaction.
                MarcaService marcaService = new MarcaService(SessionID, this.Connection, this.Transaction);
                marcaService.GetDetail(grupoEquipos.IdMarca, grupoEquipos.Marca, false);
            }

        }

        public override GrupoEquiposInfo Update(GrupoEquiposInfo grupoEquipos)
        {
            // The group's own fields are attached to SPUpdate before base.Update is called.
            SPUpdate.Parameters.Add("@Nombre", System.Data.DbType.String).Value = grupoEquipos.Nombre;
            SPUpdate.Parameters.Add("@Modelo", System.Data.DbType.String).Value = grupoEquipos.Modelo;
            SPUpdate.Parameters.Add("@IdMarca", System.Data.DbType.Int32).Value = grupoEquipos.IdMarca;
            SPUpdate.Parameters.Add("@IdCuenta", System.Data.DbType.Int32).Value = grupoEquipos.IdCuenta;

            return base.Update(grupoEquipos);
        }

        protected override Boolean ValidateInfo(GrupoEquiposInfo grupoEquipos)
        {
            return base.ValidateInfo(grupoEquipos);
        }

        public override GrupoEquiposInfo Create()
        {
            return new GrupoEquiposInfo();
        }

    }
}
