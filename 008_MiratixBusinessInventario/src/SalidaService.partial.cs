/*
 * Binds the exit-document service to the generic document base. It covers the constructors,
 * loading a document with its header columns, warehouse and per-line stock, saving header and
 * lines through stored procedures, workflow hooks, and listing queries. Update and all four
 * searches fix Direccion at -1, and GetDetail refuses any document whose Direccion differs, so
 * only exit movements pass through this service. The APPLY workflow activity runs the private
 * Aplicar without activation when applied, and CancelarAfectacion when cancelled. Stepping back a
 * workflow step first posts an accounting cancellation through PolizaService.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Data;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Provides operations to manage the items.
    /// </summary>
    public partial class SalidaService
    {
        /// <summary>
        /// Each constructor fills the missing arguments with Guid.Empty or a null connection and
        /// transaction. The last constructor passes fixed schema, table, tag and key names to the
        /// base and stores the connection and transaction.
        /// </summary>
        internal SalidaService(): this(Guid.Empty) { }
        public SalidaService(Guid sessionID): this(sessionID, null) { }
        public SalidaService(Guid sessionID, IDbConnection connection): this(sessionID, connection, null) { }
        public SalidaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction):
            base("Inventory", "Movimientos", "MovimientosDet", "INVENTORY_SALIDA", "IdMovimiento", sessionID) 
        {
            Connection = connection;
            Transaction = transaction;
        }

        #region CRUD

        public override SalidaInfo Create()
        {
            return new SalidaInfo();
        }

        private bool ValidateDetail(SalidaInfo salida)
        {
            return true;
        }

        /// <summary>
        /// Accepts every document; no header validation is done here.
        /// </summary>
        protected override bool ValidateInfo(SalidaInfo info)
        {
            return true;
        }
        #endregion

        #region Carga Completa

        /// <summary>
        /// Loads the base document, then copies the extra header columns from the DocInfo row into
        /// the SalidaInfo.
        /// </summary>
        public override SalidaInfo GetDetail(string documentId)
        {
            SalidaInfo Movimiento = base.GetDetail(documentId);

            // Direccion -1 marks an exit. Any other value is refused before any field is copied.
            if ((int)DocInfo["Direccion"] != -1)
                throw new BusinessException("El folio no pertenece a un documento de salida.");
            
            Movimiento.IdConcepto = (int)DocInfo["IdConcepto"];
            Movimiento.IdAlmacen = (int)DocInfo["IdAlmacen"];
            // A null time becomes a default DateTimeOffset (year 1, zero offset). Code reading
            // these times has to compare against that value, not null.
            if (DocInfo["HoraMovto"] != DBNull.Value)
                Movimiento.HoraMovimiento = (DateTimeOffset)DocInfo["HoraMovto"];
            else
                Movimiento.HoraMovimiento = new DateTimeOffset();

            if (DocInfo["HoraApartado"] != DBNull.Value)
                Movimiento.HoraApartado = (DateTimeOffset)DocInfo["HoraApartado"];
            else
                Movimiento.HoraApartado = new DateTimeOffset();
            
            if (DocInfo["HoraCarga"] != DBNull.Value)
                Movimiento.HoraCarga = (DateTimeOffset)DocInfo["HoraCarga"];
            else
                Movimiento.HoraCarga = new DateTimeOffset();
            
            if (DocInfo["HoraAplicado"] != DBNull.Value)
                Movimiento.HoraAplicado = (DateTimeOffset)DocInfo["HoraAplicado"];
            else
                Movimiento.HoraAplicado = new DateTimeOffset();

            Movimiento.TotalCantidad = (decimal)DocInfo["TotalCantidad"];
            Movimiento.Flete = (decimal)DocInfo["TotalFlete"];
            Movimiento.Referencia = DocInfo["Referencia"].ToString();
            // A null reference or transfer date falls back to the fixed sentinel built in the else
            // branch.
            if (DocInfo["FechaReferencia"] != DBNull.Value) 
                Movimiento.FechaReferencia = (DateTime)DocInfo["FechaReferencia"];
            else 
                Movimiento.FechaReferencia = new DateTime(1900, 1, 1);

            // ToString turns a DBNull IdTraspaso into an empty string, which ValidarSalida treats
            // as no transfer.
            Movimiento.IdTraspaso = DocInfo["IdTraspaso"].ToString();
            if (DocInfo["FechaTraspaso"] != DBNull.Value) 
                Movimiento.FechaTraspaso = (DateTime)DocInfo["FechaTraspaso"];
            else 
                Movimiento.FechaTraspaso = new DateTime(1900, 1, 1);

            Movimiento.IdLote = (int)DocInfo["IdLote"];
            // These Guid casts expect non-null corte columns; a DBNull value here throws
            // InvalidCastException.
            Movimiento.IdCorteCaptura = (Guid)DocInfo["IdCorteCaptura"];
            Movimiento.IdCorteApartado = (Guid)DocInfo["IdCorteApartado"];
            Movimiento.IdCorteAplicado = (Guid)DocInfo["IdCorteAplicado"];
            Movimiento.IdCorteCarga = (Guid)DocInfo["IdCorteCarga"];
            Movimiento.IdCorteMovimiento = (Guid)DocInfo["IdCorteMovto"];
            Movimiento.Observaciones = DocInfo["Observaciones"].ToString();
            // CancelarAfectacion uses this value to pick the cancel routine.
            Movimiento.EstatusInventario = DocInfo["EstatusInventario"].ToString();

            AlmacenService AlmacenSvc = new AlmacenService(SessionID, Connection, Transaction);
            Movimiento.Almacen = AlmacenSvc.GetDetailFromCache(Movimiento.IdAlmacen);
            // Each line gets the stock record for this warehouse. ValidarSalida reads
            // Stock.ManejaLotes from it.
            Movimiento.Details.ForEach((docDetail) =>
            {
                docDetail.Stock = AlmacenSvc.LoadStock(Movimiento.IdAlmacen, docDetail.IdArticuloStock);
            });
            return Movimiento;
        }

        #endregion

        #region Create/Update

        /// <summary>
        /// Update a item.
        /// </summary>
        /// <param name="info">
        /// <see cref="SalidaInfo"/> object that contains the info.
        /// </param>
        public override SalidaInfo Update(SalidaInfo info)
        {
            // Only TotalCantidad is recomputed; TotalCosto is sent as it already stands on info.
            // The header parameters are added to SPUpdate before base.Update is called.
            CalcularTotales(info);
            SPUpdate.Parameters.Add("@IdAlmacen", DbType.Int32).Value = info.IdAlmacen;
            SPUpdate.Parameters.Add("@IdConcepto", DbType.Int32).Value = info.IdConcepto;
            // Always -1, so GetDetail and the searches recognise the saved row as an exit.
            SPUpdate.Parameters.Add("@Direccion", DbType.Int32).Value = -1;

            SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = info.Referencia;
            SPUpdate.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = info.FechaReferencia;

            SPUpdate.Parameters.Add("@IdTraspaso", DbType.String).Value = info.IdTraspaso;
            SPUpdate.Parameters.Add("@FechaTraspaso", DbType.DateTime).Value = info.FechaTraspaso;
            SPUpdate.Parameters.Add("@IdLote", DbType.Int32).Value = info.IdLote;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = info.Observaciones;
            SPUpdate.Parameters.Add("@TotalCantidad", DbType.Decimal).Value = info.TotalCantidad;
            SPUpdate.Parameters.Add("@TotalCosto", DbType.Decimal).Value = info.TotalCosto;
            SPUpdate.Parameters.Add("@TotalFlete", DbType.Decimal).Value = info.Flete;
            return base.Update(info);
        }

        protected override void UpdateDetail(SalidaInfo document, SalidaDetail detail)
        {
            StoredProcedure spDocumentDetail = new StoredProcedure("Inventory", "MovimientosDetUPD", Connection, Transaction);

            spDocumentDetail.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = detail.ID;
            spDocumentDetail.Parameters.Add("@IdDocumento", DbType.String).Value = document.Identity;
            spDocumentDetail.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            spDocumentDetail.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = detail.IdArticuloStock;
            spDocumentDetail.Parameters.Add("@Cantidad", DbType.Decimal).Value = detail.Cantidad;
            spDocumentDetail.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = detail.IdUnidadMedida;
            spDocumentDetail.Parameters.Add("@CostoUnitario", DbType.Decimal).Value = detail.CostoUnitario;
            // Takes the standard cost from the stock record of this warehouse, loaded here, since a
            // new line's Stock was never loaded by GetDetail.
            StockItem stock = new AlmacenService(SessionID, Connection, Transaction).LoadStock(document.IdAlmacen, detail.IdArticuloStock);
            spDocumentDetail.Parameters.Add("@CostoEstandar", DbType.Decimal).Value = stock.CostoEstandar;
            spDocumentDetail.Parameters.Add("@Flete", DbType.Decimal).Value = detail.Flete;
            spDocumentDetail.Parameters.Add("@IdLote", DbType.Int32).Value = detail.IdLote;
            spDocumentDetail.Parameters.Add("@NumSerie", DbType.String).Value = detail.NumeroSerie;
            // @FechaCaducidad is added only for items that track expiry; otherwise the procedure
            // receives no such parameter. ArticuloStock on the line is set by MapDetails.
            if (detail.ArticuloStock.ManejaCaducidad)
                spDocumentDetail.Parameters.Add("@FechaCaducidad", DbType.DateTimeOffset).Value = detail.FechaCaducidad;
            spDocumentDetail.Parameters.Add("@IdUbicacion", DbType.Int32).Value = detail.IdUbicacion;

            spDocumentDetail.Execute();
        }

        public override SalidaDetail CreateDetail()
        {
            return new SalidaDetail();
        }

        /// <summary>
        /// After the base fills the lines, each line gets its item and its unit of measure from the
        /// services' caches. New service objects are built for every line.
        /// </summary>
        protected override void MapDetails(SalidaInfo document, DataTable details)
        {
            base.MapDetails(document, details);

            document.Details.ForEach((docDetail) =>
            {
                ArticuloStockService stockSrv = new ArticuloStockService(SessionID, Connection, Transaction);
                docDetail.ArticuloStock = stockSrv.GetDetailFromCache(docDetail.IdArticuloStock);

                UnidadMedidaService unidadMedidaSrv = new UnidadMedidaService(SessionID, Connection, Transaction);
                docDetail.UnidadMedida = unidadMedidaSrv.GetDetailFromCache(docDetail.IdUnidadMedida);
            });
        }
        #endregion

        #region Workflow

        /// <summary>
        /// Only the APPLY activity touches stock. It passes activate false so Activate is not
        /// called from inside the workflow hook; any other tag does nothing here.
        /// </summary>
        protected override void ApplyActivity(SalidaInfo salida, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> arguments)
        {
            if (activity.Tag == "APPLY")
            {
                Aplicar(salida, false);
            }
        }

        /// <summary>
        /// The base cancellation runs first. Then, for APPLY, the stock effect is reversed:
        /// CancelarAfectacion reloads the document by Identity and dispatches on its
        /// EstatusInventario.
        /// </summary>
        protected override void CancelActivity(SalidaInfo document, DocumentTypeInfo docType, Activity activity)
        {
            base.CancelActivity(document, docType, activity);

            if (activity.Tag == "APPLY")
            {
                CancelarAfectacion(document.Identity);
            }
        }

        /// <summary>
        /// Posts the cancelling accounting entry for the document's current step before the base
        /// moves the document back.
        /// </summary>
        protected override void ApplyingPreviousStep(SalidaInfo info, DocumentTypeInfo docType, int idWorkflowStep, string stepTag)
        {
            PolizaService polizaSrv = new PolizaService(SessionID, Connection, Transaction);
            string idPoliza = polizaSrv.ContabilizarByDocumentoCancel(info.Identity, info.CurrentStep);

            base.ApplyingPreviousStep(info, docType, idWorkflowStep, stepTag);
        }

        #endregion

        #region Busqueda

        /// <summary>
        /// All four listing methods send the same parameters: user, branch, Direccion -1 and the
        /// document type tag. They query a function named DocumentSchema + ".fx" + DocumentTable +
        /// "LST"; for example, schema Inventory and table Movimientos give
        /// Inventory.fxMovimientosLST. Each method turns UseLocalCache off.
        /// </summary>
        public override System.Data.DataTable Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchManager search = new SearchManager(SessionID, Connection, Transaction);
            search.UseLocalCache = false;

            SearchManager.SearchParameterCollection searchParameters = new SearchManager.SearchParameterCollection();
            searchParameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            searchParameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            searchParameters.Add("@Direccion", DbType.Int32).Value = -1;
            searchParameters.Add("@DocumentTag", DbType.String).Value = DocTypeTag;

            return search.Search(DocumentSchema + ".fx" + DocumentTable + "LST", searchParameters, idBranch,
                conditions, sortOrder, page, pageSize);
        }

        /// <summary>
        /// Same function and parameters as Search, returning the page count for
        /// pageSize-independent conditions as SearchManager computes it.
        /// </summary>
        public override int GetNumberOfPages(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager search = new SearchManager(SessionID, Connection, Transaction);
            search.UseLocalCache = false;

            SearchManager.SearchParameterCollection searchParameters = new SearchManager.SearchParameterCollection();
            searchParameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            searchParameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            searchParameters.Add("@Direccion", DbType.Int32).Value = -1;
            searchParameters.Add("@DocumentTag", DbType.String).Value = DocTypeTag;

            return search.GetNumberOfPages(DocumentSchema + ".fx" + DocumentTable + "LST", searchParameters, idBranch, conditions);
        }

        /// <summary>
        /// Same function and parameters as Search, returning the total row count.
        /// </summary>
        public override int GetTotalRecords(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager search = new SearchManager(SessionID, Connection, Transaction);
            search.UseLocalCache = false;

            SearchManager.SearchParameterCollection searchParameters = new SearchManager.SearchParameterCollection();
            searchParameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            searchParameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            searchParameters.Add("@Direccion", DbType.Int32).Value = -1;
            searchParameters.Add("@DocumentTag", DbType.String).Value = DocTypeTag;

            return search.GetTotalRecords(DocumentSchema + ".fx" + DocumentTable + "LST", searchParameters, idBranch, conditions);
        }

        /// <summary>
        /// Returns SearchManager.GetStatusCount's table, computed over the same function and
        /// parameters.
        /// </summary>
        public override DataTable GetFilterGroups(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager search = new SearchManager(SessionID, Connection, Transaction);
            search.UseLocalCache = false;

            SearchManager.SearchParameterCollection searchParameters = new SearchManager.SearchParameterCollection();
            searchParameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            searchParameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            searchParameters.Add("@Direccion", DbType.Int32).Value = -1;
            searchParameters.Add("@DocumentTag", DbType.String).Value = DocTypeTag;

            return search.GetStatusCount(DocumentSchema + ".fx" + DocumentTable + "LST", searchParameters, idBranch, conditions);
        }

        #endregion

        #region Metodos Privados

        /// <summary>
        /// Sums Cantidad over the lines whose State is not "DELETED" and stores the result as
        /// TotalCantidad. Example: lines of 3 and 2 plus a DELETED line of 5 give 5.
        /// </summary>
        private void CalcularTotales(SalidaInfo salida)
        {
            decimal totalCosto = salida.Details.Where(d => d.State != "DELETED").Sum(d => d.CostoUnitario * d.Cantidad);
            decimal totalCantidad = salida.Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad);
            salida.TotalCantidad = totalCantidad;
        }

        #endregion
    }
}
