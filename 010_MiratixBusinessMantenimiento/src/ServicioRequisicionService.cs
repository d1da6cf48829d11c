/*
 * Reads and writes service-order requisitions; the header carries dates that may be unset, and the
 * detail lines carry quantities and cost. Update adds the header parameters to SPUpdate before
 * base.Update, turning each DateTime.MinValue date into a database null through DateOrNull.
 * GetDetail reads four of those dates back through ReadDate, which turns null into
 * DateTime.MinValue again. UpdateDetail writes one line per call on the instance's Connection and
 * Transaction. Constructors chain down to the three-argument one, passing Guid.Empty and null for
 * whatever is not given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class ServicioRequisicionService : DocumentService<ServicioRequisicionInfo, ServicioRequisicionDetail>
	{
        /// <summary>
        /// Unlike the other three services in this module, this one passes a non-empty third base
        /// argument. That argument shares its stem with the procedure UpdateDetail calls.
        /// </summary>
        public ServicioRequisicionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "ServiciosRequisicionesTit", "ServiciosRequisicionesDet", "MAINTENANCE_SERVICIO_REQUISICION", "IdServicioRequisicionTit", sessionID)
		{ 
			this.Connection = connection;
			this.Transaction = transaction;
		}

        public ServicioRequisicionService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public ServicioRequisicionService(Guid sessionID) : this(sessionID, null) { }

        /// <summary>
        /// Used by ServicioRequisicionFacade's constructor, so that instance has no session or
        /// connection.
        /// </summary>
        internal ServicioRequisicionService() : this(Guid.Empty) { }
        
        public override ServicioRequisicionInfo Create()
        {
            return new ServicioRequisicionInfo();
        }

        /// <summary>
        /// Reads the header columns from DocInfo. A transfer, entry or exit date stored as null (Update
        /// sends an unset one as null) is read back as DateTime.MinValue; the other dates and decimals
        /// are cast directly, so a null there throws.
        /// </summary>
        public override ServicioRequisicionInfo GetDetail(string documentId)
        {
            ServicioRequisicionInfo servicioRequisicion = base.GetDetail(documentId);

            servicioRequisicion.IdOrdenServicio = DocInfo["IdOrdenServicio"].ToString();
            servicioRequisicion.FechaOrdenServicio = (DateTime)DocInfo["FechaOrdenServicio"];
            servicioRequisicion.IdTraspasoTit = DocInfo["IdTraspasoTit"].ToString();
            servicioRequisicion.FechaTraspasoTit = ReadDate(DocInfo["FechaTraspasoTit"]);
            servicioRequisicion.TraspasoDevolucion = DocInfo["TraspasoDevolucion"].ToString();
            servicioRequisicion.FechaTraspasoDevolucion = ReadDate(DocInfo["FechaTraspasoDevolucion"]);
            servicioRequisicion.EntradaUsado = DocInfo["EntradaUsado"].ToString();
            servicioRequisicion.FechaEntradaUsado = ReadDate(DocInfo["FechaEntradaUsado"]);
            servicioRequisicion.SalidaUtilizado = DocInfo["SalidaUtilizado"].ToString();
            servicioRequisicion.FechaSalidaUtilizado = ReadDate(DocInfo["FechaSalidaUtilizado"]);
            servicioRequisicion.Cantidad = (decimal)DocInfo["Cantidad"];
            servicioRequisicion.Costo = (decimal)DocInfo["Costo"];

            return servicioRequisicion;
        }

        /// <summary>
        /// Worked case: DBNull.Value returns DateTime.MinValue, while a boxed date is unboxed as
        /// is. Comparing against DBNull.Value works by reference, because DBNull has a single
        /// instance.
        /// </summary>
        private static DateTime ReadDate(object value)
        {
            // A missing value (null) is treated the same as DBNull.
            return value == null || value == DBNull.Value ? DateTime.MinValue : (DateTime)value;
        }

        /// <summary>
        /// The cast to object gives both branches of the conditional a common type, since DateTime
        /// and DBNull do not convert to each other. Round trip: an unset FechaTraspasoTit
        /// (MinValue) is sent as null, ReadDate returns MinValue for it, and the next Update sends
        /// null again.
        /// </summary>
        private static object DateOrNull(DateTime value)
        {
            return value == DateTime.MinValue ? (object)DBNull.Value : value;
        }


        /// <summary>
        /// Parameters go onto SPUpdate before base.Update. Cantidad and Costo are sent unchanged,
        /// so zero is stored as zero rather than null.
        /// </summary>
        public override ServicioRequisicionInfo Update(ServicioRequisicionInfo servicioRequisicion)
        {
            // The text references go out as entered; the constructor makes them empty strings
            // rather than null.
            SPUpdate.Parameters.Add("@IdOrdenServicio", DbType.String).Value = servicioRequisicion.IdOrdenServicio;
            // Dates left unset are DateTime.MinValue, which a SQL datetime column cannot store, so
            // they are sent as null then.
            SPUpdate.Parameters.Add("@FechaOrdenServicio", DbType.DateTime).Value = DateOrNull(servicioRequisicion.FechaOrdenServicio);
            SPUpdate.Parameters.Add("@IdTraspasoTit", DbType.String).Value = servicioRequisicion.IdTraspasoTit;
            SPUpdate.Parameters.Add("@FechaTraspasoTit", DbType.DateTime).Value = DateOrNull(servicioRequisicion.FechaTraspasoTit);
            SPUpdate.Parameters.Add("@TraspasoDevolucion", DbType.String).Value = servicioRequisicion.TraspasoDevolucion;
            SPUpdate.Parameters.Add("@FechaTraspasoDevolucion", DbType.DateTime).Value = DateOrNull(servicioRequisicion.FechaTraspasoDevolucion);
            SPUpdate.Parameters.Add("@EntradaUsado", DbType.String).Value = servicioRequisicion.EntradaUsado;
            SPUpdate.Parameters.Add("@FechaEntradaUsado", DbType.DateTime).Value = DateOrNull(servicioRequisicion.FechaEntradaUsado);
            SPUpdate.Parameters.Add("@SalidaUtilizado", DbType.String).Value = servicioRequisicion.SalidaUtilizado;
            SPUpdate.Parameters.Add("@FechaSalidaUtilizado", DbType.DateTime).Value = DateOrNull(servicioRequisicion.FechaSalidaUtilizado);
            SPUpdate.Parameters.Add("@Cantidad", DbType.Decimal).Value = servicioRequisicion.Cantidad;
            SPUpdate.Parameters.Add("@Costo", DbType.Decimal).Value = servicioRequisicion.Costo;

            return base.Update(servicioRequisicion);
        }

        public override ServicioRequisicionDetail CreateDetail()
        {
            return new ServicioRequisicionDetail();
        }

        /// <summary>
        /// Writes each line's quantities and cost, with its own ID and the requisition's identity
        /// as the header key.
        /// </summary>
        protected override void UpdateDetail(ServicioRequisicionInfo document, ServicioRequisicionDetail docDetail)
        {

            // The procedure runs on this instance's Connection and Transaction, so each line is
            // written within the caller's transaction.
            StoredProcedure spSICDetUPD = new StoredProcedure("Maintenance", "ServiciosRequisicionesDetUPD", Connection, Transaction);

            spSICDetUPD.Parameters.Add("@ID", DbType.Int32).Value = docDetail.ID;
            // The header's Identity, not a value from the line, ties each line to its document;
            // docDetail.ID identifies the line itself.
            spSICDetUPD.Parameters.Add("@IdDocumento", DbType.String).Value = document.Identity;
            spSICDetUPD.Parameters.Add("@IdRefaccion", DbType.Int32).Value = docDetail.IdRefaccion;
            spSICDetUPD.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = docDetail.IdArticuloStock;
            spSICDetUPD.Parameters.Add("@CantidadSolicitada", DbType.Decimal).Value = docDetail.CantidadSolicitada;
            spSICDetUPD.Parameters.Add("@CantidadSurtida", DbType.Decimal).Value = docDetail.CantidadSurtida;
            spSICDetUPD.Parameters.Add("@CantidadUtilizada", DbType.Decimal).Value = docDetail.CantidadUtilizada;
            spSICDetUPD.Parameters.Add("@CantidadDevuelta", DbType.Decimal).Value = docDetail.CantidadDevuelta;
            spSICDetUPD.Parameters.Add("@Costo", DbType.Decimal).Value = docDetail.Costo;

            spSICDetUPD.Execute();
        }

        #region Manejo de actividades

        protected override void ApplyActivity(ServicioRequisicionInfo document,
            DocumentTypeInfo docType, Activity activity, Dictionary<string, object> arguments)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        protected override void CancelActivity(ServicioRequisicionInfo document,
            DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        #endregion
    }
}
