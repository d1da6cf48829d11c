/*
 * Data access for the "ServiciosTipos" table of the "Maintenance" schema and for the user
 * assignments of each TipoServicio. The list and access reads fill DataTables from database
 * functions on Connection without Transaction. AddUser and RemoveUser run stored procedures on
 * both Connection and Transaction, so they commit or roll back with the facade's transaction.
 * GetDetail and Update map Nombre and IdCuenta on top of the CatalogService base, reading ItemInfo
 * after the base call and adding SPUpdate parameters before it.
 */
using System;

using System.Data;

using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class TipoServicioService : CatalogService<TipoServicioInfo>
    {
        public DataTable LoadList()
        {
            DataTable tipoServicio = new DataTable();
            try
            {
                FunctionSQL fn = new FunctionSQL("Maintenance", "fxServiciosTiposCBO", this.Connection);
                // Unlike the other reads here, this one also depends on Session: the current
                // user's Identity is sent as @IdUsuario.
                fn.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
                fn.Fill(tipoServicio);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los Tipos de servicio.", ex);
            }
            return tipoServicio;
        }
        

        public DataTable LoadTipoServicioAccess(int idTipoServicio)
        {
            DataTable dataTable = new DataTable();
            try
            {
                FunctionSQL fn = new FunctionSQL("Maintenance", "fxTiposServiciosUsuarios", this.Connection);
                // Only the idTipoServicio is sent, and the function's rows come back as an
                // unmapped DataTable.
                fn.Parameters.Add("@IdTipoServicio", DbType.Int32).Value = idTipoServicio;
                fn.Fill(dataTable);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener datos de TuoisServiciosUsuarios.", ex);
            }
            return dataTable;
        }

        public void AddUser(int idTipoServicio, int idUsuario)
        {
            try
            {
                // Passes Transaction so the insert commits or rolls back together with the
                // transaction the facade opened.
                StoredProcedure sp = new StoredProcedure("Maintenance", "ServiciosTiposUsuariosINS", this.Connection, this.Transaction);

                sp.Parameters.Add("@IdTipoServicio", DbType.Int32).Value = idTipoServicio;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;

                sp.Execute();
            }
            catch (Exception ex)
            {
                // Any failure in building or executing the procedure is rethrown as a
                // BusinessException with the cause inside.
                throw new BusinessException("Error al agregar el usuario al tipo de servicio.", ex);
            }
        }

        public void RemoveUser(int idTipoServicio, int idUsuario)
        {
            try
            {
                // Mirrors AddUser with the delete procedure; both take the same two parameters.
                StoredProcedure sp = new StoredProcedure("Maintenance", "TipoServicioUsuarioDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdTipoServicio", DbType.Int32).Value = idTipoServicio;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el usuario del tipo de servicio.", ex);
            }
        }

        public TipoServicioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "ServiciosTipos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public TipoServicioService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }
        public TipoServicioService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        /// <summary>
        /// Parameterless instance given to TipoServicioFacade's base, with Guid.Empty and no
        /// connection.
        /// </summary>
        internal TipoServicioService()
            : this(Guid.Empty)
        { }

        public override void GetDetail(int idTipoServicio, TipoServicioInfo tipoServicio, bool checkStatus)
        {
            base.GetDetail(idTipoServicio, tipoServicio, checkStatus);

            tipoServicio.Nombre = ItemInfo["Nombre"].ToString();
            // Unboxing to int throws if IdCuenta is DBNull.
            tipoServicio.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override TipoServicioInfo Update(TipoServicioInfo tipoServicio)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoServicio.Nombre;
            // Parameter names match the columns GetDetail reads, so a new field needs a line in
            // both methods.
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = tipoServicio.IdCuenta;

            return base.Update(tipoServicio);
        }

        protected override bool ValidateInfo(TipoServicioInfo tipoServicio)
        {
            return base.ValidateInfo(tipoServicio);
        }

        public override TipoServicioInfo Create()
        {
            return new TipoServicioInfo();
        }
    }
}
