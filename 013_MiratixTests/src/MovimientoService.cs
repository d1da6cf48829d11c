/*
 * Maps Movimiento headers and lines onto the generic document service's stored-procedure
 * persistence. Reads take the header fields from DocInfo after base.GetDetail has run. Writes
 * attach those fields to SPUpdate before handing off to base.Update. Each detail row is written by
 * its own stored procedure on the service's connection and transaction, keyed to the header's
 * Identity.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using System.Data;
using Miratix.Data;

namespace Miratix.Tests
{
    public class MovimientoService : DocumentService<MovimientoInfo, MovimientoDetail>
    {
        /// <summary>
        /// Keeps the caller's session, connection and transaction; detail writes reuse the
        /// connection and transaction.
        /// </summary>
        public MovimientoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("Inventory", "MovimientosTit", "MovimientosDet", "INV_ENT", "IdMovimientoTit", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Used by MovimientoFacade, so that service has an empty session ID and no connection or
        /// transaction.
        /// </summary>
        internal MovimientoService() : this(Guid.Empty, null, null)
        { }

        public override MovimientoInfo Create()
        {
            return new MovimientoInfo();
        }

        public override MovimientoInfo GetDetail(string documentId)
        {
            MovimientoInfo info = base.GetDetail(documentId);

            info.Almacen = this.DocInfo["Almacen"].ToString();
            info.Concepto = this.DocInfo["Concepto"].ToString();
            // Unboxing throws InvalidCastException unless the stored Total is a boxed decimal, so
            // a DBNull Total fails here.
            info.Total = (decimal)this.DocInfo["Total"];

            return info;
        }

        public override MovimientoInfo Update(MovimientoInfo info)
        {
            // Header fields go on SPUpdate before base.Update, the call that returns the saved
            // info.
            this.SPUpdate.Parameters.Add("@Almacen", DbType.String).Value = info.Almacen;
            this.SPUpdate.Parameters.Add("@Concepto", DbType.String).Value = info.Concepto;
            this.SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = info.Total;

            return base.Update(info);
        }

        public override MovimientoDetail CreateDetail()
        {
            return new MovimientoDetail();
        }

        protected override void UpdateDetail(MovimientoInfo info, MovimientoDetail docDetail)
        {
            // A new procedure is built for each row, on the same connection and transaction as the
            // header update.
            StoredProcedure updateDetail = new StoredProcedure("Inventory", "MovimientosDetUPD", this.Connection, this.Transaction);
           
            updateDetail.Parameters.Add("@ID", DbType.Int32).Value = docDetail.ID;
            // Ties the row to its header by the header's Identity and stamps it with the header's
            // FechaSys.
            updateDetail.Parameters.Add("@IdMovimientoTit", DbType.String).Value = info.Identity;
            updateDetail.Parameters.Add("@FechaSys", DbType.DateTime).Value = info.FechaSys;
            updateDetail.Parameters.Add("@Articulo", DbType.String).Value = docDetail.Articulo;
            updateDetail.Parameters.Add("@Unidad", DbType.String).Value = docDetail.Unidad;
            updateDetail.Parameters.Add("@Cantidad", DbType.Decimal).Value = docDetail.Cantidad;

            updateDetail.Execute();
        }

        protected override void ApplyActivity(MovimientoInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> arguments)
        { 
            if (activity.Tag=="ACTION_TAG")
            { 
            }
        }

        protected override void CancelActivity(MovimientoInfo document, DocumentTypeInfo docType, Activity activity)
        { 
            if (activity.Tag=="ACTION_TAG")
            { 
            }
        }

    }
}
