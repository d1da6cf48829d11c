/*
 * Reads and writes service requisitions and, when the APPLY activity runs, turns one into a
 * maintenance order. GetDetail reads the requisition columns and loads its equipment on the same
 * connection and transaction. Update adds the header parameters to SPUpdate before base.Update,
 * and UpdateDetail writes a line's equipment, priority and description through its own procedure.
 * ApplyActivity builds an OrdenInfo from the requisition and saves it through OrdenService inside
 * the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class RequisicionServicioService : DocumentService<RequisicionServicioInfo, RequisicionServicioDetail>
	{
        public RequisicionServicioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "RequisicionesServicios", "", "MAINTENANCE_REQUISICION_SERVICIO", "IdRequisicionServicio", sessionID)
		{ 
			this.Connection = connection;
			this.Transaction = transaction;
		}

        public RequisicionServicioService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public RequisicionServicioService(Guid sessionID) : this(sessionID, null) { }

        internal RequisicionServicioService() : this(Guid.Empty) { }
        
        public override RequisicionServicioInfo Create()
        {
            return new RequisicionServicioInfo();
        }

        public override RequisicionServicioInfo GetDetail(string documentId)
        {
            RequisicionServicioInfo requisicionServicio = base.GetDetail(documentId);

            // Integer columns are unboxed directly, so a DBNull throws InvalidCastException; a
            // DBNull description reads as an empty string.
            requisicionServicio.IdEquipo = (int)DocInfo["IdEquipo"];
            requisicionServicio.Prioridad = (int)DocInfo["Prioridad"];
            requisicionServicio.Descripcion = DocInfo["Descripcion"].ToString();

            EquipoService equipoService = new EquipoService(SessionID, Connection, Transaction);
            equipoService.GetDetail(requisicionServicio.IdEquipo, requisicionServicio.Equipo, false);

            return requisicionServicio;
        }


        /// <summary>
        /// The header fields go onto SPUpdate before base.Update runs.
        /// </summary>
        public override RequisicionServicioInfo Update(RequisicionServicioInfo requisicionServicio)
        {
            SPUpdate.Parameters.Add("@IdEquipo", DbType.Int32).Value = requisicionServicio.IdEquipo;
            SPUpdate.Parameters.Add("@Prioridad", DbType.Int32).Value = requisicionServicio.Prioridad;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = requisicionServicio.Descripcion;

            return base.Update(requisicionServicio);
        }

        public override RequisicionServicioDetail CreateDetail()
        {
            return new RequisicionServicioDetail();
        }

        /// <summary>
        /// Sends the line's own equipment, priority and description, on this instance's Connection
        /// and Transaction.
        /// </summary>
        protected override void UpdateDetail(RequisicionServicioInfo document, RequisicionServicioDetail docDetail)
        {

            StoredProcedure spSICDetUPD = new StoredProcedure("Maintenance", "RequisicionesServiciosUPD", Connection, Transaction);

            spSICDetUPD.Parameters.Add("@IdEquipo", DbType.Int32).Value = docDetail.IdEquipo;
            spSICDetUPD.Parameters.Add("@Prioridad", DbType.Int32).Value = docDetail.Prioridad;
            spSICDetUPD.Parameters.Add("@Descripcion", DbType.String).Value = docDetail.Descripcion;

            spSICDetUPD.Execute();
        }

        #region Manejo de actividades

        protected override void ApplyActivity(RequisicionServicioInfo document,
            DocumentTypeInfo docType, Activity activity, Dictionary<string, object> arguments)
        {
            if (activity.Tag == "APPLY")
            {

                // The order service reuses this session, connection and transaction, so the new
                // order is written within the same transaction as the activity, if one is open.
                OrdenService ordenService = new OrdenService(this.SessionID, this.Connection, this.Transaction);
                OrdenInfo  orden = new OrdenInfo();

                orden.Descripcion = document.Descripcion;
                orden.IdEquipo = document.IdEquipo;
                // The order links back to the requisition through its Identity and FechaSys.
                orden.IdRequisicionServicio = document.Identity;
                orden.FechaRequisicionServicio = document.FechaSys;
                orden.IdTipoOrden = 1;
                orden.Prioridad = document.Prioridad;
                // IdSucursal is copied from the requisition. Fields not set here keep OrdenInfo's
                // defaults, for example the parsed fixed FechaProgramada and zero costs.
                orden.IdSucursal = document.IdSucursal;

                // OrdenService.Update adds this order's fields to its SPUpdate and then calls
                // base.Update.
                ordenService.Update(orden);
            }
        }

        protected override void CancelActivity(RequisicionServicioInfo document,
            DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        #endregion
    }
}
