/*
 * Manages transfers between warehouses as inventory documents: header and detail rows go to and
 * from the database through stored procedures, detail lines are checked before saving, and
 * workflow activities become operations on a linked Traspaso document. ApplyActivity assigns lots
 * to the lines and calls the public step methods. Each step method reloads the transfer through a
 * second service that shares the same connection and transaction, assigns lots again, and then
 * creates a Traspaso through GenerarTraspaso or advances the one already linked in IdTraspasoTit.
 * GenerarTraspaso stores that link, and later steps and CancelarAfectacion find the Traspaso
 * through it. Every helper service is built with this instance's SessionID, Connection and
 * Transaction, so their calls run inside the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Inventario {
    /// <summary>
    /// Binds the generic document service to TransferenciaInfo headers and TransferenciaDetail
    /// lines; the table names, document-type tag and key column passed to the base in the
    /// constructor decide where rows are read and written.
    /// </summary>
    public class TransferenciaService : DocumentService<TransferenciaInfo, TransferenciaDetail> {
        /// <summary>
        /// Undoes the inventory effect of a transfer by acting on its linked Traspaso, found
        /// through the reloaded header's IdTraspasoTit, and not on the transfer rows themselves.
        /// </summary>
        public void CancelarAfectacion(string idTransferencia) {
            try {
                var svcTransferencia = new TransferenciaService(SessionID, Connection, Transaction);
                var infoTransferencia = svcTransferencia.GetDetail(idTransferencia);

                var tag = infoTransferencia.IdTraspasoTit;

                var svcTraspaso = new TraspasoService(SessionID, Connection, Transaction);
                var infoTraspaso = svcTraspaso.GetDetail(tag);

                var svcMovimiento = new SalidaService(SessionID, Connection, Transaction);
                // The outbound movement is read before the cancellation runs, so the status test
                // further down sees the state the movement had before CancelarAfectacion.
                var movimiento = svcMovimiento.GetDetail(infoTraspaso.IdMovimientoOUT);

                svcTraspaso.CancelarAfectacion(tag);

                // Only when that earlier status is "A" is the Traspaso also deactivated after its
                // effect is cancelled; any other status leaves it active.
                if (movimiento.EstatusInventario == "A") {
                    svcTraspaso.Deactivate(tag);
                }
            } catch (Exception ex) {
                // Any failure, including a BusinessException from the calls above, is wrapped with
                // the transfer id added, and the original is kept as the inner exception.
                throw new BusinessException("Error al cancelar la afectación en inventario de la transferencia: " + idTransferencia, ex);
            }
        }

        /// <summary>
        /// Loads the stored transfer by id instead of using an in-memory copy, assigns lots to its
        /// lines, then reserves stock through a newly generated Traspaso.
        /// </summary>
        public void Apartar(string idTransferencia) {
            try {
                var svcTransferencia = new TransferenciaService(SessionID, Connection, Transaction);
                var infoTransferencia = svcTransferencia.GetDetail(idTransferencia);

                Lotificar(infoTransferencia);

                Apartar(infoTransferencia);
            } catch (Exception ex) {
                throw new BusinessException("Error al apartar la transferencia: " + idTransferencia, ex);
            }
        }

        /// <summary>
        /// Same sequence as Apartar, ending in the private Transitar, which reuses the linked
        /// Traspaso when one exists.
        /// </summary>
        public void Transitar(string idTransferencia) {
            try {
                var svcTransferencia = new TransferenciaService(SessionID, Connection, Transaction);
                var infoTransferencia = svcTransferencia.GetDetail(idTransferencia);

                Lotificar(infoTransferencia);

                Transitar(infoTransferencia);
            } catch (Exception ex) {
                throw new BusinessException("Error al transitar la transferencia: " + idTransferencia, ex);
            }
        }

        /// <summary>
        /// Same sequence again; the private Aplicar runs Lotificar once more before applying.
        /// </summary>
        public void Aplicar(string idTransferencia) {
            try {
                var svcTransferencia = new TransferenciaService(SessionID, Connection, Transaction);
                var infoTransferencia = svcTransferencia.GetDetail(idTransferencia);

                Lotificar(infoTransferencia);

                Aplicar(infoTransferencia); 
            } catch (Exception ex) {
                throw new BusinessException("Error al aplicar la transferencia: " + idTransferencia, ex);
            }
        }

        /// <summary>
        /// Writes only the destination warehouse on the header through its own procedure;
        /// ApplyActivity calls it before Aplicar so the reloaded transfer already carries the
        /// warehouse that GenerarTraspaso copies.
        /// </summary>
        public void AsignarAlmacenDestino(string idTrasferencia, int idAlmacen) {
            try {
                var sp = new StoredProcedure("Inventory", "TransferenciasTitAlmacenDestinoUPD", Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.String).Value = idTrasferencia;
                sp.Parameters.Add("@IdAlmacenDestino", DbType.Int32).Value = idAlmacen;
                sp.Execute();
            } catch (Exception ex) {
                throw new BusinessException("Error al asignar almacen destino.", ex);
            }
        }

        #region Metodos privados

        private bool ValidarTransferencia(TransferenciaInfo transferencia) {
            return true;
        }

        /// <summary>
        /// Reserves stock by creating a new Traspaso with the APARTAR step on each call;
        /// IdTraspasoTit is not checked first.
        /// </summary>
        private void Apartar(TransferenciaInfo transferencia) {
            if (!ValidarTransferencia(transferencia)) {
                return;
            }

            try {
                string documentId = string.Empty;

                documentId = GenerarTraspaso(transferencia, "APARTAR");
            } catch (Exception ex) {
                throw new BusinessException("Error al aplicar la transferencia entre almacenes", ex);
            }
        }

        /// <summary>
        /// Builds a Traspaso from the transfer, saves and activates it, records its id on the
        /// transfer, then runs the step named by tagStep. The link is written before the step runs.
        /// A tagStep other than APARTAR, TRANSITAR or APLICAR leaves the Traspaso saved and active,
        /// with no step run.
        /// </summary>
        private string GenerarTraspaso(TransferenciaInfo transferencia, string tagStep) {
            string docId = string.Empty;

            var svcTraspaso = new TraspasoService(SessionID, Connection, Transaction);
            var infoTraspaso = new TraspasoInfo();

            var svcConcepto = new ConceptoService(SessionID, Connection, Transaction);
            var infoConcepto = svcConcepto.GetDetailByTag("INVENTORY_TRASPASO_TRANSFERENCIA");

            // A configured inventory concept is required; without it nothing is created and the
            // caller gets a BusinessException.
            if (infoConcepto != null) {
                infoTraspaso.IdConcepto = infoConcepto.Identity;
            } else {
                throw new BusinessException("No se configuró el concepto de inventario para el traspaso por transferencia.");
            }

            infoTraspaso.IdAlmacenOrigen = transferencia.IdAlmacenOrigen;
            infoTraspaso.IdAlmacenDestino = transferencia.IdAlmacenDestino;
            infoTraspaso.Flete = transferencia.Flete;
            infoTraspaso.Referencia = transferencia.Identity;
            infoTraspaso.Observaciones = transferencia.Observaciones;
            infoTraspaso.IdSucursal = transferencia.IdSucursal;

            // Copies each transfer line as it stands, state included or not, with quantities,
            // cost, freight, lot, serial, expiry and location.
            transferencia.Details
                .ForEach(det => {
                    var trasDet = new TraspasoDetail();
                    trasDet.IdArticuloStock = det.IdArticuloStock;
                    trasDet.CantidadEnviada = det.CantidadEnviada;
                    trasDet.CantidadRecibida = det.CantidadRecibida;
                    trasDet.IdUnidadMedida = det.IdUnidadMedida;
                    trasDet.CostoUnitario = det.CostoUnitario;
                    trasDet.Flete = det.Flete;
                    trasDet.IdLote = det.IdLote;
                    trasDet.NumSerie = det.NumSerie;
                    trasDet.FechaCaducidad = det.FechaCaducidad;
                    trasDet.IdUbicacion = det.IdUbicacion;

                    infoTraspaso.Details.Add(trasDet);
                });

            // Every copied line is flagged with SetModified before Update; the Identity returned
            // by Update is the new Traspaso id used from here on.
            infoTraspaso.Details.ForEach(det => det.SetModified());
            docId = svcTraspaso.Update(infoTraspaso).Identity;

            svcTraspaso.Activate(docId);

            // Stores the new Traspaso id on the transfer header; Transitar, Aplicar and
            // CancelarAfectacion locate the Traspaso only through this value.
            var sp = new StoredProcedure("Inventory", "TransferenciasTraspasoUPD", Connection, Transaction);
            sp.Parameters.Add("@IdTransferenciaTit", DbType.String).Value = transferencia.Identity;
            sp.Parameters.Add("@IdTraspasoTit", DbType.String).Value = docId;
            sp.Execute();

            // The three tests are independent, so exactly one step runs for a known tag and none
            // for any other value.
            if (tagStep == "APARTAR") {
                svcTraspaso.Apartar(docId);
            }

            if (tagStep == "TRANSITAR") {
                svcTraspaso.Transitar(docId);
            }

            if (tagStep == "APLICAR") {
                svcTraspaso.Aplicar(docId);
            }

            return docId;
        }

        /// <summary>
        /// If the transfer has no linked Traspaso, one is created directly in the TRANSITAR step;
        /// otherwise the existing one is advanced. In both cases the transfer header is then
        /// updated with the session user and workstation.
        /// </summary>
        private void Transitar(TransferenciaInfo transferencia) {
            if (ValidarTransferencia(transferencia)) {
                // A header whose IdTraspasoTit column is DBNull arrives here as "" because
                // GetDetail uses ToString(), so it takes the generate branch.
                if (transferencia.IdTraspasoTit.Trim() == string.Empty) {
                    GenerarTraspaso(transferencia, "TRANSITAR");
                } else {
                    TransitarTraspaso(transferencia.IdTraspasoTit);
                }
            }

            var sp = new StoredProcedure("Inventory", "TransferenciaTransitar", Connection, Transaction);
            sp.Parameters.Add("@ID", DbType.String).Value = transferencia.Identity;
            sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
            sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
            sp.Execute();
        }

        /// <summary>
        /// Mirrors Transitar for the APLICAR step, and runs Lotificar first on the instance it was
        /// given.
        /// </summary>
        private void Aplicar(TransferenciaInfo transferencia) {
            Lotificar(transferencia);

            if (ValidarTransferencia(transferencia)) {
                if (transferencia.IdTraspasoTit.Trim() == string.Empty) {
                    GenerarTraspaso(transferencia, "APLICAR");
                } else {
                    AplicarTraspaso(transferencia.IdTraspasoTit);
                }
            }

            var sp = new StoredProcedure("Inventory", "TransferenciaAplicar", Connection, Transaction);
            sp.Parameters.Add("@ID", DbType.String).Value = transferencia.Identity;
            sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
            sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
            sp.Execute();
        }

        private void TransitarTraspaso(string traspasoID) {
            var svcTraspaso = new TraspasoService(SessionID, Connection, Transaction);
            svcTraspaso.Transitar(traspasoID);
        }

        private void AplicarTraspaso(string traspasoID) {
            var svcTraspaso = new TraspasoService(SessionID, Connection, Transaction);
            svcTraspaso.Aplicar(traspasoID);
        }

        /// <summary>
        /// Assigns lots to the detail lines against the origin warehouse, passing a factory for new
        /// TransferenciaDetail lines, then saves the resulting details with UpdateDocumentDetail.
        /// </summary>
        private void Lotificar(TransferenciaInfo transferencia) {
            var svcInvMgr = new InventoryManager<TransferenciaDetail>(SessionID, Connection, Transaction);

            svcInvMgr.Lotificar(
                transferencia.Details,
                transferencia.IdAlmacenOrigen,
                () => new TransferenciaDetail(),
                false
            );

            UpdateDocumentDetail(transferencia);
        }

        #endregion

        /// <summary>
        /// Every overload ends here; connection and transaction are null unless the caller passes
        /// them.
        /// </summary>
        public TransferenciaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Inventory", "TransferenciasTit", "TransferenciasDet", "INVENTORY_TRANSFERENCIA", "IdTransferenciaTit", sessionID) {
            Connection = connection;
            Transaction = transaction;
        }

        public TransferenciaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) {
        }

        public TransferenciaService(Guid sessionID) : this(sessionID, null) {
        }

        /// <summary>
        /// Internal overload with Guid.Empty as session id.
        /// </summary>
        internal TransferenciaService() : this(Guid.Empty) {
        }

        public override TransferenciaInfo Create() {
            return new TransferenciaInfo();
        }

        /// <summary>
        /// Either throws a BusinessException for the first rule broken or returns true. Lines in
        /// the DELETED state are ignored throughout. Stock is looked up per line in the origin
        /// warehouse, not the destination.
        /// </summary>
        private bool ValidateDetail(TransferenciaInfo transferencia) {
            // Lines marked DELETED are left out of the count and of the per-line checks below.
            if (transferencia.Details.Count(d => d.State != "DELETED") == 0) {
                throw new BusinessException("El traspaso debe contener al menos una partida.");
            }

            foreach (TransferenciaDetail detail in transferencia.Details.Where(d => d.State != "DELETED")) {
                var serv = new AlmacenService(SessionID, Connection, Transaction);
                var stock = serv.LoadStock(transferencia.IdAlmacenOrigen, detail.IdArticuloStock);

                var svcUnidad = new UnidadMedidaService(SessionID, Connection, Transaction);
                var unidad = svcUnidad.GetDetailFromCache(detail.IdUnidadMedida);

                // Clears the serial on articles without series control, so such lines never take
                // part in the duplicate-serial check below.
                if (!stock.ManejaSeries) {
                    detail.NumSerie = string.Empty;
                }

                if (detail.CantidadEnviada <= 0) {
                    throw new BusinessException("Todas las partidas deben contener una cantidad mayor a cero.");
                }

                // A blank serial is rejected only when the article uses series and its
                // MetodoValuacion is "N"; with any other method a blank serial passes.
                if (stock.ManejaSeries && detail.NumSerie.Trim() == string.Empty && stock.MetodoValuacion == "N") {
                    throw new BusinessException("Debe especificar un número de serie cuando el control por series está habilitado.");
                }
            }

            // Groups non-blank serials by article and the untrimmed serial. Two lines for article
            // 10 with serial "S1" form one group of 2 and fail; "S1" and "S1 " are different keys
            // and pass.
            var grupos = (from d in transferencia.Details
                          where d.NumSerie.Trim() != string.Empty && d.State != "DELETED"
                          group d by new {d.IdArticuloStock, NumeroSerie = d.NumSerie}
                          into g
                          where g.Count() > 1
                          select new {
                              Serie = g.Key,
                              g
                          });

            // The throw inside the loop means only the first repeated serial is reported.
            foreach (var serie in grupos) {
                throw new BusinessException("El artículo " + serie.Serie.IdArticuloStock + " tiene repetida la serie " + serie.Serie.NumeroSerie);
            }

            return true;
        }

        /// <summary>
        /// ValidateDetail throws on failure, so reaching base.ValidateInfo means every line rule
        /// passed.
        /// </summary>
        protected override bool ValidateInfo(TransferenciaInfo info) {
            if (ValidateDetail(info)) {
                return base.ValidateInfo(info);
            } else {
                return true;
            }
        }

        /// <summary>
        /// Adds to the base load the transfer-specific header columns from DocInfo, the cached
        /// warehouse and branch objects, and each line's stock record.
        /// </summary>
        public override TransferenciaInfo GetDetail(string documentId) {
            var transferencia = base.GetDetail(documentId);
            // Direct casts require these columns to be non-null; only FechaEnvio and
            // FechaRecepcion are checked for DBNull below.
            transferencia.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            transferencia.IdAlmacenOrigen = (int)DocInfo["IdAlmacenOrigen"];
            transferencia.IdSucursalDestino = (int)DocInfo["IdSucursalDestino"];
            transferencia.IdAlmacenDestino = (int)DocInfo["IdAlmacenDestino"];
            // String columns go through ToString(), so a DBNull value becomes an empty string
            // instead of null.
            transferencia.IdTraspasoTit = DocInfo["IdTraspasoTit"].ToString();
            transferencia.TotalCantidad = (Decimal)DocInfo["TotalCantidad"];
            transferencia.Flete = (Decimal)DocInfo["Flete"];
            transferencia.Referencia = DocInfo["Referencia"].ToString();

            if (DocInfo["FechaEnvio"] != DBNull.Value) {
                transferencia.FechaEnvio = (DateTime)DocInfo["FechaEnvio"];
            }
            if (DocInfo["FechaRecepcion"] != DBNull.Value) {
                transferencia.FechaRecepcion = (DateTime)DocInfo["FechaRecepcion"];
            }

            transferencia.IdCorteOrigen = DocInfo["IdCorteOrigen"].ToString();
            transferencia.IdCorteDestino = DocInfo["IdCorteDestino"].ToString();
            transferencia.Observaciones = DocInfo["Observaciones"].ToString();

            var AlmacenSvc = new AlmacenService(SessionID, Connection, Transaction);
            transferencia._AlmacenOrigen = AlmacenSvc.GetDetailFromCache(transferencia.IdAlmacenOrigen);

            var SucSvc = new SucursalService(SessionID, Connection, Transaction);
            transferencia._SucursalDestino = SucSvc.GetDetailFromCache(transferencia.IdSucursalDestino);
            // A destination warehouse id of 0 is treated as not yet assigned, and no lookup is
            // made.
            if (transferencia.IdAlmacenDestino != 0) {
                transferencia._AlmacenDestino = AlmacenSvc.GetDetailFromCache(transferencia.IdAlmacenDestino);
            }

            // Stock is loaded from the origin warehouse for each line, the same source
            // ValidateDetail uses.
            transferencia.Details.ForEach(docDetail => {
                docDetail.Stock = AlmacenSvc.LoadStock(transferencia.IdAlmacenOrigen, docDetail.IdArticuloStock);
            });

            return transferencia;
        }

        /// <summary>
        /// Recomputes totals first so the stored TotalCantidad matches the current lines, then
        /// attaches the transfer's header parameters to SPUpdate before handing off to base.Update.
        /// </summary>
        public override TransferenciaInfo Update(TransferenciaInfo transferencia) {
            // Example: lines sending 5 and 3 plus a DELETED line of 2 give a TotalCantidad of 8.
            CalcularTotales(transferencia);

            SPUpdate.Parameters.Add("@IdAlmacenOrigen", DbType.Int32).Value = transferencia.IdAlmacenOrigen;
            SPUpdate.Parameters.Add("@IdSucursalDestino", DbType.Int32).Value = transferencia.IdSucursalDestino;
            SPUpdate.Parameters.Add("@IdAlmacenDestino", DbType.Int32).Value = transferencia.IdAlmacenDestino;
            SPUpdate.Parameters.Add("@TotalCantidad", DbType.Decimal).Value = transferencia.TotalCantidad;
            SPUpdate.Parameters.Add("@Flete", DbType.Decimal).Value = transferencia.Flete;
            SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = transferencia.Referencia;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = transferencia.Observaciones;

            return base.Update(transferencia);
        }

        public override TransferenciaDetail CreateDetail() {
            return new TransferenciaDetail();
        }

        protected override void UpdateDetail(TransferenciaInfo document, TransferenciaDetail docDetail) {
            var SP = new StoredProcedure("Inventory", "TransferenciasDetUPD", Connection, Transaction);

            SP.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            SP.Parameters.Add("@IdTransferenciaTit", DbType.String).Value = document.Identity;
            SP.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            SP.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = docDetail.IdArticuloStock;
            SP.Parameters.Add("@CantidadEnviada", DbType.Decimal).Value = docDetail.CantidadEnviada;
            SP.Parameters.Add("@CantidadRecibida", DbType.Decimal).Value = docDetail.CantidadRecibida;
            SP.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = docDetail.IdUnidadMedida;
            SP.Parameters.Add("@CostoUnitario", DbType.Decimal).Value = docDetail.CostoUnitario;
            SP.Parameters.Add("@Flete", DbType.Decimal).Value = docDetail.Flete;
            SP.Parameters.Add("@IdLote", DbType.Int32).Value = docDetail.IdLote;
            SP.Parameters.Add("@NumSerie", DbType.String).Value = docDetail.NumSerie;
            SP.Parameters.Add("@FechaCaducidad", DbType.DateTime).Value = docDetail.FechaCaducidad;
            SP.Parameters.Add("@IdUbicacion", DbType.Int32).Value = docDetail.IdUbicacion;

            SP.Execute();
        }

        /// <summary>
        /// After the base maps the rows, attaches the cached article-stock and unit-of-measure
        /// objects to each line.
        /// </summary>
        protected override void MapDetails(TransferenciaInfo document, DataTable details) {
            base.MapDetails(document, details);
            document.Details.ForEach(docDetail => {
                var svcArticuloStock = new ArticuloStockService(SessionID, Connection, Transaction);
                docDetail.ArticuloStock = svcArticuloStock.GetDetailFromCache(docDetail.IdArticuloStock);

                var svcUnidadMedida = new UnidadMedidaService(SessionID, Connection, Transaction);
                docDetail.UnidadMedida = svcUnidadMedida.GetDetailFromCache(docDetail.IdUnidadMedida);
            });
        }

        /// <summary>
        /// Assigns lots to the in-memory document, then dispatches on the activity tag. Each branch
        /// reloads the transfer by its Identity, so the step works from the stored rows. Tags not
        /// listed here do nothing beyond the lot assignment.
        /// </summary>
        protected override void ApplyActivity(TransferenciaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options) {
            Lotificar(document);

            if (activity.Tag == "APARTAR") {
                Apartar(document.Identity);
            }

            if (activity.Tag == "TRANSITAR") {
                Transitar(document.Identity);
            }

            // Reads idAlmacenDestino from the STEP_ARGS object in options; a value of 7 becomes
            // "7" and then the int 7. The destination is saved before Aplicar so the reloaded
            // transfer carries it.
            if (activity.Tag == "ACEPTAR") {
                var steps = (JObject)options["STEP_ARGS"];
                var idAlmacenDestino = JsonConvert.DeserializeObject<int>(steps["idAlmacenDestino"].ToString());
                AsignarAlmacenDestino(document.Identity, idAlmacenDestino);
                Aplicar(document.Identity);
            }
        }

        /// <summary>
        /// Each of the four listed tags is reversed the same way, through CancelarAfectacion on the
        /// linked Traspaso.
        /// </summary>
        protected override void CancelActivity(TransferenciaInfo document, DocumentTypeInfo docType, Activity activity) {
            if (activity.Tag == "APPLY" || activity.Tag == "APARTAR" || activity.Tag == "TRANSITAR" || activity.Tag == "ACEPTAR") {
                CancelarAfectacion(document.Identity);
            }
        }

        /// <summary>
        /// Sums CantidadEnviada over lines not in the DELETED state and stores the result on the
        /// header; no lines give 0.
        /// </summary>
        private void CalcularTotales(TransferenciaInfo transferencia) {
            // Se saca el total de cantidad del documento
            decimal totalCantidad = (from det in transferencia.Details
                                     where det.State != "DELETED"
                                     select det.CantidadEnviada).Sum();

            // Se asigna el valor a los totales del documento
            transferencia.TotalCantidad = totalCantidad;
        }
    }
}
