/*
 * Reads and writes service orders through the generic document service. GetDetail loads the
 * service-order columns and then the whole parent order through OrdenService, which in turn loads
 * that order's equipment. One call therefore reads three levels on the same connection and
 * transaction. Update adds the service-order parameters to SPUpdate, including a timestamp taken
 * at call time, before calling base.Update. Constructors chain down to the three-argument one; a
 * missing session is passed as Guid.Empty and a missing connection or transaction as null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class OrdenServicioService : DocumentService<OrdenServicioInfo, OrdenServicioDetail>
	{
        public OrdenServicioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "OrdenesServicios", "", "MAINTENANCE_ORDEN_SERVICIO", "IdOrdenServicio", sessionID)
		{ 
			this.Connection = connection;
			this.Transaction = transaction;
		}

        public OrdenServicioService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public OrdenServicioService(Guid sessionID) : this(sessionID, null) { }

        /// <summary>
        /// Used by OrdenServicioFacade's constructor, so that instance has no session or
        /// connection.
        /// </summary>
        internal OrdenServicioService() : this(Guid.Empty) { }
        
        public override OrdenServicioInfo Create()
        {
            return new OrdenServicioInfo();
        }

        /// <summary>
        /// Columns are unboxed directly, so a DBNull in a date, integer or decimal column throws
        /// InvalidCastException. A DBNull text column reads as an empty string.
        /// </summary>
        public override OrdenServicioInfo GetDetail(string documentId)
        {
            OrdenServicioInfo ordenServicio = base.GetDetail(documentId);

            // This value becomes the key for loading the parent order below.
            ordenServicio.IdOrden = DocInfo["IdOrden"].ToString();
            ordenServicio.FechaOrden = (DateTime)DocInfo["FechaOrden"];
            ordenServicio.IdServicio = (int)DocInfo["IdServicio"];
            ordenServicio.Diagnostico = DocInfo["Diagnostico"].ToString();
            ordenServicio.Observaciones = DocInfo["Observaciones"].ToString();
            ordenServicio.HoraIni = (DateTime)DocInfo["HoraIni"];
            ordenServicio.HoraFin = (DateTime)DocInfo["HoraFin"];
            ordenServicio.IdResponsable = (int)DocInfo["IdResponsable"];
            ordenServicio.CostoTotal = (decimal)DocInfo["CostoTotal"];
            ordenServicio.CostoRefacciones = (decimal)DocInfo["CostoRefacciones"];
            ordenServicio.CostoManoObra = (decimal)DocInfo["CostoManoObra"];
            ordenServicio.TiempoTrabajado = (decimal)DocInfo["TiempoTrabajado"];

            // Sharing SessionID, Connection and Transaction keeps the parent order read inside the
            // caller's transaction. The returned OrdenInfo replaces the placeholder created by the
            // constructor.
            OrdenService OrdenService = new OrdenService(SessionID, Connection, Transaction);
            ordenServicio.Orden = OrdenService.GetDetail(ordenServicio.IdOrden);
            

            return ordenServicio;
        }


        public override OrdenServicioInfo Update(OrdenServicioInfo ordenServicio)
        {
            
            SPUpdate.Parameters.Add("@IdOrden", DbType.String).Value = ordenServicio.IdOrden;
            SPUpdate.Parameters.Add("@FechaOrden", DbType.DateTime).Value = ordenServicio.FechaOrden;
            // FechaAfectacion is DateTime.Now, the local time of the machine running this code,
            // taken at each Update. It does not come from the info object, so saving again sends a
            // new time.
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTime).Value = DateTime.Now;
            SPUpdate.Parameters.Add("@IdServicio", DbType.Int32).Value = ordenServicio.IdServicio;
            SPUpdate.Parameters.Add("@Diagnostico", DbType.String).Value = ordenServicio.Diagnostico;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = ordenServicio.Observaciones;
            SPUpdate.Parameters.Add("@HoraIni", DbType.DateTime).Value = ordenServicio.HoraIni;
            SPUpdate.Parameters.Add("@HoraFin", DbType.DateTime).Value = ordenServicio.HoraFin;
            SPUpdate.Parameters.Add("@IdResponsable", DbType.Int32).Value = ordenServicio.IdResponsable;
            SPUpdate.Parameters.Add("@CostoTotal", DbType.Decimal).Value = ordenServicio.CostoTotal;
            SPUpdate.Parameters.Add("@CostoRefacciones", DbType.Decimal).Value = ordenServicio.CostoRefacciones;
            SPUpdate.Parameters.Add("@CostoManoObra", DbType.Decimal).Value = ordenServicio.CostoManoObra;
            SPUpdate.Parameters.Add("@TiempoTrabajado", DbType.Decimal).Value = ordenServicio.TiempoTrabajado;

            // base.Update is called last, so all the parameters above are already on SPUpdate.
            return base.Update(ordenServicio);
        }

        public override OrdenServicioDetail CreateDetail()
        {
            return new OrdenServicioDetail();
        }

        /// <summary>
        /// Runs on the same Connection and Transaction as the header write.
        /// </summary>
        protected override void UpdateDetail(OrdenServicioInfo document, OrdenServicioDetail docDetail)
        {

            StoredProcedure spUpd = new StoredProcedure("Maintenance", "UPD", Connection, Transaction);

            spUpd.Execute();
        }

        #region Manejo de actividades

        protected override void ApplyActivity(OrdenServicioInfo document,
            DocumentTypeInfo docType, Activity activity, Dictionary<string, object> arguments)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        protected override void CancelActivity(OrdenServicioInfo document,
            DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        #endregion
    }
}
