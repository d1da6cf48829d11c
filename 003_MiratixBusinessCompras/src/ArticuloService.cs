/*
 * Provides the purchasing catalog service for items. It reads and writes each item through the
 * inherited catalog logic and adds the item's name, flow, account, linked inventory stock item and
 * tax assignments. Update first makes sure a stock item with the same code is created or linked.
 * It then saves the item row, writes tax changes and reloads the taxes. Supplier item lists,
 * counts and page counts all query the same table function through SearchManager. CalcularCosto
 * combines the supplier's cost row, an exchange rate, cascaded percentage discounts and tax
 * details into a net cost. Every helper service it creates shares this service's connection and
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Search;
using Miratix.Business.Tesoreria;
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
namespace Miratix.Business.Compras{
	/// <summary>
	/// Servicio de la información de articulos de compras.
	/// </summary>
	public class ArticuloService :CatalogService<ArticuloInfo>{
		#region Impuestos
		private void LoadImpuestos(int idArticulo, ArticuloInfo articulo) {
			// The loaded list replaces the item's whole Impuestos collection. A BusinessException
			// from the load is rethrown, and any other error is wrapped with the item id.
			try {
				articulo.Impuestos = LoadImpuestos(idArticulo);
			} catch(BusinessException ex) { 
				throw ex;
			} catch(Exception ex){
				throw new BusinessException("Error al cargar los impuestos del articulo: " + idArticulo.ToString(), ex);
			}
		}
		public List<ImpuestoAsignacionInfo> LoadImpuestos(int idArticulo) {
			try {
				// Each row of the table function becomes one ImpuestoAsignacionInfo through
				// DataTableUtils.ToList. If no rows come back, the method returns an empty list.
				FunctionSQL FxImpuestos = new FunctionSQL("Purchasing", "fxArticulosImpuestos", this.Connection, this.Transaction);
				FxImpuestos.Parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;
				DataTable Impuestos = FxImpuestos.GetTable();
				List<ImpuestoAsignacionInfo> Lista = DataTableUtils.ToList<ImpuestoAsignacionInfo>(Impuestos);
				// Each assignment gets its full tax definition from the ImpuestoService cache.
				// CalcularImpuestos and CalcularCostoBase later read Impuesto.Factor from it.
				Lista.ForEach((i) => {
					ImpuestoService ImpService = new ImpuestoService(SessionID, Connection, Transaction);
					i.Impuesto = ImpService.GetDetailFromCache(i.IdImpuesto);
				});
				return Lista;
			} catch(BusinessException ex) { 
				throw ex;
			} catch(Exception ex){
				throw new BusinessException("Error al cargar los impuestos del articulo: " + idArticulo.ToString(), ex);
			}
		}
		public void UpdateImpuestos(int idArticulo, ArticuloInfo articulo) {
			try {
				// Deletions run before additions and updates. Only assignments marked DELETED that
				// carry a positive tax id reach the database; a DELETED entry with no id is
				// ignored.
				articulo.Impuestos.FindAll((i) => i.State == "DELETED" && i.IdImpuesto > 0).ForEach( (i) 
					=>{
						StoredProcedure SPDel = new StoredProcedure("Purchasing", "ArticulosImpuestosDEL", this.Connection, this.Transaction);
						SPDel.Parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;
						SPDel.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.IdImpuesto;
						SPDel.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
						SPDel.Execute();
					});
				// ADDED and MODIFIED entries both go to the same UPD procedure. Entries in any
				// other state are not written. If Impuestos is null, the resulting error is
				// wrapped as a BusinessException.
				articulo.Impuestos.FindAll((i) => i.State == "ADDED" || i.State == "MODIFIED").ForEach((i) => {	
					StoredProcedure SPUpd = new StoredProcedure("Purchasing", "ArticulosImpuestosUPD", this.Connection, this.Transaction);
					SPUpd.Parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;
					SPUpd.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.IdImpuesto;
					SPUpd.Parameters.Add("@Base", DbType.Decimal).Value = i.Base;
					SPUpd.Parameters.Add("@TasaOCuota", DbType.Decimal).Value = i.TasaOCuota;
					SPUpd.Parameters.Add("@TipoCalculo", DbType.String).Value = i.TipoCalculo;
					SPUpd.Parameters.Add("@OrdenCalculo", DbType.Int32).Value = i.OrdenCalculo;
					SPUpd.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
					SPUpd.Execute();
				});
			} catch(Exception ex) {
				throw new BusinessException("Error al guardar los impuestos del articulo: " + idArticulo.ToString(), ex);
			}
		}
		#endregion

		#region Conciliacion Costo
		/// <summary>
		/// The caller's conditions filter the count along with the supplier id and branch, as in
		/// SearchArticulosProveedor.
		/// </summary>
		public int GetTotalRecordsArticulosProveedor(int idProveedor, int idBranch, SearchConditionCollection conditions) {
			// The count, the page count and the search pass the same function, supplier parameter,
			// branch and user filters, so their totals match the rows returned.
			SearchConditionCollection userFilters = conditions;
			SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
			parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;			
			SearchManager search = new SearchManager(SessionID, this.Connection, this.Transaction);
			// Turns off the manager's local cache for this query.
			search.UseLocalCache = false;
			return search.GetTotalRecords("Purchasing.fxArticulosByProveedor", parameters, idBranch, userFilters);
		}
		public int GetNumberOfPagesArticulosProveedor(int idProveedor, int idBranch, SearchConditionCollection conditions) {
			SearchConditionCollection userFilters = conditions;
			SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
			parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;			
			SearchManager search = new SearchManager(SessionID, this.Connection, this.Transaction);
			search.UseLocalCache = false;
			return search.GetNumberOfPages("Purchasing.fxArticulosByProveedor", parameters, idBranch, userFilters);
		}
		public DataTable SearchArticulosProveedor(int idProveedor, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize) {
			SearchConditionCollection userFilters = conditions;
			SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
			parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;			
			SearchManager search = new SearchManager(SessionID, this.Connection, this.Transaction);
			search.UseLocalCache = false;
			return search.Search("Purchasing.fxArticulosByProveedor", parameters, idBranch, userFilters, sortOrder, page, pageSize);
			}
		#endregion

		#region Cálculo de Costo Brutos y Netos
		/// <summary>
		/// All amounts stay in the supplier's currency. TipoCambio is stored on the result but is
		/// not applied to CostoNeto here.
		/// </summary>
		public CostoInfo CalcularCosto(int idArticulo, int IdUnidadMedida, int idProveedor, int idEmpresa){
			CostoInfo costo = new CostoInfo();
			try {
				Contabilidad.EmpresaService empresaService = new Contabilidad.EmpresaService(SessionID, Connection, Transaction);
				Contabilidad.EmpresaInfo empresaInfo = empresaService.GetDetailFromCache(idEmpresa);
				ArticuloService artService = new ArticuloService(SessionID, Connection, Transaction);
				ArticuloInfo artInfo = artService.GetDetailFromCache(idArticulo);
				CostoBrutoInfo costoBruto = LoadCostoProveedor(idEmpresa, idArticulo, IdUnidadMedida, idProveedor);
				costo.Divisa = costoBruto.Divisa;
				// Converts from the currency of the supplier cost to the company's currency. When
				// the two currencies are the same, the rate is 1 without a database read.
				costo.TipoCambio = GetTipoCambio(costo.Divisa.Identity, empresaInfo.IdDivisa, idEmpresa);
				bool PrecioConImpuestos = false;
				if (PrecioConImpuestos) {
					costo.CostoBase = CalcularCostoBase(costoBruto.Importe, costo.Divisa, artInfo.Impuestos);
				} else { 
					// The supplier amount is taken as the base cost without adjustment.
					costo.CostoBase = costoBruto.Importe;
				}
				
				int order = 1;
				if (order == 1) {
					// Discounts cascade from the base cost. Taxes are then built on the base cost
					// less the total discounts.
					costo.Descuentos = LoadDescuentosProveedor(idArticulo, idProveedor, costo.CostoBase, costoBruto.Descuentos);
					costo.Impuestos = CalcularImpuestos(costo.CostoBase - costo.TotalDescuentos, artInfo.Impuestos);
				} else {
					costo.Impuestos = CalcularImpuestos(costo.CostoBase, artInfo.Impuestos);
					costo.Descuentos = LoadDescuentosProveedor(idArticulo, idProveedor, costo.CostoBase + costo.TotalImpuestosTrasladados - costo.TotalImpuestosRetenidos, costoBruto.Descuentos);
				}

				// The net cost is rounded to the currency's decimals, with midpoint values rounded
				// away from zero. For example, with 2 decimals, 85.505 becomes 85.51.
				costo.CostoNeto = Decimal.Round(costo.CostoBase + costo.TotalImpuestosTrasladados - costo.TotalImpuestosRetenidos - costo.TotalDescuentos, costo.Divisa.Decimales, MidpointRounding.AwayFromZero);
			} catch(Exception ex) { 
					throw new BusinessException("Error al calcular el costo del artículo: " + idArticulo.ToString(), ex);
			}
			return costo;
		}

		/// <summary>
		/// The rate for different currencies comes from DivisaService.LoadTipoCambio. The company's
		/// TipoCambio setting then chooses which price of that rate to use.
		/// </summary>
		private decimal GetTipoCambio(int idDivisaOrigen, int idDivisaDestino, int idEmpresa) {
			if (idDivisaDestino == idDivisaOrigen) return 1;
			//Se lee de la BD
			DivisaService divisaService = new DivisaService(SessionID, Connection, Transaction);
			TipoCambioInfo tipoCambio = divisaService.LoadTipoCambio(idDivisaOrigen, idDivisaDestino, idEmpresa);
			//Se lee de la configuración del tipo de cambio
			Contabilidad.EmpresaService empresaService = new Contabilidad.EmpresaService(SessionID, Connection, Transaction);
			Contabilidad.EmpresaInfo empresa = new Contabilidad.EmpresaInfo();
			empresa = empresaService.GetDetailFromCache(idEmpresa);
			// A setting of "O" selects PrecioOtro and "C" selects PrecioCompra. Any other value,
			// including null, falls through to PrecioVenta.
			if (empresa.TipoCambio == "O") return tipoCambio.PrecioOtro;
			if (empresa.TipoCambio == "C") return tipoCambio.PrecioCompra;
			return tipoCambio.PrecioVenta;
		}

		public CostoBrutoInfo LoadCostoProveedor(int idEmpresa, int idArticulo, int idUnidadMedida, int idProveedor) {
			CostoBrutoInfo costo = new CostoBrutoInfo();
			try {
				DivisaService divisaService = new DivisaService(SessionID, Connection, Transaction);
				FunctionSQL FxProveedorCosto = new FunctionSQL("Purchasing", "fxProveedorCostoArticulo", this.Connection, this.Transaction);
				FxProveedorCosto.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
				FxProveedorCosto.Parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;
				FxProveedorCosto.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = idUnidadMedida;
				DataTable ProveedorCosto = FxProveedorCosto.GetTable();
				// Only the first row is used. Columns are cast directly, so a DBNull value throws,
				// and the error is wrapped as a BusinessException.
				if (ProveedorCosto.Rows.Count > 0) {
					DataRow row = ProveedorCosto.Rows[0];
					costo.Importe = (decimal)row["Costo"];
					int idDivisa = (int)row["IdDivisa"];
					costo.Divisa = divisaService.GetDetailFromCache(idDivisa);
					costo.Descuentos.PorcentajeDescuento1 = (decimal)row["PorcDescuento1"];
					costo.Descuentos.PorcentajeDescuento2 = (decimal)row["PorcDescuento2"];
					costo.Descuentos.PorcentajeDescuento3 = (decimal)row["PorcDescuento3"];
					costo.Descuentos.PorcentajeDescuento4 = (decimal)row["PorcDescuento4"];
					costo.Descuentos.PorcentajeDescuento5 = (decimal)row["PorcDescuento5"];
				}else {
					// When the supplier has no cost row for this item and unit, only the currency
					// is set, falling back to the company's currency. Importe and the discount
					// percentages are left as CostoBrutoInfo initialises them.
					costo.Divisa = divisaService.GetDetailByEmpresa(idEmpresa);
				}
			} catch(Exception ex) {
				throw new BusinessException("Error al cargar el costo del artículo: " + idArticulo.ToString(), ex);
			}
			return costo;
		}
		private decimal CalcularCostoBase(decimal costoNeto, DivisaInfo divisa, List<ImpuestoAsignacionInfo> impuestos) {
			// Removes taxes from a price that includes them. Rate taxes (factor "T") add their
			// rates together, and quota taxes (factor "C") each add rate times fixed base.
			// Example: net 126, one rate of 0.16 and one quota of 0.5 on base 20 gives (126 − 10)
			// / 1.16 = 100. Taxes with any other factor are ignored.
			decimal SumaTasas = impuestos.Where((i) => i.Impuesto.Factor == "T").Sum((i) => i.TasaOCuota);
			decimal SumaCuotas = impuestos.Where((i) => i.Impuesto.Factor == "C").Sum((i) => i.TasaOCuota * i.Base);	
			decimal costoBase = (costoNeto - SumaCuotas) / (1 + SumaTasas);
			return decimal.Round(costoBase, divisa.Decimales, MidpointRounding.AwayFromZero);
		}
		public DescuentosInfo LoadDescuentosProveedor(int idArticulo, int idProveedor, decimal costo, DescuentosInfo Descuentos) {
			try {
				// Percentages are fractions applied in cascade, each to what is left after the
				// earlier discounts. Example: cost 100 with 0.10 and 0.05 gives Descuento1 = 10
				// and Descuento2 = 0.05 × 90 = 4.5, and the rest are 0. The object passed in is
				// changed in place and also returned.
				Descuentos.Descuento1 = Descuentos.PorcentajeDescuento1 * costo;
				Descuentos.Descuento2 = Descuentos.PorcentajeDescuento2 * (costo - Descuentos.Descuento1);
				Descuentos.Descuento3 = Descuentos.PorcentajeDescuento3 * (costo - Descuentos.Descuento1 - Descuentos.Descuento2);
				Descuentos.Descuento4 = Descuentos.PorcentajeDescuento4 * (costo - Descuentos.Descuento1 - Descuentos.Descuento2 - Descuentos.Descuento3);
				Descuentos.Descuento5 = Descuentos.PorcentajeDescuento5 * (costo - Descuentos.Descuento1 - Descuentos.Descuento2 - Descuentos.Descuento3 - Descuentos.Descuento4);
				return Descuentos;
			} catch(Exception ex) {
				throw new BusinessException("Error al cargar los descuentos del artículo: " + idArticulo.ToString(), ex);
			}
		}

		/// <summary>
		/// Builds one detail per assigned tax, keeping the assignment's application type. Rate taxes take the
		/// given cost as base; quota taxes keep their own fixed base. No amounts are computed here.
		/// </summary>
		private List<ImpuestoDetailInfo> CalcularImpuestos(decimal CostoBase, List<ImpuestoAsignacionInfo> impuestos) {
			List<ImpuestoDetailInfo> RetImpuestos = new List<ImpuestoDetailInfo>();

			impuestos.ForEach((i) => {
				ImpuestoDetailInfo impuesto = new ImpuestoDetailInfo();
				impuesto.IdImpuesto = i.IdImpuesto;
				impuesto.Impuesto = i.Impuesto;
				impuesto.TipoFactor = i.Impuesto.Factor;
				impuesto.TipoAplicacion = i.TipoAplicacion;
				impuesto.TasaOCuota = i.TasaOCuota;
				// Any factor other than "T" keeps the assignment's own base.
				if (i.Impuesto.Factor == "T") {
					impuesto.Base = CostoBase;
				} else {
					impuesto.Base = i.Base;
				}
				RetImpuestos.Add(impuesto);
			});
			
			return RetImpuestos;
		}
		#endregion
		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="ArticuloService"/>.
		/// </summary>
		public ArticuloService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Purchasing", "Articulos", sessionID){
			this.Connection = connection;
			this.Transaction = transaction;
		}
		
		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="ArticuloService"/>.
		/// </summary>
		public ArticuloService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null){}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="ArticuloService"/>.
		/// </summary>
		public ArticuloService(Guid sessionID) : this(sessionID, null){}

		/// <summary>
		/// Uses Guid.Empty as the session id.
		/// </summary>
		internal ArticuloService() : this(Guid.Empty){
		}

		/// <summary>
		/// Obtiene el artículo por Id.
		/// </summary>
		/// <param name="idArticulo">Id de ArticuloInfo con la que se obtendrá la información.</param>
		/// <param name="articulo">El Id,Code, IdBranch se setea inicialmente</param>
		/// <param name="checkStatus">Si es <code>true</code> checa el estatus del registro para rechazar
		/// registros que no esten en estatus <code>Active</code></param>
		public override void GetDetail(int idArticulo, ArticuloInfo articulo, bool checkStatus){
			// The base call fills ItemInfo, from which the item's own columns are read by name. A
			// DBNull in an int column makes the cast throw.
			base.GetDetail(idArticulo, articulo, checkStatus);
			articulo.Nombre = ItemInfo["Nombre"].ToString();
			articulo.IdFlujo = (int)ItemInfo["IdFlujo"];
			articulo.IdArticuloStock = (int)ItemInfo["IdArticuloStock"];
			articulo.IdCuenta = (int)ItemInfo["IdCuenta"];
			// A stock item is loaded only when a link exists. Taxes are reloaded in every case.
			if (articulo.IdArticuloStock > 0){
				ArticuloStockService artInv = new ArticuloStockService(SessionID, Connection, Transaction);
				articulo.ArticuloStock = artInv.GetDetailFromCache(articulo.IdArticuloStock);
			}
			LoadImpuestos(idArticulo, articulo);
		}
		
		/// <summary>
		/// Actualiza las propiedades de <see cref="ArticuloInfo"/> en la fuente de datos.
		/// </summary>
		/// <param name="articulo">Un <see cref="ArticuloInfo"/> objeto con los valores</param>
		/// <returns>El código de la <see cref="ArticuloInfo"/> actualizado</returns>
		public override ArticuloInfo Update(ArticuloInfo articulo){
			#region Se crea el artículo en inventarios
			// The stock item is looked up by the item's branch and code.
			ArticuloStockService artInv = new ArticuloStockService(SessionID, Connection, Transaction);
			bool ExistsItem = artInv.Exists(articulo.IdBranch, articulo.Code);
			// No stock item exists with this code and none is linked, so one is created from the
			// incoming ArticuloStock. It takes its code, name, branch and company from the
			// purchasing item, which keeps the codes equal for ValidateInfo.
			if (!ExistsItem && articulo.IdArticuloStock == 0){
				articulo.ArticuloStock.Code = articulo.Code;
				articulo.ArticuloStock.Nombre = articulo.Nombre;
				articulo.ArticuloStock.IdBranch = articulo.IdBranch;
				articulo.ArticuloStock.IdCompany = articulo.IdCompany;
				articulo.ArticuloStock = artInv.Update(articulo.ArticuloStock);
				articulo.IdArticuloStock = articulo.ArticuloStock.Identity;
			}
			// A stock item with this code already exists but is not linked. The stored record is
			// loaded, the editable fields from the incoming ArticuloStock are copied onto it, the
			// record is saved, and it is linked.
			if(ExistsItem && articulo.IdArticuloStock == 0) {
				ArticuloStockInfo itemStock = artInv.Create();
				artInv.GetDetail(articulo.IdBranch, articulo.Code, itemStock, true);
				itemStock.GTIN = articulo.ArticuloStock.GTIN;
				itemStock.IdUnidadMedida = articulo.ArticuloStock.IdUnidadMedida;
				itemStock.ManejaSeries = articulo.ArticuloStock.ManejaSeries;
				itemStock.ManejaLotes = articulo.ArticuloStock.ManejaLotes;
				itemStock.ManejaCaducidad = articulo.ArticuloStock.ManejaCaducidad;
				itemStock.MetodoValuacion = articulo.ArticuloStock.MetodoValuacion;
				itemStock.Descripcion = articulo.ArticuloStock.Descripcion; 
				articulo.ArticuloStock = artInv.Update(itemStock);
				articulo.IdArticuloStock = articulo.ArticuloStock.Identity;
			}
			// This runs for every linked item, including one just created or linked by the
			// branches above.
			if (articulo.IdArticuloStock > 0) articulo.ArticuloStock = artInv.Update(articulo.ArticuloStock);
			#endregion
			// The item's own columns are added to the inherited SPUpdate before base.Update is
			// called.
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = articulo.Nombre;
			SPUpdate.Parameters.Add("@IdFlujo", DbType.Int32).Value = articulo.IdFlujo;
			SPUpdate.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = articulo.IdArticuloStock;
			SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = articulo.IdCuenta;
			ArticuloInfo articuloActualizado = base.Update(articulo);
			
			// Tax changes are read from the incoming object but stored under the identity returned
			// by base.Update, which is the one a newly created item receives. Reloading afterwards
			// gives the returned item the taxes as they are now stored.
			UpdateImpuestos(articuloActualizado.Identity, articulo);
			LoadImpuestos(articuloActualizado.Identity, articuloActualizado);
			return articuloActualizado;
		}

		#region Validaciones
		protected override bool ValidateInfo(ArticuloInfo articulo){
			ArticuloStockService artInv = new ArticuloStockService(SessionID, Connection, Transaction);
			// The linked stock item comes from cache, and its code must equal the purchasing code
			// exactly; string.Equals is case-sensitive. A mismatch throws before base validation
			// runs.
			ArticuloStockInfo stockInfo = artInv.GetDetailFromCache(articulo.IdArticuloStock);
			if (!stockInfo.Code.Equals(articulo.Code))
				throw new BusinessException("El código del artículo de inventario no puede ser disinto al del artículo de compras");
			return base.ValidateInfo(articulo);
		}
		#endregion

		/// <summary>
		/// Returns an empty item. Update relies on it through artInv.Create for stock items before
		/// their details are filled.
		/// </summary>
		public override ArticuloInfo Create() { return new ArticuloInfo();}
	}
}
