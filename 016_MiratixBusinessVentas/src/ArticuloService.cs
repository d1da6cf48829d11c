/*
 * Manages sales articles. It reads and writes each article's price-list prices and discount-group
 * percentages through database functions and stored procedures, loads an article's detail together
 * with its linked stock article, tax assignments and unit of measure, and computes a unit price.
 * The price calculation loads the company and the article from cache and keeps only the taxes for
 * the requested sales zone. It then gets a gross price and its currency, backs included taxes out
 * of that price when needed, and applies discounts either before or after taxes according to the
 * company's discount policy. Saving writes the stock article first, then the sales article, then
 * its tax rows, and finally reloads the taxes. The database calls and nested services here all
 * receive the Connection and Transaction that were given to the constructor.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
using Miratix.Business.Credito;

namespace Miratix.Business.Ventas
{
	/// <summary>
	/// Catalog service for sales articles; the constructor binds the base catalog to schema "Sales"
	/// and table "Articulos", so the base GetDetail and Update work against that table.
	/// </summary>
	public class ArticuloService : CatalogService<ArticuloInfo>
    {
        /// <summary>
        /// Returns the table from the database function fxArticuloLP for one article within one
        /// company, without reshaping it. Any failure is rethrown as a BusinessException that keeps
        /// the original exception as its inner exception.
        /// </summary>
        public DataTable LoadArticuloListaPrecios(int IdEmpresa, int IdArticulo)
        {
            var table = new DataTable();
            try
            {
                FunctionSQL Fn = new FunctionSQL("Sales", "fxArticuloLP", this.Connection, this.Transaction);
                Fn.Parameters.Add("@IdArticulo", DbType.Int32).Value = IdArticulo;
                Fn.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                table = Fn.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de precios del articulo.", ex);
            }
            return table;
        }

        /// <summary>
        /// ID is the price list identifier. Each call sends one price row for the article, stamped
        /// with the current session user's identity and PC name. A failure throws instead of
        /// returning false, so a returned value is always true.
        /// </summary>
        public bool UpdateArticuloListaPrecios(int ID, int IdArticulo, decimal Precio, int IdDivisa)
        {
            try
            {
                StoredProcedure Sp = new StoredProcedure("Sales", "ListasPreciosArticulosINS", this.Connection, this.Transaction);
                Sp.Parameters.Add("@IdListaPrecios", DbType.Int32).Value = ID;
                Sp.Parameters.Add("@IdArticulo", DbType.Int32).Value = IdArticulo;
                Sp.Parameters.Add("@Precio", DbType.Decimal).Value = Precio;
                Sp.Parameters.Add("@IdDivisa", DbType.Int32).Value = IdDivisa;
                Sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                Sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.User.PCUpdate;
                Sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar las listas de precio del articulo.", ex);
            }

            return true;
        }

        /// <summary>
        /// Same pattern as LoadArticuloListaPrecios, but it reads discount-group rows from
        /// fxArticuloGD.
        /// </summary>
        public DataTable LoadArticuloGrupoDescuento(int IdEmpresa, int IdArticulo)
        {
            var table = new DataTable();
            try
            {
                FunctionSQL Fn = new FunctionSQL("Sales", "fxArticuloGD", this.Connection, this.Transaction);
                Fn.Parameters.Add("@IdArticulo", DbType.Int32).Value = IdArticulo;
                Fn.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                table = Fn.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el Grupo de Descuentos del articulo.", ex);
            }
            return table;
        }

        /// <summary>
        /// ID is the discount group identifier. The five percentages arrive as whole percents and
        /// are stored as fractions. As with the price update, errors throw, so the method only ever
        /// returns true.
        /// </summary>
        public bool UpdateArticuloGrupoDescuento(int ID, int IdArticulo, decimal PorcentajeDescuento1,
        decimal PorcentajeDescuento2, decimal PorcentajeDescuento3, decimal PorcentajeDescuento4, decimal PorcentajeDescuento5)
        {
            try
            {
                StoredProcedure Sp = new StoredProcedure("Sales", "GruposDescuentosArticulosINS", this.Connection, this.Transaction);
                Sp.Parameters.Add("@IdGrupoDescuentos", DbType.Int32).Value = ID;
                Sp.Parameters.Add("@IdArticulo", DbType.Int32).Value = IdArticulo;
                // Divides by 100 so that 15 becomes 0.15. LoadDescuentos multiplies these stored
                // values directly by the price, so both sides rely on the value being a fraction.
                Sp.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = PorcentajeDescuento1 / 100;
                Sp.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = PorcentajeDescuento2 / 100;
                Sp.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = PorcentajeDescuento3 / 100;
                Sp.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = PorcentajeDescuento4 / 100;
                Sp.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = PorcentajeDescuento5 / 100;
                Sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                Sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.User.PCUpdate;
                Sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los Grupos de Descuentos del articulo.", ex);
            }

            return true;
        }

        /// <summary>
        /// Resolves the gross price of an article from a specific price list. tipoPrecio "L" reads
        /// the list price. "Z" assigns nothing and returns the PrecioBrutoInfo as constructed. Any
        /// other value throws.
        /// </summary>
        public PrecioBrutoInfo LoadPrecio(int idEmpresa, int idArticulo, int idListaPrecios, string tipoPrecio)
        {
            var precioBruto = new PrecioBrutoInfo();
            try
            {
                var serviceDivisa = new DivisaService(SessionID, Connection, Transaction);
                // Created before the branch because both the found-row case and the fallback need
                // currency details.
                if (tipoPrecio == "L")
                {
                    var query = new FunctionSQL("Sales", "fxArticuloPrecio", Connection, Transaction);
                    query.Parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;
                    query.Parameters.Add("@IdListaPrecios", DbType.Int32).Value = idListaPrecios;
                    DataTable tablePrecio = query.GetTable();
                    // Only the first returned row is used. When there is no row, Importe is left
                    // unassigned and the currency falls back to the company's currency, so callers
                    // still get a Divisa.
                    if (tablePrecio.Rows.Count > 0)
                    {
                        DataRow row = tablePrecio.Rows[0];
                        // Direct unboxing casts. A DBNull or a differently typed column throws
                        // InvalidCastException, which the catch below wraps.
                        precioBruto.Importe = (decimal)row["Precio"];
                        int idDivisa = (int)row["IdDivisa"];
                        precioBruto.Divisa = serviceDivisa.GetDetailFromCache(idDivisa);
                    }
                    else
                    {
                        precioBruto.Divisa = serviceDivisa.GetDetailByEmpresa(idEmpresa);
                    }
                }
                else if (tipoPrecio == "Z")
                {
                }
                else
                {
                    // This is thrown inside the try, so the catch below rewraps it. Callers see
                    // the "Error al cargar el precio" message with this configuration message as
                    // the inner exception.
                    throw new BusinessException("No se ha realizado la configuración de ventas para la empresa: " + idEmpresa);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el precio del artículo: " + idArticulo, ex);
            }
            return precioBruto;
        }

        /// <summary>
        /// Same flow as LoadPrecio, but the price is resolved from the client through
        /// fxListaPreciosArticulo instead of from an explicit price list.
        /// </summary>
        public PrecioBrutoInfo LoadPrecioCliente(int idEmpresa, int idArticulo, int idCliente, string tipoPrecio)
        {
            var precioBruto = new PrecioBrutoInfo();
            try
            {
                var serviceDivisa = new DivisaService(SessionID, Connection, Transaction);
                if (tipoPrecio == "L")
                {
                    var query = new FunctionSQL("Sales", "fxListaPreciosArticulo", Connection, Transaction);
                    query.Parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;
                    query.Parameters.Add("@IdCliente", DbType.Int32).Value = idCliente;
                    DataTable tablePrecio = query.GetTable();
                    if (tablePrecio.Rows.Count > 0)
                    {
                        DataRow row = tablePrecio.Rows[0];
                        precioBruto.Importe = (decimal)row["Precio"];
                        int idDivisa = (int)row["IdDivisa"];
                        precioBruto.Divisa = serviceDivisa.GetDetailFromCache(idDivisa);
                    }
                    else
                    {
                        precioBruto.Divisa = serviceDivisa.GetDetailByEmpresa(idEmpresa);
                    }
                }
                else if (tipoPrecio == "Z")
                {
                }
                else
                {
                    throw new BusinessException("No se ha realizado la configuración de ventas para la empresa: " + idEmpresa);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el precio del artículo: " + idArticulo, ex);
            }
            return precioBruto;
        }

        /// <summary>
        /// Reads the five discount fractions of a discount group and turns them into cascading
        /// amounts. Each step applies to the price left after the earlier steps. Example: precio
        /// 100 with 10% and 5% gives Descuento1 = 10 and Descuento2 = 0.05 × 90 = 4.5, a total of
        /// 14.5 rather than 15. With no row, the DescuentosInfo is returned as constructed.
        /// </summary>
        public DescuentosInfo LoadDescuentos(int idArticulo, int idGrupoDescuentos, decimal precio) 
        {
            var descuentos = new DescuentosInfo();
            try
            {
                var query = new FunctionSQL("Sales", "fxArticuloDescuentos", Connection, Transaction);
                query.Parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;
                query.Parameters.Add("@IdGrupoDescuentos", DbType.Int32).Value = idGrupoDescuentos;
                DataTable tableDescuentos = query.GetTable();
                if (tableDescuentos.Rows.Count > 0)
                {
                    DataRow row = tableDescuentos.Rows[0];
                    descuentos.PorcentajeDescuento1 = (decimal)row["PorcDescuento1"];
                    descuentos.PorcentajeDescuento2 = (decimal)row["PorcDescuento2"];
                    descuentos.PorcentajeDescuento3 = (decimal)row["PorcDescuento3"];
                    descuentos.PorcentajeDescuento4 = (decimal)row["PorcDescuento4"];
                    descuentos.PorcentajeDescuento5 = (decimal)row["PorcDescuento5"];
                    // The order matters: each line subtracts all earlier amounts, so reordering
                    // the assignments would change the results.
                    descuentos.Descuento1 = descuentos.PorcentajeDescuento1 * precio;
                    descuentos.Descuento2 = descuentos.PorcentajeDescuento2 * (precio - descuentos.Descuento1);
                    descuentos.Descuento3 = descuentos.PorcentajeDescuento3 * (precio - descuentos.Descuento1 - descuentos.Descuento2);
                    descuentos.Descuento4 = descuentos.PorcentajeDescuento4 * (precio - descuentos.Descuento1 - descuentos.Descuento2 - descuentos.Descuento3);
                    descuentos.Descuento5 = descuentos.PorcentajeDescuento5 * (precio - descuentos.Descuento1 - descuentos.Descuento2 - descuentos.Descuento3 - descuentos.Descuento4);
                }
                return descuentos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los descuentos del artículo: " + idArticulo, ex);
            }
        }

        /// <summary>
        /// Identical cascade to LoadDescuentos, except that the discount fractions are looked up
        /// from the client through fxGrupoDescuentosArticulo rather than from a group id.
        /// </summary>
        public DescuentosInfo LoadDescuentosCliente(int idArticulo, int idCliente, decimal precio)
        {
            var descuentos = new DescuentosInfo();
            try
            {
                var query = new FunctionSQL("Sales", "fxGrupoDescuentosArticulo", Connection, Transaction);
                query.Parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;
                query.Parameters.Add("@IdCliente", DbType.Int32).Value = idCliente;
                DataTable tableDescuentos = query.GetTable();
                if (tableDescuentos.Rows.Count > 0)
                {
                    DataRow row = tableDescuentos.Rows[0];
                    descuentos.PorcentajeDescuento1 = (decimal)row["PorcDescuento1"];
                    descuentos.PorcentajeDescuento2 = (decimal)row["PorcDescuento2"];
                    descuentos.PorcentajeDescuento3 = (decimal)row["PorcDescuento3"];
                    descuentos.PorcentajeDescuento4 = (decimal)row["PorcDescuento4"];
                    descuentos.PorcentajeDescuento5 = (decimal)row["PorcDescuento5"];
                    descuentos.Descuento1 = descuentos.PorcentajeDescuento1 * precio;
                    descuentos.Descuento2 = descuentos.PorcentajeDescuento2 * (precio - descuentos.Descuento1);
                    descuentos.Descuento3 = descuentos.PorcentajeDescuento3 * (precio - descuentos.Descuento1 - descuentos.Descuento2);
                    descuentos.Descuento4 = descuentos.PorcentajeDescuento4 * (precio - descuentos.Descuento1 - descuentos.Descuento2 - descuentos.Descuento3);
                    descuentos.Descuento5 = descuentos.PorcentajeDescuento5 * (precio - descuentos.Descuento1 - descuentos.Descuento2 - descuentos.Descuento3 - descuentos.Descuento4);
                }
                return descuentos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los descuentos del artículo: " + idArticulo, ex);
            }
        }

        /// <summary>
        /// Backs taxes out of a tax-included price. Rate taxes (Factor "T") add their TasaOCuota to
        /// a combined rate. Fixed-quota taxes (Factor "C") contribute TasaOCuota × Base as an
        /// amount. The result is (precioNeto − cuota) / (1 + tasa), rounded half away from zero to
        /// the currency's decimals. Example: 116 with one 0.16 rate gives 100. Adding a quota of 2
        /// on base 1 gives 114 / 1.16 = 98.2758…, which rounds to 98.28 at 2 decimals. Taxes with
        /// any other Factor are ignored. An empty list just rounds precioNeto.
        /// </summary>
        private decimal CalcularPrecioBase(decimal precioNeto, DivisaInfo divisa, List<ImpuestoAsignacionZonaInfo> impuestos)
        {
            // i.Impuesto must already be loaded; LoadArticulosImpuestos fills it for every
            // assignment, so a missing Impuesto would throw here.
            decimal tasa = impuestos.Where(i => i.Impuesto.Factor == "T").Sum(i => i.TasaOCuota);
            decimal cuota = impuestos.Where(i => i.Impuesto.Factor == "C").Sum(i => i.TasaOCuota * i.Base);

            var precioBase = (precioNeto - cuota) / (1 + tasa);

            return Math.Round(precioBase, divisa.Decimales, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Builds one tax detail for each zone assignment, with TipoAplicacion always "T". Rate
        /// taxes get the precioBase passed in, which the callers choose as either the discounted or
        /// the undiscounted base. Other taxes keep their stored Base. No tax amount is computed
        /// here; only type, rate and base are copied.
        /// </summary>
        private List<ImpuestoDetailInfo> CalcularImpuestos(decimal precioBase, List<ImpuestoAsignacionZonaInfo> impuestos)
        {
            var RetImpuestos = new List<ImpuestoDetailInfo>();

            impuestos.ForEach(i =>
            {
                ImpuestoDetailInfo impuestoDet = new ImpuestoDetailInfo();
                impuestoDet.IdImpuesto = i.IdImpuesto;
                impuestoDet.Impuesto = i.Impuesto;
                impuestoDet.TipoFactor = i.Impuesto.Factor;
                impuestoDet.TipoAplicacion = "T";
                impuestoDet.TasaOCuota = i.TasaOCuota;
                if (i.Impuesto.Factor == "T")
                {
                    impuestoDet.Base = precioBase;
                }
                else
                {
                    impuestoDet.Base = i.Base;
                }
                RetImpuestos.Add(impuestoDet);
            });

            return RetImpuestos;
        }

        /// <summary>
        /// When both currencies match, the rate is 1 and no database call is made. Otherwise the
        /// method returns PrecioVenta from the origin-to-destination exchange rate for the company.
        /// </summary>
        private decimal GetTipoCambio(int idDivisaOrigen, int idDivisaDestino, int idEmpresa)
        {
            if (idDivisaDestino == idDivisaOrigen)
            {
                return 1;
            }
            else
            {
                var serviceDivisa = new DivisaService(SessionID, Connection, Transaction);
                var tipoCambio = serviceDivisa.LoadTipoCambio(idDivisaOrigen, idDivisaDestino, idEmpresa);
                return tipoCambio.PrecioVenta;
            }
        }

        /// <summary>
        /// Prices an article from a given price list and discount group within a sales zone. The
        /// flow is: company settings → article and zone taxes → gross price → exchange rate → base
        /// price → discounts and taxes in policy order → rounded net price. Any failure is wrapped
        /// with the article id.
        /// </summary>
        public PrecioInfo CalcularPrecio(int idArticulo, int idListaPrecios, int idGrupoDescuentos, int idEmpresa, int idZonaVenta) 
        {
            var precio = new PrecioInfo();
            try
            {
                var serviceEmpresa = new EmpresaService(SessionID, Connection, Transaction);
                var empresa = serviceEmpresa.GetDetailFromCache(idEmpresa);
                // A second EmpresaService from the accounting namespace; its IdDivisa is the
                // target currency for the exchange rate.
                var serviceEmpCat = new Miratix.Business.Contabilidad.EmpresaService(SessionID, Connection, Transaction);
                var empresaCat = serviceEmpCat.GetDetailFromCache(idEmpresa);
                var serviceArticulo = new ArticuloService(SessionID, Connection, Transaction);
                var articulo = serviceArticulo.GetDetailFromCache(idArticulo);
                // Keeps only the tax assignments for idZonaVenta, so both the tax back-out and the
                // tax details below see only that zone's taxes.
                articulo.Impuestos = articulo.Impuestos.Where(item => item.IdZonaVenta == idZonaVenta).ToList();
                // The company's TipoPrecio chooses the "L" or "Z" path in LoadPrecio; any other
                // value makes this call throw.
                var precioBruto = LoadPrecio(idEmpresa, idArticulo, idListaPrecios, empresa.TipoPrecio);
                precio.Divisa = precioBruto.Divisa;
                // The rate converts from the price's currency to the accounting currency. It is
                // stored on the result, while every amount below stays in the price currency.
                precio.TipoCambio = GetTipoCambio(precio.Divisa.Identity, empresaCat.IdDivisa, idEmpresa);
                // When the stored price already includes taxes, the base price is recovered with
                // CalcularPrecioBase. Otherwise the stored amount is the base.
                if (articulo.ImpuestoIncluido)
                {
                    precio.PrecioBase = CalcularPrecioBase(precioBruto.Importe, precio.Divisa, articulo.Impuestos);
                }
                else
                {
                    precio.PrecioBase = precioBruto.Importe;
                }
                // Policy "A" discounts the base before taxes, and taxes are computed on the
                // discounted base. Any other policy computes taxes on the full base and then
                // discounts the taxed amount. Example: base 100, 10% discount, a 16% rate tax.
                // Under "A" the discount is 10 and the tax base is 90. Otherwise the tax base is
                // 100, and if transferred taxes total 16, the discount is taken on 116, giving
                // 11.6.
                if (empresa.PoliticaDescuentos == "A")
                {
                    // A group id of zero or less skips the lookup, leaving Descuentos as
                    // PrecioInfo holds it.
                    if (idGrupoDescuentos > 0)
                        precio.Descuentos = LoadDescuentos(idArticulo, idGrupoDescuentos, precio.PrecioBase);
                    precio.Impuestos = CalcularImpuestos(precio.PrecioBase - precio.TotalDescuentos, articulo.Impuestos);
                }
                else
                {
                    precio.Impuestos = CalcularImpuestos(precio.PrecioBase, articulo.Impuestos);
                    if (idGrupoDescuentos > 0)
                        precio.Descuentos = LoadDescuentos(idArticulo, idGrupoDescuentos, precio.PrecioBase + precio.TotalImpuestosTrasladados - precio.TotalImpuestosRetenidos);
                }
                // Net price = base + transferred taxes − withheld taxes − discounts, rounded half
                // away from zero to the currency's decimals.
                precio.PrecioNeto = Math.Round(precio.PrecioBase + precio.TotalImpuestosTrasladados - precio.TotalImpuestosRetenidos - precio.TotalDescuentos, precio.Divisa.Decimales, MidpointRounding.AwayFromZero);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al calcular el precio del artículo: " + idArticulo, ex);
            }
            return precio;
        }

        /// <summary>
        /// Client-based overload with the same steps. Price and discounts come from the client, and
        /// discounts are always looked up because there is no group id to check. When the client
        /// has no discount row, the returned DescuentosInfo is the one as constructed.
        /// </summary>
        public PrecioInfo CalcularPrecio(int idArticulo, int idCliente, int idEmpresa, int idZonaVenta)
        {
            var precio = new PrecioInfo();
            try
            {
                var serviceEmpresa = new EmpresaService(SessionID, Connection, Transaction);
                var empresa = serviceEmpresa.GetDetailFromCache(idEmpresa);
                var serviceEmpCat = new Miratix.Business.Contabilidad.EmpresaService(SessionID, Connection, Transaction);
                var empresaCat = serviceEmpCat.GetDetailFromCache(idEmpresa);
                var serviceArticulo = new ArticuloService(SessionID, Connection, Transaction);
                var articulo = serviceArticulo.GetDetailFromCache(idArticulo);
                articulo.Impuestos = articulo.Impuestos.Where(item => item.IdZonaVenta == idZonaVenta).ToList();
                // Uses the client's price list instead of an explicit one; the "L"/"Z" handling is
                // the same as in LoadPrecio.
                var precioBruto = LoadPrecioCliente(idEmpresa, idArticulo, idCliente, empresa.TipoPrecio);
                precio.Divisa = precioBruto.Divisa;
                precio.TipoCambio = GetTipoCambio(precio.Divisa.Identity, empresaCat.IdDivisa, idEmpresa);
                if (articulo.ImpuestoIncluido)
                {
                    precio.PrecioBase = CalcularPrecioBase(precioBruto.Importe, precio.Divisa, articulo.Impuestos);
                }
                else
                {
                    precio.PrecioBase = precioBruto.Importe;
                }
                if (empresa.PoliticaDescuentos == "A")
                {
                    precio.Descuentos = LoadDescuentosCliente(idArticulo, idCliente, precio.PrecioBase);
                    precio.Impuestos = CalcularImpuestos(precio.PrecioBase - precio.TotalDescuentos, articulo.Impuestos);
                }
                else
                {
                    precio.Impuestos = CalcularImpuestos(precio.PrecioBase, articulo.Impuestos);
                    precio.Descuentos = LoadDescuentosCliente(idArticulo, idCliente, precio.PrecioBase + precio.TotalImpuestosTrasladados - precio.TotalImpuestosRetenidos);
                }
                precio.PrecioNeto = Math.Round(precio.PrecioBase + precio.TotalImpuestosTrasladados - precio.TotalImpuestosRetenidos - precio.TotalDescuentos, precio.Divisa.Decimales, MidpointRounding.AwayFromZero);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al calcular el precio del artículo: " + idArticulo, ex);
            }
            return precio;
        }

		/// <summary>
		/// Main constructor. The other constructors chain here, passing null for the connection or
		/// transaction when those are not given.
		/// </summary>
		public ArticuloService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("Sales", "Articulos", sessionID) 
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public ArticuloService(Guid sessionID, IDbConnection connection) :
            this(sessionID, connection, null)
        { }

        public ArticuloService(Guid sessionID) : this(sessionID, null) { }

        /// <summary>
        /// Internal parameterless form that uses an empty session id and no connection.
        /// </summary>
        internal ArticuloService() : this(Guid.Empty) { }

        /// <summary>
        /// Asks fxArticuloAsignadoCheck whether the stock article is already linked to a sales
        /// article. The scalar is turned into a bool by Convert.ToBoolean, so a numeric result is
        /// true when it is nonzero.
        /// </summary>
        public bool ArticuloAsignadoCheck(int IdArticuloStock)
        {
            var countAsig = false;
            try
            {
                var function = new FunctionSQL("Sales", "fxArticuloAsignadoCheck", Connection, Transaction);
                function.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = IdArticuloStock;
                countAsig = Convert.ToBoolean(function.GetScalar());
            }
            catch (Exception ex)
            {
                throw new Kernel.Business.BusinessException("Error al obtener si el articulo stock ya fue asignado a un articulo de venta.",ex);
            }
            return countAsig;
        }

        /// <summary>
        /// Looks up the sales article that points to a stock article with a parameterised query.
        /// Convert.ToInt32 turns a null scalar into 0, which the caller can treat as "not found".
        /// </summary>
        public int GetArticuloByArticuloStock(int IdArticuloStock)
        {
            var articuloID = 0;
            try
            {
                var sql = new SentenceSQL("SELECT IdArticulo FROM Sales.Articulos WHERE IdArticuloStock = @IdArticuloStock", Connection, Transaction);
                sql.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = IdArticuloStock;
                articuloID = Convert.ToInt32(sql.GetScalar());
            }
            catch (Exception ex)
            {
                throw new Kernel.Business.BusinessException("error al obtener el ID del articulo.", ex);
            }
            return articuloID;
        }

        /// <summary>
        /// Fills a sales article. The base GetDetail runs first, and the columns are then read from
        /// ItemInfo after it. The linked stock article, the tax assignments and the unit of measure
        /// are loaded afterwards.
        /// </summary>
        public override void GetDetail(int idArticulosVentas, ArticuloInfo articulosVentas, bool checkStatus)
        {
            var ArticuloStockService = new ArticuloStockService(Session.SessionID, Connection, Transaction);
            //Selecciona los datos de las tablas
            base.GetDetail(idArticulosVentas, articulosVentas, checkStatus);
            articulosVentas.Nombre = ItemInfo["Nombre"].ToString();
            articulosVentas.IdArticuloStock = (int)ItemInfo["IdArticuloStock"];

			// IdArticuloStock must be read before this line. The stock detail is loaded into the
			// article's existing ArticuloStock object, with checkStatus false.
			ArticuloStockService.GetDetail(articulosVentas.IdArticuloStock, articulosVentas.ArticuloStock, false);
            articulosVentas.IdUnidadMedida = (int)ItemInfo["IdUnidadMedida"];
            articulosVentas.IdMarca = (int)ItemInfo["IdMarca"];
            articulosVentas.Modelo = ItemInfo["Modelo"].ToString();
            articulosVentas.IdEstCom = (int)ItemInfo["IdEstCom"];
            articulosVentas.IdFlujo = (int)ItemInfo["IdFlujo"];
            articulosVentas.IdCuenta = (int)ItemInfo["IdCuenta"];
            articulosVentas.ImpuestoIncluido = (bool)ItemInfo["ImpuestoIncluido"];

            // Replaces Impuestos with the stored assignments, each with its Impuesto resolved; the
            // price calculation depends on this.
            LoadArticulosImpuestos(idArticulosVentas, articulosVentas);

            var serviceUnidadMedida = new UnidadMedidaService(this.SessionID, Connection, Transaction);
            articulosVentas.UnidadMedida = serviceUnidadMedida.GetDetailFromCache(articulosVentas.IdUnidadMedida);
        }

        public override ArticuloInfo Update(ArticuloInfo articulosVentas)
        {
            var ArticuloStockService = new ArticuloStockService(Session.SessionID, Connection, Transaction);
            articulosVentas.Nombre = articulosVentas.ArticuloStock.Nombre;
            articulosVentas.Code = articulosVentas.ArticuloStock.Code;
			articulosVentas.ArticuloStock.IdBranch = articulosVentas.IdBranch;
			articulosVentas.ArticuloStock.IdCompany = articulosVentas.IdCompany;
            var articuloStock = ArticuloStockService.Update(articulosVentas.ArticuloStock);
            
            // For articles that track series, the unit of measure is forced to 1 on both the sales
            // article and the stock article before the sales parameters are added.
            if (articulosVentas.ArticuloStock.ManejaSeries)
            {
                articulosVentas.IdUnidadMedida = 1;
                articulosVentas.ArticuloStock.IdUnidadMedida = 1;
            }

            // ------ PARAMETERS OF ARTICULO VENTAS --------
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = articulosVentas.Nombre;
            // Uses the identity returned by the stock save rather than the incoming object, so a
            // newly created stock article links correctly.
            SPUpdate.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = articuloStock.Identity;
            SPUpdate.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = articulosVentas.IdUnidadMedida;
            SPUpdate.Parameters.Add("@IdMarca", DbType.Int32).Value = articulosVentas.IdMarca;
            SPUpdate.Parameters.Add("@Modelo", DbType.String).Value = articulosVentas.Modelo;      
            SPUpdate.Parameters.Add("@IdEstCom", DbType.Int32).Value = articulosVentas.IdEstCom;
            SPUpdate.Parameters.Add("@IdFlujo", DbType.Int32).Value = articulosVentas.IdFlujo;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = articulosVentas.IdCuenta;
            SPUpdate.Parameters.Add("@ImpuestoIncluido", DbType.Boolean).Value = articulosVentas.ImpuestoIncluido;

            // The parameters above are added to SPUpdate before this call. The returned article's
            // Identity is what the tax rows are keyed by, which matters for new articles.
            var VentasArticulo = base.Update(articulosVentas);

            UpdateArticulosImpuestos(VentasArticulo.Identity, articulosVentas);
            // Reloading after the writes replaces the in-memory list, including any DELETED
            // entries, with the rows as stored.
            LoadArticulosImpuestos(VentasArticulo.Identity, VentasArticulo);

            return VentasArticulo;
        }

        /// <summary>
        /// No extra checks; validation is entirely the base catalog's.
        /// </summary>
        protected override bool ValidateInfo(ArticuloInfo articulosVentas)
        { 
            return base.ValidateInfo(articulosVentas);
        }

        /// <summary>
        /// Returns a blank article for the base catalog to fill.
        /// </summary>
        public override ArticuloInfo Create()
        {

            return new ArticuloInfo();
        }

        #region Impuestos de los Articulos

        /// <summary>
        /// Maps the rows from fxArticulosImpuestos into tax-assignment objects, then resolves each
        /// Impuesto from cache. CalcularPrecioBase and CalcularImpuestos read Impuesto.Factor, so
        /// this step must run before pricing.
        /// </summary>
        private void LoadArticulosImpuestos(int IdArticulo, ArticuloInfo Articulo)
        {
            var dtArticulosImpuestos = new DataTable();
            try
            {
                FunctionSQL fnImpuestos = new FunctionSQL("Sales", "fxArticulosImpuestos", Connection, Transaction);
                fnImpuestos.Parameters.Add("@IdArticulo", DbType.Int32).Value = IdArticulo;
                dtArticulosImpuestos = fnImpuestos.GetTable();
                Articulo.Impuestos = dtArticulosImpuestos.ToList<ImpuestoAsignacionZonaInfo>();

                Articulo.Impuestos.ForEach(i =>
                {
                    var serviceImp = new ImpuestoService(SessionID, Connection, Transaction);
                    i.Impuesto = serviceImp.GetDetailFromCache(i.IdImpuesto);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los impuestos del articulo.", ex);
            }
        }

        /// <summary>
        /// Writes the article's tax assignments according to each item's State. DELETED items with
        /// ID &gt; 0 are removed, keyed by article, zone and tax. ADDED and MODIFIED items are then
        /// sent to ArticulosImpuestosUPD. Items in any other state, and DELETED items with ID 0
        /// that were never stored, cause no database call.
        /// </summary>
        public void UpdateArticulosImpuestos(int IdArticulo, ArticuloInfo Articulo)
        {
            try
            {

                // Deletions run before the updates, so a zone and tax pair that was both removed
                // and re-added ends up stored with the new values.
                Articulo.Impuestos.FindAll(i => i.State == "DELETED" && i.ID > 0)
                    .ForEach(i =>
                    {
                        StoredProcedure Sp = new StoredProcedure("Sales", "ArticulosImpuestosDEL", Connection, Transaction);
                        Sp.Parameters.Add("@IdArticulo", DbType.Int32).Value = IdArticulo;
                        Sp.Parameters.Add("@IdZonaVenta", DbType.Int32).Value = i.IdZonaVenta;
                        Sp.Parameters.Add("@idImpuesto", DbType.Int32).Value = i.IdImpuesto;
                        Sp.Execute();
                    });

                // A single procedure handles both added and modified rows. Any failure stops the
                // loop and is wrapped with the article name, and rows already executed remain
                // within the shared connection or transaction.
                Articulo.Impuestos.FindAll(i => (i.State == "ADDED" || i.State == "MODIFIED"))
                    .ForEach(i =>
                    {
                        StoredProcedure Sp = new StoredProcedure("Sales", "ArticulosImpuestosUPD", Connection, Transaction);
                        Sp.Parameters.Add("@IdArticulo", DbType.Int32).Value = IdArticulo;
                        Sp.Parameters.Add("@IdZonaVenta", DbType.Int32).Value = i.IdZonaVenta;
                        Sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.IdImpuesto;
                        Sp.Parameters.Add("@Base", DbType.Decimal).Value = i.Base;
                        Sp.Parameters.Add("@TasaOCuota", DbType.Decimal).Value = i.TasaOCuota;
                        Sp.Parameters.Add("@TipoCalculo", DbType.String).Value = i.TipoCalculo;
                        Sp.Parameters.Add("@OrdenCalculo", DbType.Int32).Value = i.OrdenCalculo;
                        Sp.Execute();
                    });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los impuestos del articulo: " + Articulo.Nombre, ex);
            }
        }

        #endregion
    }
}
