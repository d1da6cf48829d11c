/*
 * Reads, saves and applies Cobranza documents for delivery routes, built on the generic
 * DocumentService header and detail handling. GetCobranzaDocumento returns the route's saved
 * Cobranza for a date if one exists. Otherwise it builds a new one from the route's documents,
 * grouping them into one CobranzaDetail per payment type. Update and UpdateDetail write the
 * header, its documents, its details and each detail's document lines in that order, because each
 * child write needs the Identity, FechaSys or detail ID that its parent write produced.
 * EnqueueCobranza saves, queues and applies a Cobranza, and AplicarCobranza turns its documents
 * into sales and books any shortfall against the employee. All calls share the instance's
 * Connection and Transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Business.RH;
using Miratix.Business.Ventas;
using Miratix.Business.Credito;
using Miratix.Business.Inventario;

namespace Miratix.Business.Distribucion
{
	/// <summary>
	/// The query, save and apply methods in the Cobranzas and Aplicacion regions rethrow a
	/// BusinessException unchanged and wrap any other exception in a BusinessException with a
	/// Spanish message. Callers of those methods therefore receive only BusinessException.
	/// </summary>
	public class CobranzaService : DocumentService<CobranzaInfo, CobranzaDetail>
	{
		#region "Public Methods - Cobranzas"

		public DataTable GetRutasReparto(int idSucursal, DateTime fecha)
		{
			try
			{
				FunctionSQL fun = new FunctionSQL("Distribution", "fxRutasRepartoCobranzas", this.Connection, this.Transaction);

				fun.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
				// Passing fecha.Date drops the time of day, so a value such as 14:30 on a given
				// day is sent as midnight of that day.
				fun.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;

				return fun.GetTable();
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al consultar las rutas de reparto", ex);
			}
		}
		public CobranzaInfo GetCobranzaRuta(int idRutaReparto, DateTime fecha)
		{
			try
			{
				FunctionSQL fun = new FunctionSQL("Distribution", "fxCobranzasRutaReparto", this.Connection, this.Transaction);

				fun.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = idRutaReparto;
				fun.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;

				// The scalar is taken as the identity of the Cobranza saved for this route and
				// date; null or DBNull means there is none, and the method returns null.
				object value = fun.GetScalar();

				if (value != null && value != DBNull.Value)
				{
					// A separate service instance on the same connection and transaction loads the
					// full document, so the read joins any open transaction.
					CobranzaService service = new CobranzaService(SessionID, Connection, Transaction);
					return service.GetDetail(value.ToString());
				}

				return null;
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al consultar la cobranza de la fecha " + fecha.ToString("dddd, dd MMMM yyyy"), ex);
			}
		}
		/// <summary>
		/// Returns the saved Cobranza when one exists. Otherwise it returns an unsaved one, with
		/// every document and detail marked added, so that a later Update inserts all of them.
		/// </summary>
		public CobranzaInfo GetCobranzaDocumento(int idRutaReparto, DateTime fecha)
		{
			try
			{
				var cobranza = GetCobranzaRuta(idRutaReparto, fecha);

				// A saved Cobranza is returned as loaded; the document list below is built only
				// for a route and date with no Cobranza yet.
				if (cobranza == null)
				{
					cobranza = new CobranzaInfo();
					cobranza.IdRutaReparto = idRutaReparto;
					cobranza.FechaAfectacion = fecha;

					FunctionSQL fun = new FunctionSQL("Distribution", "fxCobranzasDocumentosLST", this.Connection, this.Transaction);

					fun.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = idRutaReparto;
					fun.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;

					var table = fun.GetTable();

					foreach (DataRow row in table.Rows)
					{
						var documento = new CobranzaDocumentoItem();
						documento.IdDocumento = row["IdDocumento"].ToString();
						documento.FechaDocumento = (DateTime)row["FechaDocumento"];
						documento.IdFormaVenta = (int)row["IdFormaVenta"];
						documento.IdTipoPago = (int)row["IdTipoPago"];
						documento.Origen = row["Origen"].ToString();
						documento.Importe = (decimal)row["Importe"];
						// Marking the item as added makes Update send it through UpdateDocumento
						// when the Cobranza is first saved.
						documento.SetAdded();

						// A document with IdFormaVenta 0 stops the whole build with an exception
						// before any cache lookup, so no partial Cobranza is returned.
						if (documento.IdFormaVenta == 0)
							throw new BusinessException("Documento [" + documento.IdDocumento + "] sin forma de venta especificada");

						var formaventaService = new FormaVentaService(this.SessionID, this.Connection, this.Transaction);
						documento.FormaVenta = formaventaService.GetDetailFromCache(documento.IdFormaVenta);

						// A forma de venta with an empty TiposPagos list is rejected, because the
						// loop below would create no detail for it.
						if (documento.FormaVenta.TiposPagos.Count == 0)
							throw new BusinessException("La forma de venta [" + documento.FormaVenta.Code + " - " + documento.FormaVenta.Nombre +
								"] no cuennta con tipo de pago");

						// One CobranzaDetail is kept per IdTipoPago and reused across documents.
						// If document A's forma de venta has payment types 1 and 2 and document
						// B's has only 2, details for 1 and 2 are created once, and B's line is
						// added to detail 2.
						documento.FormaVenta.TiposPagos.ForEach(tipoPago =>
							{
								var detail = cobranza.Details.FirstOrDefault(det => det.IdTipoPago == tipoPago.IdTipoPago);

								if (detail == null)
								{
									detail = new CobranzaDetail();
									detail.IdTipoPago = tipoPago.IdTipoPago;
									detail.TipoPago = tipoPago.TipoPago;
									detail.SetAdded();
									cobranza.Details.Add(detail);
								}

								// Only a forma de venta with exactly one payment type decides
								// where a document goes. Its IdTipoPago is overwritten and it is
								// added to that detail. With two or more types, empty details are
								// still created, but the document keeps the IdTipoPago read from
								// the row and joins no detail.
								if (documento.FormaVenta.TiposPagos.Count == 1)
								{
									documento.IdTipoPago = tipoPago.IdTipoPago;
									detail.DocumentsDet.Add(documento.IdDocumento, documento.FechaDocumento, documento.Importe);
								}
							});

						cobranza.Documentos.Add(documento);
					}
				}

				return cobranza;
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al consultar los documentos", ex);
			}
		}

		/// <summary>
		/// Loads the documents saved under a Cobranza and attaches cached FormaVenta and TipoPago
		/// objects to each item.
		/// </summary>
		public List<CobranzaDocumentoItem> GetDocumento(string idCobranza)
		{
			try
			{
				var fun = new FunctionSQL("Distribution", "fxCobranzasDocumentosByCobranza", this.Connection, this.Transaction);

				fun.Parameters.Add("@IdCobranza", DbType.String).Value = idCobranza;

				DataTable table = fun.GetTable();
				var lst = table.ToList<CobranzaDocumentoItem>();
				
				lst.ForEach(item =>
					{
						// An id of 0 or less leaves FormaVenta or TipoPago null on the item, so
						// callers must allow for missing lookups.
						if (item.IdFormaVenta > 0)
						{
							var serviceFV = new FormaVentaService(this.SessionID, this.Connection, this.Transaction);
							item.FormaVenta = serviceFV.GetDetailFromCache(item.IdFormaVenta);
						}

						if (item.IdTipoPago > 0)
						{
							var serviceTP = new TipoPagoService(this.SessionID, this.Connection, this.Transaction);
							item.TipoPago = serviceTP.GetDetailFromCache(item.IdTipoPago);
						}
					});

				return lst;
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al consultar los documentos de la cobranza", ex);
			}
		}

		public void UpdateDocumento(string idCobranza, DateTime fechaCobranza, CobranzaDocumentoItem item)
		{
			try
			{
				StoredProcedure sp = new StoredProcedure("Distribution", "CobranzasDocumentosUPD", this.Connection, this.Transaction);

				sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;

				sp.Parameters.Add("@IdCobranza", DbType.String).Value = idCobranza;
				sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = fechaCobranza;
				sp.Parameters.Add("@IdDocumento", DbType.String).Value = item.IdDocumento;
				sp.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = item.FechaDocumento;
				sp.Parameters.Add("@IdFormaVenta", DbType.Int32).Value = item.IdFormaVenta;
				sp.Parameters.Add("@IdTipoPago", DbType.Int32).Value = item.IdTipoPago;
				sp.Parameters.Add("@Importe", DbType.Decimal).Value = item.Importe;
				sp.Parameters.Add("@Origen", DbType.String).Value = item.Origen;

				sp.Execute();
				item.ID = (int)sp.Parameters["@ID"].Value;
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al actualizar los documentos de la cobranza", ex);
			}
		}

		/// <summary>
		/// Deletes one saved document row of a Cobranza by its row ID.
		/// </summary>
		public void DeleteDocumento(int idCobranzaDocumento, string idCobranza)
		{
			try
			{
				StoredProcedure sp = new StoredProcedure("Distribution", "CobranzasDocumentosDEL", this.Connection, this.Transaction);

				sp.Parameters.Add("@ID", DbType.Int32).Value = idCobranzaDocumento;
				sp.Parameters.Add("@IdDocumento", DbType.String).Value = idCobranza;

				sp.Execute();
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al eliminar el documento", ex);
			}
		}

		/// <summary>
		/// Builds the document lines of one CobranzaDetail row by row. The direct casts require ID,
		/// FechaDocumento and Importe to be non-null; a DBNull raises an exception that the catch
		/// wraps.
		/// </summary>
		public CobranzaDetail.CobranzaDocumentoDet GetDocumentoDet(int idCobranzaDet, string idCobranza)
		{
			try
			{
				var documentos = new CobranzaDetail.CobranzaDocumentoDet();

				var fun = new FunctionSQL("Distribution", "fxCobranzasDocumentosDetLST", this.Connection, this.Transaction);

				fun.Parameters.Add("@IdCobranzaDet", DbType.Int32).Value = idCobranzaDet;
				fun.Parameters.Add("@IdCobranza", DbType.String).Value = idCobranza;

				DataTable table = fun.GetTable();

				foreach (DataRow row in table.Rows)
				{
					var item = new CobranzaDetail.DocumentoItem();
					item.ID = (int)row["ID"];
					item.IdDocumento = row["IdDocumento"].ToString();
					item.FechaDocumento = (DateTime)row["FechaDocumento"];
					item.Importe = (decimal)row["Importe"];

					documentos.Add(item);
				}

				return documentos;
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al conusltar los documentos del tipo de pago", ex);
			}
		}

		public void UpdateDocumentoDet(int idCobranzaDet, string idCobranza, DateTime fechaCobranza, CobranzaDetail.DocumentoItem item)
		{
			try
			{
				StoredProcedure sp = new StoredProcedure("Distribution", "CobranzasDocumentosDetUPD", this.Connection, this.Transaction);

				sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;

				sp.Parameters.Add("@IdCobranzaDet", DbType.Int32).Value = idCobranzaDet;
				sp.Parameters.Add("@IdCobranza", DbType.String).Value = idCobranza;
				sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = fechaCobranza;
				sp.Parameters.Add("@IdDocumento", DbType.String).Value = item.IdDocumento;
				sp.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = item.FechaDocumento;
				sp.Parameters.Add("@Importe", DbType.Decimal).Value = item.Importe;

				sp.Execute();
				item.ID = (int)sp.Parameters["@ID"].Value;
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al actualizar los documentos del tipo de pago", ex);
			}
		}

		/// <summary>
		/// Deletes one document line, identified by its own ID, its detail ID and the Cobranza
		/// identity.
		/// </summary>
		public void DeleteDocumentoDet(int idCobranzaDocumentoDet, int idCobranzaDet, string idCobranza)
		{
			try
			{
				StoredProcedure sp = new StoredProcedure("Distribution", "CobranzasDocumentosDetDEL", this.Connection, this.Transaction);

				sp.Parameters.Add("@ID", DbType.Int32).Value = idCobranzaDocumentoDet;
				sp.Parameters.Add("@IdDocumentoDet", DbType.Int32).Value = idCobranzaDet;
				sp.Parameters.Add("@IdDocumento", DbType.String).Value = idCobranza;

				sp.Execute();
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al eliminar el detalle de la cobranza", ex);
			}
		}

		#endregion

		#region "Public Methods - Aplicacion"

		/// <summary>
		/// Rejects a second Cobranza for the same route and day unless the one passed in already
		/// has QUEUED status. Otherwise it saves, queues and applies it in that order.
		/// </summary>
		public CobranzaInfo EnqueueCobranza(CobranzaInfo cobranza)
		{
			try
			{
				var cobranzaRuta = GetCobranzaRuta(cobranza.IdRutaReparto, cobranza.FechaAfectacion.Date);

				var rutaService = new RutasRepartoService(this.SessionID, this.Connection, this.Transaction);
				var ruta = rutaService.GetDetailFromCache(cobranza.IdRutaReparto);

				// For example, if route 5 already has a Cobranza for today, a new Cobranza for
				// route 5 with any status but QUEUED throws, and the message names the route by
				// its Code.
				if (cobranzaRuta != null && cobranza.Status != DocumentStatus.QUEUED)
					throw new BusinessException("Existe una cobranza de la ruta [" + ruta.Code + "]");

				// Saving first gives the Cobranza the Identity that Enqueue needs, and that
				// AplicarCobranza stores as IdDocumentoRef on any receivable it creates.
				cobranza = Update(cobranza);
				this.Enqueue(cobranza.Identity);
				this.AplicarCobranza(cobranza);

				return cobranza;
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al aplicar la cobranza", ex);
			}
		}

		public CobranzaInfo AplicarCobranza(string idCobranza)
		{
			try
			{
				CobranzaService service = new CobranzaService(SessionID, Connection, Transaction);
				var cobranza  = service.GetDetail(idCobranza);

				return AplicarCobranza(cobranza);
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al aplicar la cobranza", ex);
			}
		}

		/// <summary>
		/// Creates one sale for each document with Origen "P" and compares their total with
		/// cobranza.Importe. Any amount by which the sales exceed Importe becomes a receivable
		/// against the employee's IdDeudor.
		/// </summary>
		public CobranzaInfo AplicarCobranza(CobranzaInfo cobranza)
		{
			try
			{
				var listVentas = new List<VentaInfo>();

				cobranza.Documentos.ForEach(documento =>
					{
						// Documents with any other Origen create no sale and add nothing to
						// importeVentas.
						if (documento.Origen == "P")
						{
							var ventaService = new PedidoService(this.SessionID, this.Connection, this.Transaction);
							if (documento.IdTipoPago > 0)
							{
								// A document with a payment type is passed to GenerarVenta with 0.
								// One without a payment type is passed the route's
								// IdClienteGenerico instead.
								var venta = ventaService.GenerarVenta(documento.IdDocumento, 0);
								listVentas.Add(venta);
							}
							else
							{
								var rutaService = new RutasRepartoService(SessionID, Connection, this.Transaction);
								var ruta = rutaService.GetDetailFromCache(cobranza.IdRutaReparto);

								var venta = ventaService.GenerarVenta(documento.IdDocumento, ruta.IdClienteGenerico);
								listVentas.Add(venta);
							}
						}
					});

				// With no "P" documents the list is empty and the sum is 0, so no receivable can
				// be created.
				decimal importeVentas = listVentas.Sum(v => v.Total);

				// Only a positive difference creates a receivable. Sales of 1500 against an
				// Importe of 1200 give 300; an Importe of 1200 or more against the same sales
				// gives none.
				if ((importeVentas - cobranza.Importe) > 0)
				{
					var empleadoService = new EmpleadoService(SessionID, Connection, this.Transaction);
					var empleado = empleadoService.GetDetailFromCache(cobranza.IdEmpleado);

					var cxcService = new CuentaPorCobrarService(SessionID, Connection, this.Transaction);

					var cxc = cxcService.Create();
					cxc.IdDeudor = empleado.IdDeudor;
					cxc.IdOrigen = 3;
					cxc.IdDocumentoRef = cobranza.Identity;
					cxc.FechaDocumentoRef = cobranza.FechaSys;

					var cxcDetail = cxcService.CreateDetail();
					cxcDetail.CodigoConcepto = "DIST_DESFALCO";
					cxcDetail.DescripcionConcepto = "Pago faltante en la cobranza";
					cxcDetail.Cantidad = 1;
					// With Cantidad 1, the unit price carries the whole difference, 300 in the
					// example above.
					cxcDetail.PrecioUnitario = importeVentas - cobranza.Importe;
					cxcDetail.SetAdded();
					cxc.Details.Add(cxcDetail);

					// The receivable is saved before Activate, so the Identity passed to Activate
					// is the one the save assigned.
					cxc = cxcService.Update(cxc);
					cxcService.Activate(cxc.Identity);
				}

				return cobranza;
			}
			catch (BusinessException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new BusinessException("Error al aplicar la cobranza", ex);
			}
		}

		#endregion

		#region "Constructors"

		/// <summary>
		/// Every shorter constructor chains here, passing the schema, header table, detail table
		/// and the other names the base class needs. A connection or transaction not supplied is
		/// null.
		/// </summary>
		public CobranzaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Distribution", "Cobranzas", "CobranzasDet", "DISTRIBUTION_COBRANZA", "IdCobranza", sessionID)
		{
			this.Connection = connection;
			this.Transaction = transaction;
		}

		public CobranzaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
		public CobranzaService(Guid sessionID) : this(sessionID, null) { }
		internal CobranzaService() : this(Guid.Empty) { }

		#endregion

		#region "Overrides"

		public override CobranzaInfo Create()
		{
			return new CobranzaInfo();
		}

		/// <summary>
		/// Adds the Cobranza-specific header columns read from DocInfo to the document from
		/// base.GetDetail, then loads its saved documents. The casts require those columns to be
		/// non-null.
		/// </summary>
		public override CobranzaInfo GetDetail(string documentId)
		{
			var document = base.GetDetail(documentId);

			document.FechaAfectacion = (DateTimeOffset)this.DocInfo["FechaAfectacion"];
			document.IdCaja = (int)this.DocInfo["IdCaja"];
			document.IdCorte = this.DocInfo["IdCorte"].ToString();
			document.FolioCorte = (int)this.DocInfo["FolioCorte"];
			document.IdRutaReparto = (int)this.DocInfo["IdRutaReparto"];
			document.IdEmpleado = (int)this.DocInfo["IdEmpleado"];
			document.Observaciones = this.DocInfo["Observaciones"].ToString();
			document.Monto = (decimal)this.DocInfo["Monto"];
			document.Documentos = GetDocumento(documentId);

			return document;
		}

		/// <summary>
		/// The extra header fields are added to SPUpdate before base.Update runs. Documents are
		/// saved afterwards, because they need the Identity and FechaSys returned by base.Update.
		/// </summary>
		public override CobranzaInfo Update(CobranzaInfo cobranza)
		{
			this.SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = cobranza.FechaAfectacion;
			this.SPUpdate.Parameters.Add("@IdCaja", DbType.Int32).Value = cobranza.IdCaja;
			this.SPUpdate.Parameters.Add("@IdCorte", DbType.String).Value = cobranza.IdCorte;
			this.SPUpdate.Parameters.Add("@FolioCorte", DbType.Int32).Value = cobranza.FolioCorte;
			this.SPUpdate.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = cobranza.IdRutaReparto;
			this.SPUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = cobranza.IdEmpleado;
			this.SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = cobranza.Observaciones;
			this.SPUpdate.Parameters.Add("@Importe", DbType.Decimal).Value = cobranza.Importe;
			this.SPUpdate.Parameters.Add("@Monto", DbType.Decimal).Value = cobranza.Monto;
			this.SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = cobranza.Total;

			var document = base.Update(cobranza);

			cobranza.Documentos.ForEach(item =>
				{
					// Added and modified items are saved. Deleted items are removed only if they
					// have a row ID; an item deleted before it was ever saved has ID 0 and needs
					// no delete. Items in any other state are left alone.
					switch (item.State)
					{
						case "ADDED":
						case "MODIFIED":
							this.UpdateDocumento(document.Identity, document.FechaSys, item);
							break;

						case "DELETED":
							if (item.ID > 0) this.DeleteDocumento(item.ID, document.Identity);
							break;
					}
				});

			// Reloading from the database returns the documents as stored, without the deleted
			// ones.
			document.Documentos = GetDocumento(document.Identity);
			return document;
		}

		public override CobranzaDetail CreateDetail()
		{
			return new CobranzaDetail();
		}

		/// <summary>
		/// Saves one CobranzaDetail row, then its document lines, then reloads those lines from the
		/// database.
		/// </summary>
		protected override void UpdateDetail(CobranzaInfo document, CobranzaDetail docDetail)
		{
			StoredProcedure sp = new StoredProcedure("Distribution", "CobranzasDetUPD", this.Connection, this.Transaction);

			sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;

			sp.Parameters.Add("@IdCobranza", DbType.String).Value = document.Identity;
			sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
			sp.Parameters.Add("@IdTipoPago", DbType.Int32).Value = docDetail.IdTipoPago;
			sp.Parameters.Add("@Importe", DbType.Decimal).Value = docDetail.Importe;
			sp.Parameters.Add("@Monto", DbType.Decimal).Value = docDetail.Monto;
			sp.Parameters.Add("@Origen", DbType.String).Value = docDetail.Origen;

			sp.Execute();
			// The lines must use the detail's ID returned by the procedure, which for a new detail
			// is only known after this call.
			var idCobranzaDet = (int)sp.Parameters["@ID"].Value;

			foreach (CobranzaDetail.DocumentoItem item in docDetail.DocumentsDet)
			{
				switch (item.State)
				{
					case "ADDED":
					case "MODIFIED":
						this.UpdateDocumentoDet(idCobranzaDet, document.Identity, document.FechaSys, item);
						break;

					case "DELETED":
						// As with documents, a line deleted before it was ever saved has ID 0 and
						// is skipped.
						if (item.ID > 0) this.DeleteDocumentoDet(item.ID, idCobranzaDet, document.Identity);
						break;
				}
			}

			docDetail.DocumentsDet = this.GetDocumentoDet(idCobranzaDet, document.Identity);
		}

		/// <summary>
		/// Loads each detail's document lines by the detail's ID, one query per detail.
		/// </summary>
		protected override void MapDetails(CobranzaInfo document, DataTable details)
		{
			document.Details.ForEach(detail =>
				{
					detail.DocumentsDet = this.GetDocumentoDet(detail.ID, document.Identity);
				});
		}

		protected override void ApplyActivity(CobranzaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
		{
			if (activity.Tag == "ACTION_TAG")
			{
			}
		}

		protected override void CancelActivity(CobranzaInfo document, DocumentTypeInfo docType, Activity activity)
		{
			if (activity.Tag == "ACTION_TAG")
			{
			}
		}

		#endregion
	}
}
