/*
 * Handles purchase receptions entered without a prior purchase order. For each detail line of such
 * a document, the service creates or updates a backing purchase order (OrdenService) and then a
 * reception (RecepcionService), and stores their identities back on the line. UpdateDetail runs
 * that chain in a fixed order: reset the links, generate the order, generate the reception, save
 * the detail row. MapDetails rebuilds the article and service lines from the stored reception and
 * order when the document is read. The APPLY activity activates or cancels the linked order and
 * reception through their services, and every service shares this instance's session, connection
 * and transaction.
 */
using Miratix.Data;
using System.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Compras
{
	/// <summary>
	/// Document service keyed by "IdRecepcionSinOC". Each RecepcionSinOCDetail groups one fiscal
	/// voucher (Comprobante) with its article and service lines and links to exactly one generated
	/// order and one generated reception.
	/// </summary>
	public class RecepcionSinOCService : DocumentService<RecepcionSinOCInfo, RecepcionSinOCDetail>
	{
		// Parsea de Json a RecepcionSinOCInfo
		public RecepcionSinOCInfo Deserialize(JObject recepcionJson)
		{
			// ToObject fills the header fields, but its exceptions are not wrapped because it runs
			// outside the try block.
			RecepcionSinOCInfo recepcion = recepcionJson.ToObject<RecepcionSinOCInfo>();
			try
			{
				// Details built by ToObject are discarded and rebuilt one by one from the
				// "details" array. If that key is missing or is not an array, the cast or the
				// foreach throws, and the catch below rewraps it as a BusinessException.
				recepcion.Details.Clear();
				JArray detallesJson = (JArray)recepcionJson["details"];
				foreach (JObject detalleJson in detallesJson)
				{
					RecepcionSinOCDetail detalle = detalleJson.ToObject<RecepcionSinOCDetail>();
					recepcion.Details.Add(detalle);
				}
			}
			catch (Exception e)
			{
				throw new BusinessException("Error al deserializar el documento de recepcion.", e);
			}
			return recepcion;
		}

        /// <summary>
        /// Builds or updates the purchase order behind one detail line and returns the same
        /// docDetail. On return, IdOrdenTit and FechaOrden are set, and each article or service
        /// line carries the ID of its order line in IdOrdenDetRef. GenerarRecepcion depends on
        /// those values, so this method must run first.
        /// </summary>
        public RecepcionSinOCDetail GenerarOC(RecepcionSinOCInfo RecepcionSinOC, RecepcionSinOCDetail docDetail)
        {
            OrdenService ordenSvc = new OrdenService(this.SessionID, this.Connection, this.Transaction);
            OrdenInfo Orden = new OrdenInfo();
            // An empty IdOrdenTit means no order exists yet, so a new OrdenInfo is saved.
            // Otherwise the existing order is loaded and overwritten.
            if(docDetail.IdOrdenTit != string.Empty)
            {
                Orden = ordenSvc.GetDetail(docDetail.IdOrdenTit);
            }

            // The supplier comes from the line's voucher, while department, centers, currency,
            // branch and dates come from the header. Both reference ids point back to this
            // document.
            Orden.IdProveedor = docDetail.Comprobante.IdProveedor;
            Orden.IdDepartamento = RecepcionSinOC.IdDepartamento;
            Orden.IdCentroRecepcion = RecepcionSinOC.IdCentroRecepcion;
            Orden.IdCentralCompras = RecepcionSinOC.IdCentralCompras;
            Orden.FechaEntrega = RecepcionSinOC.FechaSys;
            Orden.IdDocumentoRef = RecepcionSinOC.Identity;
            Orden.FechaDocumentoRef = RecepcionSinOC.FechaSys;
            Orden.IdRecepcionSinOC = RecepcionSinOC.Identity;
            Orden.FechaRecepcionSinOC = RecepcionSinOC.FechaSys;
            Orden.IdDivisa = RecepcionSinOC.IdDivisa;
            Orden.TipoCambio = RecepcionSinOC.TipoCambio;
            Orden.IdSucursal = RecepcionSinOC.IdSucursal;

            // Order lines are rebuilt from scratch on every save, so lines removed from the
            // document do not survive on the order.
            Orden.Details.Clear();

            // The document's own line objects are added to the order. SetModified flags each one
            // so the order's Update treats it as changed.
            docDetail.Articulos.ForEach(detail =>
            {
                detail.SetModified();
                Orden.Details.Add(detail);
            });
            
            docDetail.Servicios.ForEach(detail =>
            {
                detail.SetModified();
                Orden.Details.Add(detail);
            });
            
            // The returned order is used from here on, because its lines carry the IDs assigned on
            // save.
            Orden = ordenSvc.Update(Orden);
            
            Orden.Details.ForEach(detailOC =>
            {
                // An IdArticulo above 0 marks an article line. Anything else is searched among the
                // service lines.
                if (detailOC.IdArticulo > 0)
                {
                    RecepcionSinOCDetailArticulo ArtDetail = docDetail.Articulos.Find(articulo => articulo.IdArticulo == detailOC.IdArticulo &&
                                                                                   articulo.IdServicio == detailOC.IdServicio &&
                                                                                   articulo.IdDepartamento == detailOC.IdDepartamento &&
                                                                                   articulo.IdOrdenDetRef == 0);
                    ArtDetail.IdOrdenDetRef = detailOC.ID;
                }
                else
                {
                    RecepcionSinOCDetailServicio SvcDetail = docDetail.Servicios.Find(servicio => servicio.IdArticulo == detailOC.IdArticulo &&
                                                                                   servicio.IdServicio == detailOC.IdServicio &&
                                                                                   servicio.IdDepartamento == detailOC.IdDepartamento &&
                                                                                   servicio.IdOrdenDetRef == 0);
                    SvcDetail.IdOrdenDetRef = detailOC.ID;
                }
            });

            

            docDetail.IdOrdenTit = Orden.Identity;
            docDetail.FechaOrden = Orden.FechaSys;

            return docDetail;
        }

        /// <summary>
        /// Builds or updates the reception for one detail line, mirroring GenerarOC. It reads
        /// IdOrdenTit, FechaOrden and each line's IdOrdenDetRef, so those must already be filled by
        /// GenerarOC. It returns docDetail with IdRecepcion and FechaRecepcion set.
        /// </summary>
        public RecepcionSinOCDetail GenerarRecepcion(RecepcionSinOCInfo RecepcionSinOC, RecepcionSinOCDetail docDetail)
        {
            RecepcionService recepcionSvc = new RecepcionService(this.SessionID, this.Connection, this.Transaction);
            RecepcionInfo Recepcion = new RecepcionInfo();
            // An empty IdRecepcion means a new reception is created. Otherwise the stored one is
            // loaded and overwritten.
            if (docDetail.IdRecepcion != string.Empty)
            {
                Recepcion = recepcionSvc.GetDetail(docDetail.IdRecepcion);
            }

            Recepcion.IdCentralCompras = RecepcionSinOC.IdCentralCompras;
            Recepcion.IdCentroRecepcion = RecepcionSinOC.IdCentroRecepcion;
            Recepcion.IdProveedor = docDetail.Comprobante.IdProveedor;
            Recepcion.IdOrdenTit = docDetail.IdOrdenTit;
            Recepcion.FechaOrden = docDetail.FechaOrden;
            Recepcion.IdOperacionTipo = RecepcionSinOC.IdOperacionTipo;
            Recepcion.IdRecepcionSinOC = RecepcionSinOC.Identity;
            Recepcion.FechaRecepcionSinOC = RecepcionSinOC.FechaSys;
            // The reception points at the voucher by its ID and date, and at the order generated
            // just before.
            Recepcion.IdComprobante = docDetail.Comprobante.ID;
            Recepcion.FechaComprobante = docDetail.Comprobante.FechaComprobante;
            Recepcion.IdDivisa = RecepcionSinOC.IdDivisa;
            Recepcion.TipoCambio = RecepcionSinOC.TipoCambio;
            Recepcion.IdSucursal = RecepcionSinOC.IdSucursal;

            // Lines are rebuilt each time, as with the order.
            Recepcion.Details.Clear();
            
            docDetail.Articulos.ForEach(detail =>
            {
                // Unlike the order, the reception gets new line objects copied from the document
                // lines. IdOrdenDetRef ties each one to its order line, and IdFlujo is fixed at 0.
                RecepcionArticuloDetail recepcionDet = new RecepcionArticuloDetail
                {
                    
                    IdOrdenDetRef = detail.IdOrdenDetRef,
                    IdArticulo = detail.IdArticulo,
                    IdServicio = detail.IdServicio,
                    Articulo = detail.Articulo,
                    Cantidad = detail.Cantidad,
                    IdUnidadMedida = detail.IdUnidadMedida,
                    UnidadMedida = detail.UnidadMedida,
                    CostoUnitario = detail.CostoUnitario,
                    Impuestos = detail.Impuestos,
                    Descuentos = detail.Descuentos,
                    IdFlujo = 0,
                    IdDepartamento = detail.IdDepartamento,
                    Flete = detail.Flete,
                    IdLote = detail.IdLote,
                    NumSerie = detail.NumeroSerie,
                    FechaCaducidad = detail.FechaCaducidad,
                    IdUbicacion=detail.IdUbicacion
                };
               
               recepcionDet.SetModified();
                Recepcion.Details.Add(recepcionDet);
            });

            docDetail.Servicios.ForEach(detail =>
            {
                // Service lines carry a smaller set of fields than article lines: no description
                // unit, freight, lot, serial, expiry or location.
                RecepcionServicioDetail recepcionDet = new RecepcionServicioDetail
                {
                    IdOrdenDetRef = detail.IdOrdenDetRef,
                    IdArticulo = detail.IdArticulo,
                    IdServicio = detail.IdServicio,
                    Servicio = detail.Servicio,
                    Cantidad = detail.Cantidad,
                    IdUnidadMedida = detail.IdUnidadMedida,
                    CostoUnitario = detail.CostoUnitario,
                    Impuestos = detail.Impuestos,
                    Descuentos = detail.Descuentos,
                    IdFlujo = 0,
                    IdDepartamento = detail.IdDepartamento,

                };
                
                recepcionDet.SetModified();
                Recepcion.Details.Add(recepcionDet);
            });

            // The saved reception's identity and date are written back so UpdateDetail can persist
            // them on the detail row.
            Recepcion = recepcionSvc.Update(Recepcion);

            docDetail.IdRecepcion = Recepcion.Identity;
            docDetail.FechaRecepcion = Recepcion.FechaSys;

            return docDetail;
        }

        /// <summary>
        /// Converts one stored reception article line, plus its matching order line, back into a
        /// document article line for MapDetails. Quantities, costs and lot data come from the
        /// reception. Cost center, budget and requisition fields come from the order line.
        /// </summary>
        private RecepcionSinOCDetailArticulo ParseArticulo(RecepcionArticuloDetail DetailRec, OrdenDetail DetailOrden)
        {
           
            // _clientID takes the reception line's ID. Saldo starts equal to Cantidad, and
            // Unidades is reset to 0.
            RecepcionSinOCDetailArticulo detailRSOC = new RecepcionSinOCDetailArticulo
            {
                _clientID = DetailRec.ID,
                IdArticulo = DetailRec.IdArticulo,
                IdServicio = DetailRec.IdServicio,
                Articulo = DetailRec.Articulo,
                IdUnidadMedida = DetailRec.IdUnidadMedida,
                UnidadMedida = DetailRec.UnidadMedida,
                Cantidad = DetailRec.Cantidad,
                Saldo = DetailRec.Cantidad,
                CostoUnitario = DetailRec.CostoUnitario,
                Descuentos = DetailRec.Descuentos,
                Impuestos = DetailRec.Impuestos,
                IdDepartamento = DetailRec.IdDepartamento,
                IdCentroCosto = DetailOrden.IdCentroCosto,
                IdPresupuesto = DetailOrden.IdPresupuesto,
                IdCategoriaPresupuestal = DetailOrden.IdCategoriaPresupuestal,
                IdRequisicion = DetailOrden.IdRequisicion,
                FechaRequisicion = DetailOrden.FechaRequisicion,
                Flete = DetailRec.Flete,
                IdLote = DetailRec.IdLote,
                NumeroSerie = DetailRec.NumSerie,
                FechaCaducidad = DetailRec.FechaCaducidad,
                Unidades = 0,
                IdUbicacion=DetailRec.IdUbicacion
             
            };
            return detailRSOC;
        }

        /// <summary>
        /// Service counterpart of ParseArticulo, copying the same reception and order fields except
        /// those service lines lack.
        /// </summary>
        private RecepcionSinOCDetailServicio ParseServicio(RecepcionServicioDetail DetailRec, OrdenDetail DetailOrden)
        {

            RecepcionSinOCDetailServicio detailRSOC = new RecepcionSinOCDetailServicio
            {
                _clientID = DetailRec.ID,
                IdArticulo = DetailRec.IdArticulo,
                IdServicio = DetailRec.IdServicio,
                Servicio = DetailRec.Servicio,
                IdUnidadMedida = DetailRec.IdUnidadMedida,
                Cantidad = DetailRec.Cantidad,
                Saldo = DetailRec.Cantidad,
                CostoUnitario = DetailRec.CostoUnitario,
                Descuentos = DetailRec.Descuentos,
                Impuestos = DetailRec.Impuestos,
                IdDepartamento = DetailRec.IdDepartamento,
                IdCentroCosto = DetailOrden.IdCentroCosto,
                IdPresupuesto = DetailOrden.IdPresupuesto,
                IdCategoriaPresupuestal = DetailOrden.IdCategoriaPresupuestal,
                IdRequisicion = DetailOrden.IdRequisicion,
                FechaRequisicion = DetailOrden.FechaRequisicion,

            };
            return detailRSOC;
        }

        //-----------------------------------------------------------Actividades--------------------------------------------------------

        public void ActivityAplicarDocumentos(RecepcionSinOCInfo document)
        {

            // These instances are replaced on every iteration below, so each detail line works
            // with fresh services on the shared connection and transaction.
            OrdenService ordenSvc = new OrdenService(this.SessionID, this.Connection, this.Transaction);
            RecepcionService recepcionSvc = new RecepcionService(this.SessionID, this.Connection, this.Transaction);

            document.Details.ForEach(detail =>
            {
                ordenSvc = new OrdenService(this.SessionID, this.Connection, this.Transaction);
                recepcionSvc = new RecepcionService(this.SessionID, this.Connection, this.Transaction);

                // The order is activated and its budget reserved before the reception is touched,
                // because the reception's effects apply against that order.
                OrdenInfo oc = ordenSvc.GetDetail(detail.IdOrdenTit);
                ordenSvc.Activate(oc.Identity);
                ordenSvc.ApartarPresupuesto(oc);

                RecepcionInfo rc = recepcionSvc.GetDetail(detail.IdRecepcion);
                // After activation, the reception posts the warehouse entry, affects the order
                // balances, marks the voucher and creates the payable. The payable is addressed to
                // the header's IdBeneficiario.
                recepcionSvc.Activate(rc.Identity);
                recepcionSvc.GenerarEntradaAlmacen(rc);
                recepcionSvc.SaldosAfectarOC(rc);
                recepcionSvc.MarcarComprobante(rc);
                recepcionSvc.GenerarCXP(rc, document.IdBeneficiario);
            });
           
        }

        /// <summary>
        /// Reverses ActivityAplicarDocumentos line by line, with the same fresh-service-per-line
        /// pattern.
        /// </summary>
        public void ActivityCancelarDocumentos(RecepcionSinOCInfo document)
        {

            OrdenService ordenSvc = new OrdenService(this.SessionID, this.Connection, this.Transaction);
            RecepcionService recepcionSvc = new RecepcionService(this.SessionID, this.Connection, this.Transaction);

            document.Details.ForEach(detail =>
            {
                ordenSvc = new OrdenService(this.SessionID, this.Connection, this.Transaction);
                recepcionSvc = new RecepcionService(this.SessionID, this.Connection, this.Transaction);

                OrdenInfo oc = ordenSvc.GetDetail(detail.IdOrdenTit);
                // The budget reservation is released before the order is deactivated, which
                // reverses the activate-then-reserve order used when applying.
                ordenSvc.ApartarPresupuestoCNL(oc);
                ordenSvc.Deactivate(oc.Identity);

                RecepcionInfo rc = recepcionSvc.GetDetail(detail.IdRecepcion);
                // The reception's warehouse entry, order balances, voucher mark and payable are
                // each undone first, and the reception is deactivated last.
                recepcionSvc.CancelarEntradaAlmacen(rc);
                recepcionSvc.SaldosCancelarOC(rc);
                recepcionSvc.DesMarcarComprobante(rc);
                recepcionSvc.CancelarCXP(rc);
                recepcionSvc.Deactivate(rc.Identity);
            });
        }
        /// <summary>
        /// The base call fixes the schema, header and detail tables, the document key and the key
        /// column for this document type. The connection and transaction are kept for every nested
        /// service and stored procedure.
        /// </summary>
        public RecepcionSinOCService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Purchasing", "RecepcionesSinOC", "RecepcionesSinOCDet", "PURCHASING_RECSINOC", "IdRecepcionSinOC", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}

		/// <summary>
		/// Same as the full constructor with no transaction.
		/// </summary>
		public RecepcionSinOCService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null)
		{ }

		/// <summary>
		/// Same as above with neither connection nor transaction.
		/// </summary>
		public RecepcionSinOCService(Guid sessionID)
			: this(sessionID, null)
		{ }

		/// <summary>
		/// Uses Guid.Empty as the session id.
		/// </summary>
		internal RecepcionSinOCService()
			: this(Guid.Empty)
		{ }


		// Create
		public override RecepcionSinOCInfo Create()
		{

			// Returns an empty header; no defaults are set here.
			return new RecepcionSinOCInfo();
		}

		// GetDetail
		public override RecepcionSinOCInfo GetDetail(string documentId)
		{

			// base.GetDetail loads the common header. The fields below are read from DocInfo
			// afterwards.
			RecepcionSinOCInfo document = base.GetDetail(documentId);

			// Combo Data
			document.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
			// These are direct casts, so each column must be non-null and of exactly the cast
			// type. A DBNull value or a different numeric type throws InvalidCastException.
			document.IdCentralCompras = (int)DocInfo["IdCentralCompras"];
			document.IdCentroRecepcion = (int)DocInfo["IdCentroRecepcion"];
			document.IdBeneficiario = (int)DocInfo["IdBeneficiario"];
			document.IdDepartamento = (int)DocInfo["IdDepartamento"];
			document.IdOperacionTipo = (int)DocInfo["IdOperacionTipo"];
			document.IdDivisa = (int)DocInfo["IdDivisa"];
			document.TipoCambio = (decimal)DocInfo["TipoCambio"];
			document.Flete = (decimal)DocInfo["Flete"];


			return document;
		}

		// Update
		public override RecepcionSinOCInfo Update(RecepcionSinOCInfo recepcionSinOC)
		{

			// Combo Data
			SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = recepcionSinOC.FechaAfectacion;
			// The extra header columns are added to SPUpdate before delegating to base.Update,
			// which receives the document with these parameters already in place.
			SPUpdate.Parameters.Add("@IdCentralCompras", DbType.Int32).Value = recepcionSinOC.IdCentralCompras;
			SPUpdate.Parameters.Add("@IdCentroRecepcion", DbType.Int32).Value = recepcionSinOC.IdCentroRecepcion;
			SPUpdate.Parameters.Add("@IdBeneficiario", DbType.Int32).Value = recepcionSinOC.IdBeneficiario;
			SPUpdate.Parameters.Add("@IdDepartamento", DbType.Int32).Value = recepcionSinOC.IdDepartamento;
			SPUpdate.Parameters.Add("@IdOperacionTipo", DbType.Int32).Value = recepcionSinOC.IdOperacionTipo;
			SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = recepcionSinOC.IdDivisa;
			SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = recepcionSinOC.TipoCambio;            
            // Totals are passed as they come on the document; nothing here recomputes them from
            // the detail lines.
            SPUpdate.Parameters.Add("@Subtotal", DbType.Decimal).Value = recepcionSinOC.Subtotal;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = recepcionSinOC.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = recepcionSinOC.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = recepcionSinOC.Descuentos;
            SPUpdate.Parameters.Add("@Flete", DbType.Decimal).Value = recepcionSinOC.Flete;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = recepcionSinOC.Total;			

			return base.Update(recepcionSinOC);
		}


		// CreateDetail
		public override RecepcionSinOCDetail CreateDetail()
		{

			// Returns an empty detail line with no order or reception links.
			return new RecepcionSinOCDetail();
		}

		// UpdateDetail
		protected override void UpdateDetail(RecepcionSinOCInfo document, RecepcionSinOCDetail docDetail)
		{
            // When the line is already linked to an order or a reception, the reset procedure is
            // called first with the current links and dates. A line with both ids blank skips it.
            if (docDetail.IdOrdenTit.Trim() != string.Empty || docDetail.IdRecepcion.Trim() != string.Empty)
            {
                StoredProcedure spReset = new StoredProcedure("Purchasing", "RecepcionesSinOCDetReset", Connection, Transaction);
                spReset.Parameters.Add("@IdOrdenTit", DbType.String).Value = docDetail.IdOrdenTit;
                spReset.Parameters.Add("@FechaOrden", DbType.DateTime).Value = docDetail.FechaOrden;
                spReset.Parameters.Add("@IdRecepcion", DbType.String).Value = docDetail.IdRecepcion;
                spReset.Parameters.Add("@FechaRecepcion", DbType.DateTime).Value = docDetail.FechaRecepcion;
                spReset.Execute();
            }
            
            // The order has to be generated before the reception, because GenerarRecepcion copies
            // the order identity and line references that GenerarOC fills.
            docDetail = GenerarOC(document, docDetail);
            docDetail = GenerarRecepcion(document, docDetail);

            StoredProcedure spDetail = new StoredProcedure("Purchasing", "RecepcionesSinOCDetUPD", Connection, Transaction);
			// ID is InputOutput, so the procedure can return the row's identity for new lines.
			spDetail.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
			spDetail.Parameters.Add("@IdDocumento", DbType.String).Value = document.Identity;
            spDetail.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            spDetail.Parameters.Add("@IdComprobante", DbType.String).Value = docDetail.IdComprobante;
            // The voucher date comes from the attached Comprobante, so Comprobante must be set on
            // every detail line being saved.
            spDetail.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = docDetail.Comprobante.FechaComprobante;
            spDetail.Parameters.Add("@IdOrdenTit", DbType.String).Value = docDetail.IdOrdenTit;
            spDetail.Parameters.Add("@FechaOrden", DbType.DateTime).Value = docDetail.FechaOrden;
            spDetail.Parameters.Add("@IdRecepcion", DbType.String).Value = docDetail.IdRecepcion;
            spDetail.Parameters.Add("@FechaRecepcion", DbType.DateTime).Value = docDetail.FechaRecepcion;
            spDetail.Parameters.Add("@Subtotal", DbType.Decimal).Value = docDetail.Subtotal;
            spDetail.Parameters.Add("@Descuentos", DbType.Decimal).Value = docDetail.Descuentos;
            spDetail.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = docDetail.ImpuestosTrasladados;
            spDetail.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = docDetail.ImpuestosRetenidos;
            spDetail.Parameters.Add("@Total", DbType.Decimal).Value = docDetail.Total;

            spDetail.Execute();
		}

        // MapDetails
        protected override void MapDetails(RecepcionSinOCInfo document, DataTable details)
        {
            // The base mapping fills the detail rows. Their article and service lines and their
            // voucher are then rebuilt from the linked documents.
            base.MapDetails(document, details);

            // One call fetches every fiscal voucher for this document. Each detail then takes the
            // one whose ID equals its IdComprobante.
            FunctionSQL funcDetail = new FunctionSQL("Purchasing", "fxRecepcionesSinOCDetDetailCF", Connection, Transaction);
            funcDetail.Parameters.Add("@@IdRecepcionSinOC", DbType.String).Value = document.Identity;
            List<ComprobanteFiscalItem> Comprobantes = funcDetail.GetTable().ToList<ComprobanteFiscalItem>();
            
            document.Details.ForEach(detail =>
            {
                // Each detail loads its own order and reception through new services on the same
                // connection and transaction.
                OrdenService ordenSvc = new OrdenService(this.SessionID, this.Connection, this.Transaction);
                OrdenInfo Orden = ordenSvc.GetDetail(detail.IdOrdenTit);

                RecepcionService recepcionSvc = new RecepcionService(this.SessionID, this.Connection, this.Transaction);
                RecepcionInfo Recepcion = recepcionSvc.GetDetail(detail.IdRecepcion);
                Recepcion.Details.ForEach(docDetail => 
                {
                    // The order line is found by article, service and department. Find takes the
                    // first match, so duplicate combinations all read the budget and requisition
                    // fields of the same order line.
                    OrdenDetail detailOC = Orden.Details.Find(detOC => detOC.IdArticulo == docDetail.IdArticulo && detOC.IdServicio == docDetail.IdServicio && detOC.IdDepartamento == docDetail.IdDepartamento);
                    
                    // The runtime type of the reception line decides whether it becomes an article
                    // or a service line; any other type is skipped.
                    if (docDetail is RecepcionArticuloDetail)
                    {
                        detail.Articulos.Add(ParseArticulo((RecepcionArticuloDetail)docDetail, detailOC));
                    }
                    else if (docDetail is RecepcionServicioDetail)
                    {
                        detail.Servicios.Add(ParseServicio((RecepcionServicioDetail)docDetail, detailOC));
                    }
                });

                // If no fetched voucher has this ID, Comprobante is set to null.
                detail.Comprobante = Comprobantes.Find(c => c.ID == detail.IdComprobante);
                
            });
            
        }

        // ApplyActivity
        protected override void ApplyActivity(RecepcionSinOCInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            // Only the activity tagged "APPLY" has an effect; any other tag leaves the linked
            // documents untouched.
            if (activity.Tag == "APPLY")
            {
                ActivityAplicarDocumentos(document);
            }
        }

        // CancelActivity
        protected override void CancelActivity(RecepcionSinOCInfo document, DocumentTypeInfo docType, Activity activity)
        {
            // Cancelling the "APPLY" activity undoes it through ActivityCancelarDocumentos; other
            // tags do nothing.
            if (activity.Tag == "APPLY")
            {
                ActivityCancelarDocumentos(document);
            }
        }

    }

}
