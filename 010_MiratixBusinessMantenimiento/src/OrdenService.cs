/*
 * Reads and writes maintenance orders through the generic document service, and manages the
 * resources assigned to an order. Each instance works on the Connection and Transaction given to
 * its constructor; callers such as OrdenFacade open them and commit them. GetDetail reads the
 * order's columns after base.GetDetail and then loads the linked equipment on the same connection.
 * Update adds the order's parameters to SPUpdate before handing over to base.Update. Resource
 * assignment, removal and listing call a stored procedure or a SQL function directly and wrap any
 * failure in a BusinessException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class OrdenService : DocumentService<OrdenInfo, OrdenDetail>
	{
        /// <summary>
        /// The connection and transaction are stored after the base constructor runs. The base
        /// receives the same first argument that the procedures below use, and an empty third
        /// argument.
        /// </summary>
        public OrdenService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "Ordenes", "", "MAINTENANCE_ORDEN", "IdOrden", sessionID)
		{ 
			this.Connection = connection;
			this.Transaction = transaction;
		}

        public OrdenService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public OrdenService(Guid sessionID) : this(sessionID, null) { }

        /// <summary>
        /// Used by OrdenFacade's constructor: empty session, null connection and null transaction.
        /// </summary>
        internal OrdenService() : this(Guid.Empty) { }

        /// <summary>
        /// Runs with this instance's Transaction, so OrdenFacade's commit or rollback decides
        /// whether the assignment is kept.
        /// </summary>
        public void AsignarRecurso(string idOrden, int idRecurso)
        {

            try
            {
				StoredProcedure spSetTraspaso = new StoredProcedure("Maintenance", "OrdenesRecursosINS", Connection, Transaction);

                spSetTraspaso.Parameters.Add("@IdOrden", DbType.String).Value = idOrden;
                spSetTraspaso.Parameters.Add("@IdRecurso", DbType.String).Value = idRecurso;

                spSetTraspaso.Execute();

            }
            catch (Exception exc) { throw new BusinessException("Error al asignar recurso.", exc); }
        }

        /// <summary>
        /// Fills a new DataTable from the SQL function. When called from OrdenFacade.Recursos,
        /// Transaction is null, because that service is built without one.
        /// </summary>
        public DataTable Recursos(string idOrden)
        {

            DataTable dt = new DataTable();
            // A failure is rethrown as a BusinessException with the original as the inner
            // exception, so no partly filled table is returned.
            try
            {

                FunctionSQL spFxTraspaso = new FunctionSQL("Maintenance", "fxOrdenesRecursosLST", Connection, Transaction);

                spFxTraspaso.Parameters.Add("@IdOrden", DbType.String).Value = idOrden;

                spFxTraspaso.Fill(dt);

            }
            catch (Exception exc) { throw new BusinessException("Error al listar los recursos.", exc); }

            return dt;

        }

        /// <summary>
        /// Mirrors AsignarRecurso but calls the delete procedure, with the same parameters,
        /// transaction and error wrapping.
        /// </summary>
        public void DesasignarRecurso(string idOrden, int idRecurso)
        {

            try
            {
                StoredProcedure spSetTraspaso = new StoredProcedure("Maintenance", "OrdenesRecursosDEL", Connection, Transaction);

                spSetTraspaso.Parameters.Add("@IdOrden", DbType.String).Value = idOrden;
                spSetTraspaso.Parameters.Add("@IdRecurso", DbType.String).Value = idRecurso;

                spSetTraspaso.Execute();

            }
            catch (Exception exc) { throw new BusinessException("Error al desasignar recurso.", exc); }

            return;
        }
        
        public override OrdenInfo Create()
        {
            return new OrdenInfo();
        }

        /// <summary>
        /// Columns are read from DocInfo after base.GetDetail. Casts unbox directly, so a DBNull or
        /// differently typed column throws InvalidCastException, while ToString turns DBNull into
        /// an empty string.
        /// </summary>
        public override OrdenInfo GetDetail(string documentId)
        {
            OrdenInfo orden = base.GetDetail(documentId);

            orden.IdTipoOrden = (int)DocInfo["IdTipoOrden"];
            orden.IdRequisicionServicio = DocInfo["IdRequisicionServicio"].ToString();
            orden.FechaRequisicionServicio = (DateTime)DocInfo["FechaRequisicionServicio"];
            orden.IdEquipo = (int)DocInfo["IdEquipo"];
            orden.IdSupervisor = (int)DocInfo["IdSupervisor"];
            orden.FechaProgramada = (DateTime)DocInfo["FechaProgramada"];
            orden.TiempoEstimado = (decimal)DocInfo["TiempoEstimado"];
            orden.TiempoTrabajado = (decimal)DocInfo["TiempoTrabajado"];
            orden.Prioridad = (int)DocInfo["Prioridad"];
            orden.IdLocalizacion = (int)DocInfo["IdLocalizacion"];
            orden.IdTaller = (int)DocInfo["IdTaller"];
            orden.Descripcion = DocInfo["Descripcion"].ToString();
            orden.CostoTotal = (decimal)DocInfo["CostoTotal"];
            orden.CostoRefacciones = (decimal)DocInfo["CostoRefacciones"];
            orden.CostoManoObra = (decimal)DocInfo["CostoManoObra"];

            // Equipment is loaded on this service's session, connection and transaction. The
            // return value is ignored; orden.Equipo, created by OrdenInfo's constructor, is passed
            // as the target.
            EquipoService equipoService = new Miratix.Business.Mantenimiento.EquipoService(SessionID, Connection, Transaction);
            equipoService.GetDetail(orden.IdEquipo, orden.Equipo, false);

            return orden;
        }


        /// <summary>
        /// Adds one parameter per order field to SPUpdate, then calls base.Update.
        /// RequisicionServicioService.ApplyActivity calls this with a new OrdenInfo, so fields it
        /// leaves unset arrive with the constructor defaults.
        /// </summary>
        public override OrdenInfo Update(OrdenInfo orden)
        {
            SPUpdate.Parameters.Add("@IdTipoOrden", DbType.Int32).Value = orden.IdTipoOrden;
            SPUpdate.Parameters.Add("@IdRequisicionServicio", DbType.String).Value = orden.IdRequisicionServicio;
            SPUpdate.Parameters.Add("@FechaRequisicionServicio", DbType.DateTime).Value = orden.FechaRequisicionServicio;
            SPUpdate.Parameters.Add("@IdEquipo", DbType.Int32).Value = orden.IdEquipo;
            SPUpdate.Parameters.Add("@IdSupervisor", DbType.Int32).Value = orden.IdSupervisor;
            SPUpdate.Parameters.Add("@FechaProgramada", DbType.DateTime).Value = orden.FechaProgramada;
            SPUpdate.Parameters.Add("@TiempoEstimado", DbType.Decimal).Value = orden.TiempoEstimado;
            SPUpdate.Parameters.Add("@TiempoTrabajado", DbType.Decimal).Value = orden.TiempoTrabajado;
            SPUpdate.Parameters.Add("@Prioridad", DbType.Int32).Value = orden.Prioridad;
            SPUpdate.Parameters.Add("@IdLocalizacion", DbType.Int32).Value = orden.IdLocalizacion;
            SPUpdate.Parameters.Add("@IdTaller", DbType.Int32).Value = orden.IdTaller;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = orden.Descripcion;
            SPUpdate.Parameters.Add("@CostoTotal", DbType.Decimal).Value = orden.CostoTotal;
            SPUpdate.Parameters.Add("@CostoRefacciones", DbType.Decimal).Value = orden.CostoRefacciones;
            SPUpdate.Parameters.Add("@CostoManoObra", DbType.Decimal).Value = orden.CostoManoObra;

            return base.Update(orden);
        }

        public override OrdenDetail CreateDetail()
        {
            return new OrdenDetail();
        }

        /// <summary>
        /// Runs on the same Connection and Transaction as the header write.
        /// </summary>
        protected override void UpdateDetail(OrdenInfo document, OrdenDetail docDetail)
        {

            StoredProcedure spUpd = new StoredProcedure("Maintenance", "UPD", Connection, Transaction);

            spUpd.Execute();
        }

        #region Manejo de actividades

        protected override void ApplyActivity(OrdenInfo document,
            DocumentTypeInfo docType, Activity activity, Dictionary<string, object> arguments)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        protected override void CancelActivity(OrdenInfo document,
            DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        #endregion
    }
}
