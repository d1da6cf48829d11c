/*
 * Persists, reloads and advances sales documents. Each sale has article lines and service lines,
 * and both are written through the same line procedure. Loading rebuilds typed lines from the raw
 * rows, fills in related records from cached catalogs, then attaches each line's taxes by line ID.
 * Workflow hooks run the side effects for each activity tag: issuing stock (GenerarSalida),
 * creating the receivable (GenerarCuentaPorCobrar), invoicing, and undoing each of these. Every
 * helper service is built on this service's Connection and Transaction, so all of this work runs
 * in the caller's transaction. Report loaders and the RDLC PDF renderer read the same sale through
 * GetDetail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;
using System.IO;
using Microsoft.Reporting.WebForms;
using Miratix.Business.Inventario;
using Miratix.Business.Contabilidad;
using Miratix.Business.Ventas.Informes;
using Miratix.Business.Credito;
using ConceptoInfo = Miratix.Business.Inventario.ConceptoInfo;
using ConceptoService = Miratix.Business.Inventario.ConceptoService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Miratix.Kernel.General;

namespace Miratix.Business.Ventas
{
	/// <summary>
	/// Sales document service built on the generic document base. The overrides supply the sales
	/// table names, the header parameters, the line mapping and the workflow hooks. The public
	/// helpers create the inventory issue and the receivable that are tied to a sale.
	/// </summary>
	public class VentaService: DocumentService<VentaInfo, VentaDetail>
	{
		/// <summary>
		/// Turns a client JSON payload into a VentaInfo. The generic conversion fills the header,
		/// then the line list is rebuilt by hand so that each line becomes the concrete subclass
		/// that UpdateDetail and the other methods branch on. A positive idArticulo makes a
		/// VentaArticuloDetail; otherwise a positive idServicio makes a VentaServicioDetail. Lines
		/// with neither are dropped. Any failure, such as a missing details array or a non-numeric
		/// id, is wrapped in a BusinessException.
		/// </summary>
		public VentaInfo Deserialize(JObject ventaJson)
		{
			VentaInfo documento = ventaJson.ToObject<VentaInfo>();
			try
			{
				// Remove any lines the generic conversion may have produced, so only typed lines
				// remain.
				documento.Details.Clear();
				JArray jsonDetails = (JArray)ventaJson["details"];
				foreach(JObject item in jsonDetails)
				{
					// Articles are checked first, so a line that carries both ids is treated as an
					// article.
					if((item["idArticulo"] != null) && ((int)item["idArticulo"] > 0))
					{
						VentaArticuloDetail detail = item.ToObject<VentaArticuloDetail>();
						documento.Details.Add(detail);
					}
					else if((item["idServicio"] != null) && ((int)item["idServicio"] > 0))
					{
						VentaServicioDetail detail = item.ToObject<VentaServicioDetail>();
						documento.Details.Add(detail);
					}
				}
			}
			catch(Exception ex)
			{
				throw new BusinessException("Error al deserializar el documento de venta.", ex);
			}
			return documento;
		}
		
		/// <summary>
		/// Genera la salida de inventario desde el documento de venta
		/// </summary>
		public VentaInfo GenerarSalida(VentaInfo venta, int idConcepto, string referencia, DateTime fechaReferencia)
		{
			VentaInfo documento = null;
			try
			{
				// Prevents issuing stock twice: a non-empty IdSalida means an issue already
				// exists. IdSalida must be non-null here because Trim is called on it; GetDetail
				// always sets it through ToString.
				if(venta.IdSalida.Trim() != string.Empty)
				{
					throw new BusinessException("La venta ya generó la afectación al almacén. Folio Salida: " + venta.IdSalida);
				}

				// Obtener el grupo de los artículos por conjunto de stock (art, lote, ns, fecha cad., unidad medida)
				SalidaInfo docume = new SalidaInfo();
				// The issue header takes the warehouse and posting date from the sale, and the
				// concept, reference and reference date from the caller.
				docume.IdAlmacen = venta.IdAlmacen;
				docume.FechaAfectacion = venta.FechaAfectacion;
				docume.Referencia = referencia;
				docume.FechaReferencia = fechaReferencia;
				docume.IdConcepto = idConcepto;

				// Only article lines move stock. Lines that share article, stock article, unit,
				// lot, serial and expiry collapse into one issue line whose quantity is their sum.
				// For example, two lines of 3 and 2 units with the same key give a single issue
				// line of 5. Every article line needs Articulo loaded, because the grouping key
				// reads Articulo.IdArticuloStock.
				var grupos = from d in venta.Details.FindAll(d => d is VentaArticuloDetail).Cast<VentaArticuloDetail>()
							 group d by new {d.IdArticulo,d.Articulo.IdArticuloStock,d.IdUnidadMedida,d.IdLote,d.NumeroSerie,d.FechaCaducidad} into g
							 select new
							 {
								 g.Key.IdArticulo,
								 g.Key.IdArticuloStock,
								 g.Key.IdUnidadMedida,
								 g.Key.IdLote,
								 g.Key.NumeroSerie,
								 g.Key.FechaCaducidad,
								 Items = g.ToList(),
								 Cantidad = g.Sum(i => i.Cantidad)
							 };

				foreach(var grupo in grupos)
				{
					SalidaDetail salidaDetail = new SalidaDetail();
					// Each issue line is flagged as new before the issue document is saved.
					salidaDetail.SetAdded();
					salidaDetail.IdArticuloStock = grupo.IdArticuloStock;
					salidaDetail.Cantidad = grupo.Cantidad;
					salidaDetail.IdUnidadMedida = grupo.IdUnidadMedida;
					salidaDetail.IdLote = grupo.IdLote;
					salidaDetail.NumeroSerie = grupo.NumeroSerie;
					salidaDetail.FechaCaducidad = grupo.FechaCaducidad;

					// Cargar la existencia del artículo en el almacén
					AlmacenService almacenSvc = new AlmacenService(SessionID, Connection, Transaction);
					salidaDetail.Stock = almacenSvc.LoadStock(venta.IdAlmacen, salidaDetail.IdArticuloStock);

					docume.Details.Add(salidaDetail);
				}

				// A sale with only service lines produces no issue. In that case no link is
				// written and the status is left as it is, but the sale is still reloaded and
				// returned.
				if(docume.Details.Count> 0)
				{
					SalidaService salidaSvc = new SalidaService(SessionID, Connection, Transaction);
					// Update returns the persisted issue. Aplicar and the link below both use that
					// returned copy, because it carries the assigned identity.
					SalidaInfo salida = salidaSvc.Update(docume);
					salidaSvc.Aplicar(salida);

					// Stores the link between the sale and the new issue, by identity, through a
					// stored procedure.
					StoredProcedure sp = new StoredProcedure("Sales","VentaSalida",Connection, Transaction);
					sp.Parameters.Add("@IdVenta", DbType.String).Value = venta.Identity;
					sp.Parameters.Add("@IdSalida", DbType.String).Value = salida.Identity;
					sp.Execute();

					if(venta.Status == DocumentStatus.BORRADOR) // Si estaba en autorización activarlo
					{
						// Activation happens only after the issue has been applied and linked.
						Activate(venta.Identity);
					}
				}

				// Reload the sale so the caller sees what the link procedure and the activation
				// wrote.
				documento = GetDetail(venta.Identity);
			}
			catch(Exception ex)
			{
				// Every inner error, including the duplicate-issue guard above, reaches the caller
				// wrapped in this exception with the sale's text.
				throw new BusinessException("Error al generar la salida del inventario. Venta: " + venta.ToString(), ex);
			}
			return documento;
		}

		/// <summary>
		/// Searches the sales of one branch by keyword through a table-valued SQL function and
		/// converts the resulting rows into VentaItem objects. Any failure is wrapped in a
		/// BusinessException.
		/// </summary>
		public List<VentaItem> BuscarVentas(int idBranch, string keyword)
		{
			List<VentaItem> lista = null;
			try
			{
				FunctionSQL fxVentaSearch = new FunctionSQL("Sales", "fxVentasSearch", Connection, Transaction);
				fxVentaSearch.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
				fxVentaSearch.Parameters.Add("@Keyword", DbType.String).Value = keyword;
				DataTable dataTable = new DataTable();
				fxVentaSearch.Fill(dataTable);
				lista = dataTable.ToList<VentaItem>();
			}
			catch(Exception ex)
			{
				throw new BusinessException("Error al buscar la venta.", ex);
			}
			return lista;
		}

		/// <summary>
		/// Genera la cuenta por cobrar apartir del documento de venta
		/// </summary>
		public CuentaPorCobrarInfo GenerarCuentaPorCobrar(VentaInfo document, Dictionary<string, object> Pagos)
		{
			// The steps run in this order: build the receivable from the sale, save it, post its
			// charge, run automatic collection with the given payments, activate it, then store
			// the link back on the sale. Because every helper shares this service's connection and
			// transaction, a failure at any step comes back as a single BusinessException naming
			// the sale.
			CuentaPorCobrarInfo CxCInfo = new CuentaPorCobrarInfo();
			CuentaPorCobrarService CxCSvc = new CuentaPorCobrarService(SessionID, Connection, Transaction);
			ClienteInfo clienteInfo = new ClienteInfo();
			ClienteService clienteSvc = new ClienteService(SessionID, Connection, Transaction);
			UnidadNegocioInfo unidadInfo = new UnidadNegocioInfo();
			UnidadNegocioService unidadSvc = new UnidadNegocioService(SessionID, Connection, Transaction);
			try
			{
				// Refuses to run again once the sale already has a receivable linked.
				if(document.IdCuentaPorCobrar.Trim() != string.Empty)
				{
					throw new BusinessException("El documento de venta ya tiene generado un documento de CxC con folio: " + document.IdCuentaPorCobrar);
				}

				// The business unit supplies the default CFD series. The client record supplies
				// the debtor id, the credit days and an optional overriding series.
				unidadInfo = unidadSvc.GetDetailFromCache(document.IdUnidadNegocio);
				clienteSvc.GetDetail(document.IdCliente, clienteInfo, true);

				CxCInfo.IdOrigen = document.IdOrigen;
				CxCInfo.IdConcepto = 1;
				CxCInfo.IdDeudor = clienteInfo.IdDeudor;
				CxCInfo.CondicionesPago = document.CondicionesPago;
				// With CondicionesPago equal to "C", the due date is the sale date plus the
				// debtor's DiasCredito; for example, 30 credit days put it 30 days after FechaSys.
				// With any other condition, the receivable is due on the sale date itself.
				CxCInfo.Vencimiento = ((CxCInfo.CondicionesPago == "C") ? (document.FechaSys.AddDays(clienteInfo.Deudor.DiasCredito)) : (document.FechaSys));
				CxCInfo.IdDocumentoRef = document.Identity;
				CxCInfo.FechaDocumentoRef = document.FechaSys;
				CxCInfo.IdDivisa = document.IdDivisa;
				CxCInfo.TipoCambio = document.TipoCambio;
				CxCInfo.Observaciones = document.Observaciones;
				CxCInfo.IdSucursal = document.IdSucursal;
                CxCInfo.IdCFDSerie = unidadInfo.IdCFDSerie;

                if (clienteInfo.Deudor.IdCFDSerie > 0) //La serie del deudor tiene preferencia sobre la serie de la unidad de negocio
                    CxCInfo.IdCFDSerie = clienteInfo.Deudor.IdCFDSerie;

                //Agregar las partidas de la venta
                document.Details.FindAll(d => d.Cantidad > 0).ForEach(item =>
				{
					// Only lines with a positive quantity are copied. Each one keeps its code,
					// description, unit, discounts, unit price and taxes, and IdFlujo is fixed at
					// 0.
					CuentaPorCobrarDetail detailCxC = new CuentaPorCobrarDetail();
					detailCxC.CodigoConcepto = item.Codigo;
					detailCxC.DescripcionConcepto = item.Descripcion;
					detailCxC.Cantidad = item.Cantidad;
					detailCxC.IdFlujo = 0;
					detailCxC.IdUnidadMedida = item.IdUnidadMedida;
					// Any line that is not an article is treated as a service. Article lines need
					// Articulo.ArticuloStock.CategoriaFiscal loaded, and service lines need
					// Servicio.CategoriaFiscal, to supply the fiscal product key.
					if(item is VentaArticuloDetail) // Artículo
					{
						VentaArticuloDetail itemArt = (VentaArticuloDetail)item;
						detailCxC.ClaveProductoServicio = itemArt.Articulo.ArticuloStock.CategoriaFiscal.Code;
					}
					else // Servicio
					{
						VentaServicioDetail itemSer = (VentaServicioDetail)item;
						detailCxC.ClaveProductoServicio = itemSer.Servicio.CategoriaFiscal.Code;
					}
					detailCxC.Descuentos = item.Descuentos;
					detailCxC.PrecioUnitario = item.PrecioUnitario;
					detailCxC.Impuestos = item.Impuestos;
					detailCxC.SetAdded();
					CxCInfo.Details.Add(detailCxC);
				});

				// If no line has a positive quantity, nothing is saved. The unsaved receivable
				// with no lines is returned, and the sale stays unlinked.
				if(CxCInfo.Details.Count > 0)
				{
					// Update assigns the identity. The charge is then posted, and the receivable
					// is reloaded so that automatic collection works on the persisted data. Only
					// after that is it activated and linked to the sale.
					CxCInfo = CxCSvc.Update(CxCInfo);

					CxCSvc.CargoEstadoCuenta(CxCInfo);

					CxCInfo = CxCSvc.GetDetail(CxCInfo.Identity);

					CxCSvc.GenerarAutoCobranza(CxCInfo, Pagos);

					CxCSvc.Activate(CxCInfo.Identity);

					SetCuentaPorCobrar(document.Identity, document.FechaSys, CxCInfo.Identity, CxCInfo.FechaSys);
				}
			}
			catch(Exception ex)
			{
				throw new BusinessException("Error al generar la cuenta por cobrar del documento de venta: " + document.Identity, ex);
			}
			return CxCInfo;
		}

		/// <summary>
		/// Obtiene un archivo PDF con la representación impresa de la factura
		/// </summary>
		public FileLink GenerarPdfFactura(string idVenta)
		{
			try
			{
				FileLink file = null;
				// Both conditions must hold: the sale has a receivable, and that receivable has a
				// fiscal receipt. Each missing step raises its own message, which the outer catch
				// wraps again.
				VentaInfo venta = GetDetail(idVenta);
				if(venta.IdCuentaPorCobrar.Trim() != string.Empty)
				{
					if(venta.CuentaPorCobrar.IdComprobanteTit.Trim() != string.Empty)
					{
						ComprobanteFiscalService compSvc = new ComprobanteFiscalService(SessionID, Connection, Transaction);
						file = compSvc.GenerarPdfTemporal(venta.CuentaPorCobrar.IdComprobanteTit, false);
					}
					else
					{
						throw new BusinessException("La cuenta por cobrar asociada a la venta no ha sido facturada. Folio CxC: " + venta.IdCuentaPorCobrar);
					}
				}
				else
				{
					throw new BusinessException("El documento de venta no ha sido cobrado. Folio: " + idVenta);
				}
				return file;
			}
			catch(Exception ex)
			{
				throw new BusinessException("Error al generar el PDF con la representación impresa de la factura asociada a la venta: " + idVenta, ex);
			}
		}

		/// <summary>
		/// Runs the same two checks as GenerarPdfFactura, but returns the stored XML file of the
		/// fiscal receipt instead of rendering a PDF.
		/// </summary>
		public FileLink GetXmlFactura(string idVenta)
		{
			try
			{
				FileLink file = null;
				VentaInfo venta = GetDetail(idVenta);

				if(venta.IdCuentaPorCobrar.Trim() != string.Empty)
				{
					if(venta.CuentaPorCobrar.IdComprobanteTit.Trim() != string.Empty)
					{
						ComprobanteFiscalService compSvc = new ComprobanteFiscalService(SessionID, Connection, Transaction);
						file = compSvc.GetXmlFile(venta.CuentaPorCobrar.IdComprobanteTit);
					}
					else
					{
						throw new BusinessException("La cuenta por cobrar asociada a la venta no ha sido facturada. Folio CxC: " + venta.IdCuentaPorCobrar);
					}
				}
				else
				{
					throw new BusinessException("El documento de venta no ha sido cobrado. Folio: " + idVenta);
				}
				return file;
			}
			catch(Exception ex)
			{
				throw new BusinessException("Error al obtener el xml de la factura asociada a la venta: " + idVenta, ex);
			}
		}

		/// <summary>
		/// Asigna la cuenta por cobrar generada a la venta
		/// </summary>
		private void SetCuentaPorCobrar(string IdVentaTit, DateTime Fecha, string IdCuentaPorCobrarTit,DateTime FechaCuentaPorCobrar)
		{
			// Only the date portion of each date is passed, so the time of day is dropped for both
			// the sale and the receivable.
			StoredProcedure spUpdateCuentaPorCobrarsDet = new StoredProcedure("Sales", "VentasTitCuentasPorCobrarSet", Connection, Transaction);
			spUpdateCuentaPorCobrarsDet.Parameters.Add("@IdVenta", DbType.String).Value = IdVentaTit;
			spUpdateCuentaPorCobrarsDet.Parameters.Add("@Fecha", DbType.DateTime).Value = Fecha.ToShortDateString();
			spUpdateCuentaPorCobrarsDet.Parameters.Add("@IdCuentaPorCobrarTit", DbType.String).Value = IdCuentaPorCobrarTit;
			spUpdateCuentaPorCobrarsDet.Parameters.Add("@FechaCuentaPorCobrar", DbType.DateTime).Value = FechaCuentaPorCobrar.ToShortDateString();
			spUpdateCuentaPorCobrarsDet.Execute();
		}

		/// <summary>
		/// Reporte de Estadística de ventas por periodo
		/// </summary>
		public DataTable LoadEstadisticaPeriodo(int idSucursal, DateTimeOffset fechaInicial, DateTimeOffset fechaFinal)
		{
			DataTable dt;
			try
			{
				// Passes the period bounds and the branch straight to the SQL function and returns
				// its table unchanged. Any failure is wrapped in a BusinessException.
				FunctionSQL fxVentasPeriodo = new FunctionSQL("Sales", "fxVentasPeriodo", Connection, Transaction);
				fxVentasPeriodo.Parameters.Add("@FechaInicial", DbType.DateTimeOffset).Value = fechaInicial;
				fxVentasPeriodo.Parameters.Add("@FechaFinal", DbType.DateTimeOffset).Value = fechaFinal;
				fxVentasPeriodo.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
				dt = fxVentasPeriodo.GetTable();
			}
			catch(Exception ex)
			{
				throw new BusinessException("Error al cargar la estadística de ventas por período.", ex);
			}
			return dt;
		}

		/// <summary>
		/// Reporte de ticket de venta
		/// </summary>
		public DataTable LoadPrintTicketInfo(string idVentaTit)
		{
			try
			{
				// Reads the printable ticket data for one sale. Errors are wrapped with the sale
				// id.
				FunctionSQL fxTicketVentaRPT = new FunctionSQL("Sales", "fxVentaRPT", Connection, Transaction);
				fxTicketVentaRPT.Parameters.Add("@IdVentaTit", DbType.String).Value = idVentaTit;
				DataTable dt = fxTicketVentaRPT.GetTable("Informe");
				return dt;
			}
			catch(Exception ex)
			{
				throw new BusinessException("Error al cargar la información de impresión del pedido " + idVentaTit, ex);
			}
		}

		public DataTable LoadPrintUbicaciones(string idVentaTit, int IdAlmacen)
		{
			try
			{
				// Works like the ticket loader, but also filters by warehouse, returning the line
				// locations for the print.
				FunctionSQL fxVentaUbicacionRPT = new FunctionSQL("Sales", "fxVentaUbicacionRPT", Connection, Transaction);
				fxVentaUbicacionRPT.Parameters.Add("@IdVentaTit", DbType.String).Value = idVentaTit;
				fxVentaUbicacionRPT.Parameters.Add("@IdAlmacen", DbType.Int32).Value = IdAlmacen;
				DataTable dt = fxVentaUbicacionRPT.GetTable("Ubicaciones");
				return dt;
			}
			catch(Exception ex)
			{
				throw new BusinessException("Error al cargar la información de impresión del pedido para la ubicación " + idVentaTit, ex);
			}
		}

		/// <summary>
		/// Renders the sale as a PDF from an RDLC layout stored in the database. The company of the
		/// sale's business unit names the sales format, and that format's file bytes are decoded as
		/// UTF-8 and loaded as the report definition. This needs venta.UnidadNegocio to be loaded,
		/// which GetDetail does only for a positive IdUnidadNegocio. There is no try/catch here, so
		/// errors reach the caller unwrapped.
		/// </summary>
		public byte[] GetFormatoVenta(string idVenta)
		{
			VentaInfo venta = GetDetail(idVenta);
			EmpresaService service = new EmpresaService(SessionID, Connection, Transaction);
			EmpresaInfo emp = service.GetDetailFromCache(venta.UnidadNegocio.IdCompany);
			Microsoft.Reporting.WebForms.LocalReport report = new LocalReport();
			FormatoService formatoSvc = new FormatoService(SessionID, Connection, Transaction);
			FormatoInfo format = formatoSvc.GetDetailFromCache(emp.IdFormatoVenta);
			UTF8Encoding enc = new UTF8Encoding();
			String stringData = enc.GetString(format.Archivo.Content);
			StringReader stringReader = new StringReader(stringData);
			report.LoadReportDefinition(stringReader);

			// The line rows must be registered as a data source before Refresh and Render.
			SetPrintInfo(venta, report);

			// The Fecha and Salida parameters must be defined in the layout. Salida receives the
			// sale's own identity.
			report.SetParameters(new ReportParameter("Fecha", venta.FechaSys.ToShortDateString()));

			report.SetParameters(new ReportParameter("Salida", venta.Identity));

			report.Refresh();

			string mimeType = string.Empty;
			string encoding = string.Empty;
			string extension = string.Empty;

			// Letter page, 8.5 by 11 inches, with half-inch margins on every side.
			string devInfo = "<DeviceInfo>" +
			  "  <OutputFormat>PDF</OutputFormat>" +
			  "  <PageWidth>8.5in</PageWidth>" +
			  "  <PageHeight>11in</PageHeight>" +
			  "  <MarginTop>0.5in</MarginTop>" +
			  "  <MarginLeft>0.5in</MarginLeft>" +
			  "  <MarginRight>0.5in</MarginRight>" +
			  "  <MarginBottom>0.5in</MarginBottom>" +
			  "</DeviceInfo>";

			// Render returns the MIME type, encoding, extension, stream ids and warnings through
			// out parameters; only the byte array is used.
			Warning[] warnings = null;
			string[] streamids = null;
			byte[] bytes = report.Render("PDF", devInfo, out mimeType, out encoding, out extension, out streamids, out warnings);
			return bytes;
		}

		/// <summary>
		/// Fills the typed table the layout expects, one row per sale line in list order, and
		/// registers it under the data source name SalidaPrecio.
		/// </summary>
		protected void SetPrintInfo(VentaInfo venta, Microsoft.Reporting.WebForms.LocalReport report)
		{
			InformeDS.SalidaInventarioPrecioDataTable tabla = new InformeDS.SalidaInventarioPrecioDataTable();

			foreach(VentaDetail item in venta.Details)
			{
				InformeDS.SalidaInventarioPrecioRow registro = tabla.NewSalidaInventarioPrecioRow();

				registro.Cantidad = item.Cantidad;
				// For the client with IdCliente 10, the row shows the bare unit price and a total
				// of quantity times that price. For every other client, the price adds the summed
				// Importe of the line's taxes with IdImpuesto 2, and the total is the line's own
				// Importe. For example, a price of 100 with a tax-2 amount of 16 prints 116.
				if(venta.IdCliente == 10)
				{
					registro.Precio = item.PrecioUnitario;
					registro.Total = (item.Cantidad * item.PrecioUnitario);
				}
				else
				{
					registro.Precio = item.PrecioUnitario + item.Impuestos.Where(x => x.IdImpuesto == 2).Sum(x => x.Importe);
					registro.Total = item.Importe;
				}

				registro.Descripcion = item.Descripcion;
				registro.Producto = item.Codigo;

				tabla.Rows.Add(registro);
			}

			//se reemplaza el nombre DataSet por defecto en el reporte de RDLC, con el nombre y la tabla de acuerdo a los datos enviados
			report.DataSources.Add(new ReportDataSource("SalidaPrecio", tabla));
		}

		#region Override methods

		/// <summary>
		/// Binds the generic base to the Sales schema tables and document settings, then stores the
		/// connection and transaction that every helper service in this class reuses. The shorter
		/// overloads pass a null transaction, and then also a null connection.
		/// </summary>
		public VentaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) 
			: base("Sales", "Ventas", "VentasDet", "SALES_VENTA", "IdVenta", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}

		public VentaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
		{}

		public VentaService(Guid sessionID): this(sessionID, null)
		{}

		/// <summary>
		/// This internal form uses an empty session id and no connection.
		/// </summary>
		internal VentaService(): this(Guid.Empty)
		{}

		public override VentaInfo Create()
		{
			return new VentaInfo();
		}

		/// <summary>
		/// base.GetDetail fills the common fields and leaves the raw header row in DocInfo; the
		/// sales-specific columns are copied from that row here. Related records are then attached
		/// only when their id is set, and line taxes are attached last.
		/// </summary>
		public override VentaInfo GetDetail(string documentId)
		{
			VentaInfo Documento = base.GetDetail(documentId);					
			// These direct casts expect non-null columns of the matching type; a DBNull in any of
			// them throws InvalidCastException.
			Documento.IdReferencia = DocInfo["IdReferencia"].ToString();
			Documento.IdCliente = (int)DocInfo["IdCliente"];
			Documento.IdVendedor = (int)DocInfo["IdVendedor"];
			Documento.IdTerminal = (int)DocInfo["IdTerminal"];
			Documento.CondicionesPago = DocInfo["CondicionesPago"].ToString();	
			// Each nullable date column falls back to the same fixed placeholder date, so the
			// fields are never left unset.
			if(DocInfo["FechaPago"] != DBNull.Value) Documento.FechaPago = (DateTimeOffset)DocInfo["FechaPago"];
			else Documento.FechaPago = new DateTimeOffset(new DateTime(1900,1,1));
			Documento.IdListaPrecio = (int)DocInfo["IdListaPrecio"];
			Documento.Observaciones = DocInfo["Observaciones"].ToString();
			Documento.OrdenCompra = DocInfo["OrdenCompra"].ToString();
			Documento.TotalCantidad = (decimal)DocInfo["TotalCantidad"];
			Documento.IdDivisa = (int)DocInfo["IdDivisa"];
			Documento.TipoCambio = (decimal)DocInfo["TipoCambio"];
			Documento.Flete = (decimal)DocInfo["Flete"];
			Documento.Comision = (decimal)DocInfo["Comision"];
			Documento.IdOrigen = (int)DocInfo["IdOrigen"];
			Documento.IdAlmacen = (int)DocInfo["IdAlmacen"];
			Documento.IdSalida= DocInfo["IdSalida"].ToString();
			if(DocInfo["FechaSalida"] != DBNull.Value) Documento.FechaSalida = (DateTime)DocInfo["FechaSalida"];
			else Documento.FechaSalida = new DateTime(1900,1,1);
			Documento.IdCuentaPorCobrar = DocInfo["IdCuentaPorCobrarTit"].ToString();
			if(DocInfo["FechaCuentaPorCobrar"] != DBNull.Value) Documento.FechaCuentaPorCobrar = (DateTime)DocInfo["FechaCuentaPorCobrar"];
			else Documento.FechaCuentaPorCobrar = new DateTime(1900,1,1);
			Documento.IdUnidadNegocio = (int)DocInfo["IdUnidadNegocio"];
			Documento.IdCaja = (int)DocInfo["IdCaja"];

			// Related records come from id-keyed caches. When an id is 0, the property stays
			// unset, so code that reads UnidadNegocio, such as GetFormatoVenta and the INVENTORY
			// activity, needs a positive IdUnidadNegocio.
			if(Documento.IdAlmacen > 0)
			{
				AlmacenService alm = new AlmacenService(SessionID, Connection, Transaction);
				Documento.Almacen = alm.GetDetailFromCache(Documento.IdAlmacen);
			}
			if(Documento.IdUnidadNegocio > 0)
			{
				UnidadNegocioService unSvc = new UnidadNegocioService(SessionID, Connection, Transaction);
				Documento.UnidadNegocio = unSvc.GetDetailFromCache(Documento.IdUnidadNegocio);
			}
			if(Documento.IdDivisa > 0)
			{
				DivisaService divSvc = new DivisaService(SessionID, Connection, Transaction);
				Documento.Divisa = divSvc.GetDetailFromCache(Documento.IdDivisa);
			}
			if(Documento.IdCliente > 0)
			{
				ClienteService cliSvc = new ClienteService(SessionID, Connection, Transaction);
				Documento.Cliente = cliSvc.GetDetailFromCache(Documento.IdCliente);
			}
			if(Documento.IdCuentaPorCobrar.Trim() != string.Empty)
			{
				CuentaPorCobrarService cxcSvc = new CuentaPorCobrarService(SessionID, Connection, Transaction);
				// The receivable is read with GetDetail rather than from the cache. The invoice
				// file methods rely on it for IdComprobanteTit.
				Documento.CuentaPorCobrar = cxcSvc.GetDetail(Documento.IdCuentaPorCobrar);
			}

			// The lines must already be present, because taxes are matched to them by line ID.
			LoadImpuestosDetail(Documento);

			return Documento;
		}

		/// <summary>
		/// Converts the raw line table into typed lines. The table is serialized to a JSON array so
		/// that each row becomes a JObject that Json.NET can bind to the right subclass. Article
		/// rows and service rows are then completed from the cached catalogs, and rows with neither
		/// id are skipped.
		/// </summary>
		protected override void MapDetails(VentaInfo document, DataTable details)
		{
			base.MapDetails(document, details);
			// Replace whatever lines the base mapping added with typed ones.
			document.Details.Clear();
			string jsonString = JsonConvert.SerializeObject(details);
			JArray jsonDetails = JArray.Parse(jsonString);

			// cid is a 1-based counter over all rows, including skipped ones. For example, rows of
			// article, empty and service give _clientID values 1 and 3.
			int cid = 0;
			foreach(JObject item in jsonDetails)
			{
				cid++;
				// Los descuentos se guardan en columnas de la partida (VentasDetUPD): se arman como DescuentosInfo
				item["Descuentos"] = new JObject { ["PorcentajeDescuento1"] = item["PorcDescuento1"], ["PorcentajeDescuento2"] = item["PorcDescuento2"],
					["PorcentajeDescuento3"] = item["PorcDescuento3"], ["PorcentajeDescuento4"] = item["PorcDescuento4"], ["PorcentajeDescuento5"] = item["PorcDescuento5"],
					["Descuento1"] = item["MontoDesc1"], ["Descuento2"] = item["MontoDesc2"], ["Descuento3"] = item["MontoDesc3"], ["Descuento4"] = item["MontoDesc4"],
					["Descuento5"] = item["MontoDesc5"] };
				if((item["IdArticulo"] != null) && ((int)item["IdArticulo"] > 0))
				{
					VentaArticuloDetail detail = item.ToObject<VentaArticuloDetail>();
					ArticuloService artSvc = new ArticuloService(SessionID, Connection, Transaction);
					// Code and description always come from the article catalog, overriding the
					// stored text of the line.
					detail.Articulo = artSvc.GetDetailFromCache(detail.IdArticulo);
					detail.Codigo = detail.Articulo.Code;
					detail.Descripcion = detail.Articulo.Nombre;
					UnidadMedidaService unidadMedidaSvc = new UnidadMedidaService(SessionID, Connection, Transaction);
					detail.UnidadMedida = unidadMedidaSvc.GetDetailFromCache(detail.IdUnidadMedida);
					detail._clientID = cid;
					document.Details.Add(detail);
				}
				else if((item["IdServicio"] != null) && ((int)item["IdServicio"] > 0))
				{
					VentaServicioDetail detail = item.ToObject<VentaServicioDetail>();
					ServicioService serSvc = new ServicioService(SessionID, Connection, Transaction);
					detail.Servicio = serSvc.GetDetailFromCache(detail.IdServicio);
					// Only services that are not Libre take code and description from the catalog;
					// a Libre service keeps the text stored on the line.
					if(!detail.Servicio.Libre)
					{
						detail.Codigo = detail.Servicio.Code;
						detail.Descripcion = detail.Servicio.Nombre;
					}
					UnidadMedidaService unidadMedidaSvc = new UnidadMedidaService(SessionID, Connection, Transaction);
					detail.UnidadMedida = unidadMedidaSvc.GetDetailFromCache(detail.IdUnidadMedida);
					detail._clientID = cid;
					document.Details.Add(detail);
				}
			}
		}

		/// <summary>
		/// Adds the sales header columns to the base SPUpdate procedure, then calls base.Update.
		/// The tax summary is saved against the returned document so that it carries the saved
		/// identity and date.
		/// </summary>
		public override VentaInfo Update(VentaInfo venta)
		{
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = venta.FechaAfectacion;
			SPUpdate.Parameters.Add("@IdReferencia", DbType.String).Value = venta.IdReferencia;
			SPUpdate.Parameters.Add("@IdCliente", DbType.Int32).Value = venta.IdCliente;
			SPUpdate.Parameters.Add("@IdVendedor", DbType.Int32).Value = venta.IdVendedor;
			SPUpdate.Parameters.Add("@IdTerminal", DbType.Int32).Value = venta.IdTerminal;
			SPUpdate.Parameters.Add("@CondicionesPago", DbType.String).Value = venta.CondicionesPago;			
			SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = venta.Observaciones;
			SPUpdate.Parameters.Add("@OrdenCompra", DbType.String).Value = venta.OrdenCompra;
			SPUpdate.Parameters.Add("@TotalCantidad", DbType.Decimal).Value = venta.TotalCantidad;
			SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = venta.IdDivisa;
			SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = venta.TipoCambio;
			SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = venta.SubTotal;
			SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = venta.ImpuestosTrasladados;
			SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = venta.ImpuestosRetenidos;
			SPUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = venta.Descuentos;
			SPUpdate.Parameters.Add("@Flete", DbType.Decimal).Value = venta.Flete;
			SPUpdate.Parameters.Add("@Comision", DbType.Decimal).Value = venta.Comision;
			SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = venta.Total;
			SPUpdate.Parameters.Add("@IdOrigen", DbType.Int32).Value = venta.IdOrigen;
			SPUpdate.Parameters.Add("@IdAlmacen", DbType.Int32).Value = venta.IdAlmacen;
			SPUpdate.Parameters.Add("@IdUnidadNegocio", DbType.Int32).Value = venta.IdUnidadNegocio;
			SPUpdate.Parameters.Add("@IdCaja", DbType.Int32).Value = venta.IdCaja;

			VentaInfo result = base.Update(venta);
			// Each summary entry is sent with ID 0, so this step adds rows through
			// VentasImpuestosUPD.
			SaveImpuestos(result, venta.Impuestos);
			return result;
		}

		public override VentaDetail CreateDetail()
		{
			return new VentaDetail();
		}

		/// <summary>
		/// Sends each line to its writer by runtime type. A plain VentaDetail, such as the one
		/// CreateDetail returns, matches neither branch and is not written.
		/// </summary>
		protected override void UpdateDetail(VentaInfo document, VentaDetail docDetail)
		{
			if(docDetail is VentaArticuloDetail)
			{
				UpdateArticulo(document, (VentaArticuloDetail)docDetail);
			}
			else if(docDetail is VentaServicioDetail)
			{
				UpdateServicio(document, (VentaServicioDetail)docDetail);
			}
		}

		private void UpdateArticulo(VentaInfo venta, VentaArticuloDetail detail)
		{
			StoredProcedure spUpdateDet = new StoredProcedure("Sales","VentasDetUPD", Connection, Transaction);
			spUpdateDet.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = detail.ID;
			spUpdateDet.Parameters.Add("@IdVenta", DbType.String).Value = venta.Identity;		
			spUpdateDet.Parameters.Add("@FechaSys", DbType.DateTime).Value = venta.FechaSys;
			spUpdateDet.Parameters.Add("@IdArticulo", DbType.Int32).Value = detail.IdArticulo;
			// IdServicio is sent as 0 so the row is an article line; UpdateServicio does the
			// reverse.
			spUpdateDet.Parameters.Add("@IdServicio", DbType.Int32).Value = 0;
			spUpdateDet.Parameters.Add("@Codigo", DbType.String).Value = detail.Codigo;
			spUpdateDet.Parameters.Add("@Descripcion", DbType.String).Value = detail.Descripcion;
			spUpdateDet.Parameters.Add("@Cantidad", DbType.Decimal).Value = detail.Cantidad;
			spUpdateDet.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = detail.IdUnidadMedida;
			spUpdateDet.Parameters.Add("@PrecioUnitario", DbType.Decimal).Value = detail.PrecioUnitario;
			spUpdateDet.Parameters.Add("@IdPromocion", DbType.Int32).Value = detail.IdPromocion;
			spUpdateDet.Parameters.Add("@PorcComision", DbType.Decimal).Value = detail.PorcentajeComision;
			spUpdateDet.Parameters.Add("@MontoComision", DbType.Decimal).Value = detail.MontoComision;
			spUpdateDet.Parameters.Add("@IdEstCom", DbType.Int32).Value = detail.IdEstructuraComercial;
			spUpdateDet.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento1;
			spUpdateDet.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento2;
			spUpdateDet.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento3;
			spUpdateDet.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento4;
			spUpdateDet.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento5;
			spUpdateDet.Parameters.Add("@MontoDesc1", DbType.Decimal).Value = detail.Descuentos.Descuento1;
			spUpdateDet.Parameters.Add("@MontoDesc2", DbType.Decimal).Value = detail.Descuentos.Descuento2;
			spUpdateDet.Parameters.Add("@MontoDesc3", DbType.Decimal).Value = detail.Descuentos.Descuento3;
			spUpdateDet.Parameters.Add("@MontoDesc4", DbType.Decimal).Value = detail.Descuentos.Descuento4;
			spUpdateDet.Parameters.Add("@MontoDesc5", DbType.Decimal).Value = detail.Descuentos.Descuento5;
			spUpdateDet.Parameters.Add("@Flete", DbType.Decimal).Value = detail.Flete;
			spUpdateDet.Parameters.Add("@IdLote", DbType.Int32).Value = detail.IdLote;
			spUpdateDet.Parameters.Add("@NumSerie", DbType.String).Value = detail.NumeroSerie;
			spUpdateDet.Parameters.Add("@FechaCaducidad", DbType.DateTimeOffset).Value = detail.FechaCaducidad;

			spUpdateDet.Execute();
			// The read-back ID is cast straight to int, so the procedure must leave a value in
			// @ID.
			int idVentaDetail = (int)spUpdateDet.Parameters["@ID"].Value;
			
			// Guardar impuestos
			SaveImpuestosDetail(venta, idVentaDetail, detail.Impuestos);
		}

		/// <summary>
		/// Uses the same line procedure as for articles, with IdArticulo 0 and the service id set.
		/// Flete, lot and serial are sent as 0, 0 and an empty string.
		/// </summary>
		private void UpdateServicio(VentaInfo venta, VentaServicioDetail detail)
		{
			StoredProcedure spUpdateDet = new StoredProcedure("Sales","VentasDetUPD", Connection, Transaction);
			spUpdateDet.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = detail.ID;
			spUpdateDet.Parameters.Add("@IdVenta", DbType.String).Value = venta.Identity;		
			spUpdateDet.Parameters.Add("@FechaSys", DbType.DateTime).Value = venta.FechaSys;
			spUpdateDet.Parameters.Add("@IdArticulo", DbType.Int32).Value = 0;
			spUpdateDet.Parameters.Add("@IdServicio", DbType.Int32).Value = detail.IdServicio;
			spUpdateDet.Parameters.Add("@Codigo", DbType.String).Value = detail.Codigo;
			spUpdateDet.Parameters.Add("@Descripcion", DbType.String).Value = detail.Descripcion;
			spUpdateDet.Parameters.Add("@Cantidad", DbType.Decimal).Value = detail.Cantidad;
			spUpdateDet.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = detail.IdUnidadMedida;
			spUpdateDet.Parameters.Add("@PrecioUnitario", DbType.Decimal).Value = detail.PrecioUnitario;
			spUpdateDet.Parameters.Add("@IdPromocion", DbType.Int32).Value = detail.IdPromocion;
			spUpdateDet.Parameters.Add("@PorcComision", DbType.Decimal).Value = detail.PorcentajeComision;
			spUpdateDet.Parameters.Add("@MontoComision", DbType.Decimal).Value = detail.MontoComision;
			spUpdateDet.Parameters.Add("@IdEstCom", DbType.Int32).Value = detail.IdEstructuraComercial;
			spUpdateDet.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento1;
			spUpdateDet.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento2;
			spUpdateDet.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento3;
			spUpdateDet.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento4;
			spUpdateDet.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento5;
			spUpdateDet.Parameters.Add("@MontoDesc1", DbType.Decimal).Value = detail.Descuentos.Descuento1;
			spUpdateDet.Parameters.Add("@MontoDesc2", DbType.Decimal).Value = detail.Descuentos.Descuento2;
			spUpdateDet.Parameters.Add("@MontoDesc3", DbType.Decimal).Value = detail.Descuentos.Descuento3;
			spUpdateDet.Parameters.Add("@MontoDesc4", DbType.Decimal).Value = detail.Descuentos.Descuento4;
			spUpdateDet.Parameters.Add("@MontoDesc5", DbType.Decimal).Value = detail.Descuentos.Descuento5;
			spUpdateDet.Parameters.Add("@Flete", DbType.Decimal).Value = 0;
			spUpdateDet.Parameters.Add("@IdLote", DbType.Int32).Value = 0;
			spUpdateDet.Parameters.Add("@NumSerie", DbType.String).Value = "";

			spUpdateDet.Execute();
			int idVentaDetail = (int)spUpdateDet.Parameters["@ID"].Value;
			
			// Guardar impuestos
			SaveImpuestosDetail(venta, idVentaDetail, detail.Impuestos);
		}

		/// <summary>
		/// Runs the side effect tied to an activity tag. Only CREDIT, INVENTORY and INVOICE do
		/// anything; any other tag is ignored.
		/// </summary>
		protected override void ApplyActivity(VentaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> arguments)
		{
			if(activity.Tag == "CREDIT")
			{
				// The activity arguments are passed through as the payments for automatic
				// collection.
				GenerarCuentaPorCobrar(document, arguments);
			}
			else if(activity.Tag == "INVENTORY")
			{
				// Stock leaves the warehouse only when the business unit has both
				// AfectarInventario and AfectarInvLinea set; otherwise the activity completes
				// without an issue.
				if(document.UnidadNegocio.AfectarInventario && document.UnidadNegocio.AfectarInvLinea)
				{
					ConceptoService docSvc = new ConceptoService(SessionID, Connection, Transaction);
					// The issue concept is found by tag. If it is missing, the activity fails
					// instead of creating an issue without a concept.
					ConceptoInfo concepto = docSvc.GetDetailByTag("SALES_SALIDA_VENTA");
					if(concepto != null)
					{
						// The sale's own identity and date are used as the issue's reference.
						GenerarSalida(document, concepto.Identity, document.Identity, document.FechaSys);
					}
					else
					{
						throw new BusinessException("No se configuró el concepto de inventario para salidas por venta.");
					}
				}
			}
			else if(activity.Tag == "INVOICE")
			{
				// Invoicing needs the receivable created by the CREDIT activity. It is invoiced,
				// and the resulting fiscal receipt is then stamped by its identity.
				CuentaPorCobrarService cobrarSvc = new CuentaPorCobrarService(SessionID, Connection, Transaction);
				CuentaPorCobrarInfo cobrarInfo = cobrarSvc.GetDetail(document.IdCuentaPorCobrar);
				FacturaInfo facturaInfo = cobrarSvc.Facturar(cobrarInfo);
				FacturaService factSvc = new FacturaService(SessionID, Connection, Transaction);
				factSvc.Timbrar(facturaInfo.ComprobanteFiscal.Identity);
			}
		}

		/// <summary>
		/// Undoes each activity tag. Unknown tags do nothing, and the receivable service is created
		/// even for INVENTORY, which does not use it.
		/// </summary>
		protected override void CancelActivity(VentaInfo document, DocumentTypeInfo docType, Activity activity)
		{
			CuentaPorCobrarService cxcSvc = new CuentaPorCobrarService(SessionID, Connection, Transaction);
			if(activity.Tag == "INVENTORY")
			{
				// cancelar la salida al almacen
				if(document.IdSalida.Trim() != string.Empty)
				{
					SalidaService almacenSvc = new SalidaService(SessionID, Connection, Transaction);
					almacenSvc.CancelarAfectacion(document.IdSalida);
				}
			}
			else if(activity.Tag == "CREDIT")
			{
				CuentaPorCobrarInfo cxcInfo = cxcSvc.GetDetail(document.IdCuentaPorCobrar);
				// The applied receivable is cancelled before it is deactivated.
				cxcSvc.CancelarAplicado(cxcInfo);
				cxcSvc.Deactivate(cxcInfo.Identity);
			}
			else if(activity.Tag == "INVOICE")
			{
				CuentaPorCobrarInfo cxcInfo = cxcSvc.GetDetail(document.IdCuentaPorCobrar);
				cxcSvc.FacturaCancelar(cxcInfo);
			}
		}

		protected override void ApplyStep(VentaInfo Documento, DocumentTypeInfo docType, int idWokflowStep, string stepTag, Dictionary<string, object> arguments)
		{
			// After the base step transition, the accounting entry for the document at the given
			// workflow step is posted, within the same transaction.
			base.ApplyStep(Documento, docType, idWokflowStep, stepTag, arguments);
			PolizaService polSvc = new PolizaService(SessionID, Connection, Transaction);
			string docPoliza = polSvc.ContabilizarByDocumento(Documento.Identity, idWokflowStep);
		}

		protected override void ApplyingPreviousStep(VentaInfo info, DocumentTypeInfo docType, int idWorkflowStep, string stepTag)
		{
			// The reversal runs before the base moves the document back, so CurrentStep still
			// names the step being left.
			PolizaService polSvc = new PolizaService(SessionID, Connection, Transaction);
			string docPoliza = polSvc.ContabilizarByDocumentoCancel(info.Identity, info.CurrentStep);
			base.ApplyingPreviousStep(info, docType, idWorkflowStep, stepTag);
		}

		#endregion

		/// <summary>
		/// Writes each tax of one line with ID 0. Each row is tied to the line id returned by
		/// VentasDetUPD and to the sale's identity and date. An empty list writes nothing. Every
		/// entry needs Impuesto loaded, because its Identity supplies the tax id.
		/// </summary>
		private void SaveImpuestosDetail(VentaInfo document, int idVentaDetail, List<ImpuestoDetailInfo> impuestos)
		{
			try
			{
				impuestos.ForEach(i => 
				{
					StoredProcedure spImpuestosDetUPD = new StoredProcedure("Sales", "VentasImpuestosDetUPD", Connection, Transaction);
					spImpuestosDetUPD.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
					spImpuestosDetUPD.Parameters.Add("@IdVentaDet", DbType.Int32).Value = idVentaDetail;
					spImpuestosDetUPD.Parameters.Add("@IdVenta", DbType.String).Value = document.Identity;
					spImpuestosDetUPD.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
					spImpuestosDetUPD.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
					spImpuestosDetUPD.Parameters.Add("@Base", DbType.Decimal).Value = i.Base;
					spImpuestosDetUPD.Parameters.Add("@TipoFactor", DbType.String).Value = i.TipoFactor;
					spImpuestosDetUPD.Parameters.Add("@TasaOCuota", DbType.String).Value = i.TasaOCuota;
					spImpuestosDetUPD.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
					spImpuestosDetUPD.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
					spImpuestosDetUPD.Execute();
				});
			}
			catch(Exception ex)
			{
				throw new BusinessException("Error al guardar los impuestos de la partida de venta. " + document.Identity, ex);
			}
		}

		/// <summary>
		/// Loads every line tax of the sale in a single query and resolves each tax definition from
		/// the cache. It then gives each line the subset whose IdDetail equals that line's ID; a
		/// line with no match gets an empty list.
		/// </summary>
		private void LoadImpuestosDetail(VentaInfo venta)
		{
			try
			{
				FunctionSQL fxVentaImpuestosDetail = new FunctionSQL("Sales", "fxVentaImpuestosDetail", Connection, Transaction);
				fxVentaImpuestosDetail.Parameters.Add("@IdVenta", DbType.String).Value = venta.Identity;
				fxVentaImpuestosDetail.Parameters.Add("@FechaSys", DbType.DateTime).Value = venta.FechaSys;
				DataTable dt = fxVentaImpuestosDetail.GetTable();
				List<ImpuestoDetailInfo> Impuestos = dt.ToList<ImpuestoDetailInfo>();
				Impuestos.ForEach(i => 
				{
					ImpuestoService impuestoSvc = new ImpuestoService(SessionID, Connection, Transaction);
					i.Impuesto = impuestoSvc.GetDetailFromCache(i.IdImpuesto);
				});
				venta.Details.ForEach(detail =>
				{
					detail.Impuestos = Impuestos.FindAll(i => i.IdDetail == detail.ID);
				});
			}
			catch(Exception ex)
			{
				throw new BusinessException("Error al cargar el detalle de impuestos de la venta: " + venta.Identity, ex);
			}
		}

		/// <summary>
		/// Writes the document-level tax summary, one procedure call per entry, tied to the sale's
		/// identity and date. An empty list writes nothing, and each entry needs Impuesto loaded.
		/// </summary>
		private void SaveImpuestos(VentaInfo document, List<ImpuestoResumenInfo> impuestos)
		{
			try
			{
				impuestos.ForEach(i => 
				{
					StoredProcedure spImpuestosDetUPD = new StoredProcedure("Sales", "VentasImpuestosUPD", Connection, Transaction);
					spImpuestosDetUPD.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
					spImpuestosDetUPD.Parameters.Add("@IdVenta", DbType.String).Value = document.Identity;
					spImpuestosDetUPD.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
					spImpuestosDetUPD.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
					spImpuestosDetUPD.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
					spImpuestosDetUPD.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
					spImpuestosDetUPD.Execute();
				});
			}
			catch(Exception ex)
			{
				throw new BusinessException("Error al guardar el resumen de impuestos de la venta: " + document.Identity, ex);
			}
		}
	}
}
