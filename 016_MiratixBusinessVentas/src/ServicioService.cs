/*
 * Maintains the sales service catalog and prices a service for a sale. Price-list and
 * discount-group rows are read through SQL functions and written through stored procedures, all on
 * the connection and transaction given to the constructor. CalcularPrecio takes a gross price from
 * a price list or from a client, may replace it with a caller's amount, and backs out included
 * taxes to get a base. It then applies cascaded discounts and taxes in the order set by the
 * company's discount policy and rounds the net to the currency's decimals. GetDetail and Update
 * also load and save the service's per-zone tax assignments.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Business.Credito;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Ventas
{
	/// <summary>
	/// Catalog service for the "Servicios" table of the "Sales" schema. Pricing helpers here read
	/// the ServicioInfo tax list that GetDetail fills, so a service must come through GetDetail (or
	/// the cache) before it is priced.
	/// </summary>
	public class ServicioService : CatalogService<ServicioInfo>
	{
        /// <summary>
        /// Returns the price-list rows of one service for one company as the raw table from
        /// fxServicioLP. Any failure, including a failed query, is rethrown as a BusinessException
        /// that keeps the original as its inner exception.
        /// </summary>
        public DataTable LoadServicioListaPrecios(int IdEmpresa, int IdServicio)
        {
            DataTable ListaPrecios = new DataTable();
            try
            {
                FunctionSQL Func = new FunctionSQL("Sales", "fxServicioLP", Connection, Transaction);
                Func.Parameters.Add("@IdServicio", DbType.Int32).Value = IdServicio;
                Func.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                ListaPrecios = Func.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de precios del servicio.", ex);
            }
            return ListaPrecios;
        }

        /// <summary>
        /// Writes one price for one price list through ListasPreciosServiciosINS, stamping the
        /// current session user and PC as the updater. The result is true whenever the call
        /// returns; a failure throws instead of returning false.
        /// </summary>
        public bool UpdateServicioListaPrecios(int ID, int IdServicio, decimal Precio, int IdDivisa)
        {
            try
            {
                StoredProcedure SP = new StoredProcedure("Sales", "ListasPreciosServiciosINS", Connection, Transaction);
                SP.Parameters.Add("@IdListaPrecios", DbType.Int32).Value = ID;
                SP.Parameters.Add("@IdServicio", DbType.Int32).Value = IdServicio;
                SP.Parameters.Add("@Precio", DbType.Decimal).Value = Precio;
                SP.Parameters.Add("@IdDivisa", DbType.Int32).Value = IdDivisa;
                SP.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                SP.Parameters.Add("@PCUpdate", DbType.String).Value = Session.User.PCUpdate;
                SP.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar las listas de precio del servicio.", ex);
            }
            return true;
        }

        /// <summary>
        /// Returns the discount-group rows of one service for one company from fxServicioGD,
        /// wrapping any failure in a BusinessException.
        /// </summary>
        public DataTable LoadServicioGrupoDescuento(int IdEmpresa, int IdServicio)
        {
            DataTable GruposDescuento = new DataTable();
            try
            {
                FunctionSQL Func = new FunctionSQL("Sales", "fxServicioGD", Connection, Transaction);
                Func.Parameters.Add("@IdServicio", DbType.Int32).Value = IdServicio;
                Func.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                GruposDescuento = Func.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el Grupo de Descuentos precios del servicio.", ex);
            }
            return GruposDescuento;
        }

        /// <summary>
        /// Saves the five cascaded discount percentages of one service in one discount group
        /// through GruposDescuentosServiciosINS, with the session user and PC as audit fields.
        /// </summary>
        public bool UpdateServicioGrupoDescuento(int ID, int IdServicio, decimal PorcentajeDescuento1, decimal PorcentajeDescuento2, decimal PorcentajeDescuento3, decimal PorcentajeDescuento4, decimal PorcentajeDescuento5)
        {
            try
            {
                StoredProcedure SP = new StoredProcedure("Sales", "GruposDescuentosServiciosINS", Connection, Transaction);
                SP.Parameters.Add("@IdGrupoDescuentos", DbType.Int32).Value = ID;
                SP.Parameters.Add("@IdServicio", DbType.Int32).Value = IdServicio;
                // Percentages arrive as whole percents and are stored as fractions, e.g. 15
                // becomes 0.15; LoadDescuentos multiplies the stored value straight into the
                // price, so skipping this division would make the discounts 100 times too large.
                SP.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = PorcentajeDescuento1 / 100;
                SP.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = PorcentajeDescuento2 / 100;
                SP.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = PorcentajeDescuento3 / 100;
                SP.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = PorcentajeDescuento4 / 100;
                SP.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = PorcentajeDescuento5 / 100;
                SP.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                SP.Parameters.Add("@PCUpdate", DbType.String).Value = Session.User.PCUpdate;
                SP.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el Grupo de Descuentos del servicio.", ex);
            }
            return true;
        }

        /// <summary>
        /// Gets the gross price of a service from one price list. The company's price type picks
        /// the source: "L" reads fxServicioPrecio, "Z" returns a fresh PrecioBrutoInfo untouched,
        /// and any other value is treated as missing sales configuration.
        /// </summary>
        public PrecioBrutoInfo LoadPrecio(int idEmpresa, int idServicio, int idListaPrecios, String tipoPrecio)
        {
            PrecioBrutoInfo Precio = new PrecioBrutoInfo();           
            try
            {
                DivisaService DivisaService = new DivisaService(SessionID, Connection, Transaction);

                if(tipoPrecio == "L")
                {
                    FunctionSQL Func = new FunctionSQL("Sales", "fxServicioPrecio", Connection, Transaction);
                    Func.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;               
                    Func.Parameters.Add("@IdListaPrecios", DbType.Int32).Value = idListaPrecios;  
                    DataTable Lista = Func.GetTable();
                    // Only the first row is used. With no row, Importe keeps its initial value and
                    // the company's own currency is attached, so later steps still have a currency
                    // with Decimales to round with.
                    if (Lista.Rows.Count > 0)
                    {
                        DataRow DrLista = Lista.Rows[0];
                        Precio.Importe = (decimal)DrLista["Precio"];
                        int IdDivisa = (int)DrLista["IdDivisa"];
                        Precio.Divisa = DivisaService.GetDetailFromCache(IdDivisa);

                    }
                    else
                    {
                        Precio.Divisa = DivisaService.GetDetailByEmpresa(idEmpresa);
                    }
                }
                else if (tipoPrecio == "Z")
                {
                }
                else
                {
                    // This throw is inside the try, so the catch below wraps it again; callers see
                    // the price-load message with this configuration message as the inner
                    // exception.
                    throw new BusinessException("No se ha realizado la configuración de ventas para la empresa: " + idEmpresa.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el precio del servicio: " + idServicio.ToString(), ex);
            }
            return Precio;
        }

        
        /// <summary>
        /// Same as LoadPrecio, but fxListaPreciosServicio receives the client instead of a
        /// price-list id, so the list comes from the client. A missing row again falls back to the
        /// company currency with Importe left unset.
        /// </summary>
        public PrecioBrutoInfo LoadPrecioCliente(int idEmpresa, int idServicio, int idCliente, String tipoPrecio)
        {
            PrecioBrutoInfo Precio = new PrecioBrutoInfo();
            try
            {
                DivisaService DivisaService = new DivisaService(SessionID, Connection, Transaction);

                if (tipoPrecio == "L")
                {  
                    FunctionSQL Func = new FunctionSQL("Sales", "fxListaPreciosServicio", Connection, Transaction);
                    Func.Parameters.Add("@IdCliente", DbType.Int32).Value = idCliente;
                    Func.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;
                    DataTable Lista = Func.GetTable();
                    if (Lista.Rows.Count > 0)
                    {
                        DataRow DrLista = Lista.Rows[0];
                        Precio.Importe = (decimal)DrLista["Precio"];
                        int IdDivisa = (int)DrLista["IdDivisa"];
                        Precio.Divisa = DivisaService.GetDetailFromCache(IdDivisa);

                    }
                    else
                    {
                        Precio.Divisa = DivisaService.GetDetailByEmpresa(idEmpresa);
                    }
                }
                else if (tipoPrecio == "Z")
                {
                }
                else
                {
                    throw new BusinessException("No se ha realizado la configuración de ventas para la empresa: " + idEmpresa.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el precio del servicio: " + idServicio.ToString(), ex);
            }
            return Precio;
        }

        /// <summary>
        /// Loads the five discount rates of a service in a discount group and turns them into
        /// amounts on precio. Each rate applies to what is left after the earlier discounts: with
        /// precio 100, rates 0.10 and 0.05 give 10 and then 0.05 × 90 = 4.5. With no row, every
        /// field keeps its initial value. The amounts are not rounded here.
        /// </summary>
        public DescuentosInfo LoadDescuentos(int idServicio, int idGrupoDescuentos, decimal precio)
        {
            DescuentosInfo Descuentos = new DescuentosInfo();
            try
            {
                FunctionSQL Func = new FunctionSQL("Sales", "fxServicioDescuentos", Connection, Transaction);
                Func.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;
                Func.Parameters.Add("@IdGrupoDescuentos", DbType.Int32).Value = idGrupoDescuentos;
                DataTable Lista = Func.GetTable();
                if (Lista.Rows.Count > 0)
                {
                    DataRow DrLista = Lista.Rows[0];
                    Descuentos.PorcentajeDescuento1 = (decimal)DrLista["PorcDescuento1"];
                    Descuentos.PorcentajeDescuento2 = (decimal)DrLista["PorcDescuento2"];
                    Descuentos.PorcentajeDescuento3 = (decimal)DrLista["PorcDescuento3"];
                    Descuentos.PorcentajeDescuento4 = (decimal)DrLista["PorcDescuento4"];
                    Descuentos.PorcentajeDescuento5 = (decimal)DrLista["PorcDescuento5"];

                    // The order of these five lines matters, since each one reads the amounts
                    // computed above it.
                    Descuentos.Descuento1 = Descuentos.PorcentajeDescuento1 * precio;
                    Descuentos.Descuento2 = Descuentos.PorcentajeDescuento2 * (precio - Descuentos.Descuento1);
                    Descuentos.Descuento3 = Descuentos.PorcentajeDescuento3 * (precio - Descuentos.Descuento1 - Descuentos.Descuento2);
                    Descuentos.Descuento4 = Descuentos.PorcentajeDescuento4 * (precio - Descuentos.Descuento1 - Descuentos.Descuento2 - Descuentos.Descuento3);
                    Descuentos.Descuento5 = Descuentos.PorcentajeDescuento5 * (precio - Descuentos.Descuento1 - Descuentos.Descuento2 - Descuentos.Descuento3 - Descuentos.Descuento4);

                }
                return Descuentos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los descuentos del serivicio.", ex);
            }
        }

        /// <summary>
        /// Same cascade as LoadDescuentos, but fxGrupoDescuentosServicio resolves the discount
        /// group from the client, so no group id is passed in.
        /// </summary>
        public DescuentosInfo LoadDescuentosCliente(int idServicio, int idCliente, decimal precio)
        {
            DescuentosInfo Descuentos = new DescuentosInfo();
            try
            {
                FunctionSQL Func = new FunctionSQL("Sales", "fxGrupoDescuentosServicio", Connection, Transaction);
                Func.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;
                Func.Parameters.Add("@IdCliente", DbType.Int32).Value = idCliente;
                DataTable Lista = Func.GetTable();
                if (Lista.Rows.Count > 0)
                {
                    DataRow DrLista = Lista.Rows[0];
                    Descuentos.PorcentajeDescuento1 = (decimal)DrLista["PorcDescuento1"];
                    Descuentos.PorcentajeDescuento2 = (decimal)DrLista["PorcDescuento2"];
                    Descuentos.PorcentajeDescuento3 = (decimal)DrLista["PorcDescuento3"];
                    Descuentos.PorcentajeDescuento4 = (decimal)DrLista["PorcDescuento4"];
                    Descuentos.PorcentajeDescuento5 = (decimal)DrLista["PorcDescuento5"];

                    Descuentos.Descuento1 = Descuentos.PorcentajeDescuento1 * precio;
                    Descuentos.Descuento2 = Descuentos.PorcentajeDescuento2 * (precio - Descuentos.Descuento1);
                    Descuentos.Descuento3 = Descuentos.PorcentajeDescuento3 * (precio - Descuentos.Descuento1 - Descuentos.Descuento2);
                    Descuentos.Descuento4 = Descuentos.PorcentajeDescuento4 * (precio - Descuentos.Descuento1 - Descuentos.Descuento2 - Descuentos.Descuento3);
                    Descuentos.Descuento5 = Descuentos.PorcentajeDescuento5 * (precio - Descuentos.Descuento1 - Descuentos.Descuento2 - Descuentos.Descuento3 - Descuentos.Descuento4);

                }
                return Descuentos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los descuentos del serivicio.", ex);
            }
        }

        /// <summary>
        /// Backs a tax-exclusive base out of a tax-inclusive price. Taxes with application "T" are
        /// added and "R" taxes subtracted. Factor "T" contributes a rate, while factor "C"
        /// contributes a fixed amount of TasaOCuota × Base. Example: net 116, one "T"/"T" tax at
        /// 0.16 and one "R"/"T" tax at 0.10 give 116 / (1 + 0.16 − 0.10) ≈ 109.43. The result is
        /// rounded to the currency's decimals, halves away from zero. If the rates net to −1 the
        /// divisor is zero and the division throws.
        /// </summary>
        private decimal CalcularPrecioBase(decimal precioNeto, DivisaInfo divisa, List<ImpuestoAsignacionZonaInfo> impuestos)
        {
            decimal IVAFactor =  impuestos.Where(i => i.TipoAplicacion == "T" && i.Impuesto.Factor == "T").Sum(i => i.TasaOCuota);
            decimal IVAImporte = impuestos.Where(i => i.TipoAplicacion == "T" && i.Impuesto.Factor == "C").Sum(i => i.TasaOCuota * i.Base);
            decimal RetFactor = impuestos.Where(i => i.TipoAplicacion == "R" && i.Impuesto.Factor == "T").Sum(i => i.TasaOCuota);
            decimal RetImporte = impuestos.Where(i => i.TipoAplicacion == "R" && i.Impuesto.Factor == "C").Sum(i => i.TasaOCuota * i.Base);
            decimal Base = (precioNeto - IVAImporte + RetImporte) / (1 + (IVAFactor - RetFactor));
            return Decimal.Round(Base, divisa.Decimales, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Builds one tax detail per assigned tax for the given base. Rate-type taxes (factor "T")
        /// take precioBase as their base, so a discounted base passed in here shrinks them. Other
        /// taxes keep the fixed base stored on the assignment. Rates are copied as they are; no tax
        /// amount is computed in this method.
        /// </summary>
        private List<ImpuestoDetailInfo> CalcularImpuestos(decimal precioBase, List<ImpuestoAsignacionZonaInfo> impuestos)
        {
            List<ImpuestoDetailInfo> RetImpuestos = new List<ImpuestoDetailInfo>();
            impuestos.ForEach(i =>
            {
                ImpuestoDetailInfo Impuesto = new ImpuestoDetailInfo();
                Impuesto.IdImpuesto = i.IdImpuesto;
                Impuesto.Impuesto = i.Impuesto;
                Impuesto.TipoFactor = i.Impuesto.Factor;
                Impuesto.TipoAplicacion = i.TipoAplicacion;
                Impuesto.TasaOCuota = i.TasaOCuota;
                Impuesto.Base = i.Base;
                if (i.Impuesto.Factor == "T")
                {
                    Impuesto.Base = precioBase;
                }
                else
                {
                    Impuesto.Base = i.Base;
                }
                RetImpuestos.Add(Impuesto);
            });
            return RetImpuestos;
        }

        /// <summary>
        /// Returns 1 without a query when both currencies match. Otherwise it returns the selling
        /// rate (PrecioVenta) that DivisaService finds for the pair and company.
        /// </summary>
        private decimal GetTipoCambio(int idDivisaOrigen, int idDivisaDestino, int idEmpresa)
        {
            if (idDivisaDestino == idDivisaOrigen)
            {
                return 1;
            }
            else
            {
                DivisaService DivisaService = new DivisaService(this.SessionID, base.Connection, base.Transaction);
                TipoCambioInfo Tipocambio = DivisaService.LoadTipoCambio(idDivisaOrigen, idDivisaDestino, idEmpresa);
                return Tipocambio.PrecioVenta;
            }
        }

		#region CalculoPrecios

        /// <summary>
        /// Prices a service from an explicit price list and discount group for one company and
        /// sales zone. The steps are: gross price, optional free-price override, currency and
        /// exchange rate, base, discounts and taxes in policy order, then the rounded net. Any
        /// failure comes out as a BusinessException naming the service.
        /// </summary>
        public PrecioInfo CalcularPrecio(int idServicio, int idListaPrecios, int idGrupoDescuentos, int idEmpresa, int idZonaVenta, decimal precioBruto = 0)
        {
            PrecioInfo Precio = new PrecioInfo();
            try
            {
                // The sales company supplies TipoPrecio and PoliticaDescuentos, and the accounting
                // company of the same id supplies the currency the exchange rate converts into.
                EmpresaService EmpresaService = new EmpresaService(SessionID, base.Connection, base.Transaction);
                EmpresaInfo Empresa = EmpresaService.GetDetailFromCache(idEmpresa);

                Miratix.Business.Contabilidad.EmpresaService Divisa = new Miratix.Business.Contabilidad.EmpresaService(SessionID, base.Connection, base.Transaction);
                Miratix.Business.Contabilidad.EmpresaInfo _empresa = Divisa.GetDetailFromCache(idEmpresa);

                // The service is read through its own ServicioService instance on the same
                // connection and transaction. Its tax list is then cut to the requested zone, so
                // every later tax step only sees that zone's assignments.
                ServicioService ServicioService = new ServicioService(SessionID, base.Connection, base.Transaction);
                ServicioInfo Servicio = ServicioService.GetDetailFromCache(idServicio);
                Servicio.Impuestos = Servicio.Impuestos.Where(item => item.IdZonaVenta == idZonaVenta).ToList();

                PrecioBrutoInfo _precioBruto = LoadPrecio(idEmpresa, idServicio, idListaPrecios, Empresa.TipoPrecio);
                // A caller's price replaces the list price only for a free-price (Libre) service
                // and only when it is above zero. The default 0 always keeps the list amount.
                if (Servicio.Libre && precioBruto > 0)
                {
                    _precioBruto.Importe = precioBruto;
                }
                Precio.Divisa = _precioBruto.Divisa;
                // The rate from the price currency to the company currency is stored on the
                // result; no amount in this method is multiplied by it, so all figures stay in the
                // price currency.
                Precio.TipoCambio = GetTipoCambio(Precio.Divisa.Identity, _empresa.IdDivisa, idEmpresa);

                // When the price already includes tax, the taxes are backed out to get the base;
                // otherwise the gross amount is the base itself.
                if (Servicio.ImpuestoIncluido)
                {
                    Precio.PrecioBase = CalcularPrecioBase(_precioBruto.Importe, Precio.Divisa, Servicio.Impuestos);
                }
                else
                {
                    Precio.PrecioBase = _precioBruto.Importe;
                }
                
                #region Descuentos
                // Policy "A" discounts the base first and then computes taxes on the discounted
                // base. Any other policy computes taxes on the full base and takes discounts from
                // base plus transferred minus retained taxes, e.g. base 100 with 16 transferred
                // gives a discount base of 116. Moving either pair of lines changes which totals
                // each step sees.
                if (Empresa.PoliticaDescuentos == "A")
                {
                    // Discounts are loaded only for a positive group id. Otherwise Descuentos
                    // keeps the value PrecioInfo starts with, and TotalDescuentos comes from that.
                    if(idGrupoDescuentos > 0) Precio.Descuentos = LoadDescuentos(idServicio, idGrupoDescuentos, Precio.PrecioBase);
                    Precio.Impuestos = CalcularImpuestos(Precio.PrecioBase - Precio.TotalDescuentos, Servicio.Impuestos);
                }
                else
                {
                    Precio.Impuestos = CalcularImpuestos(Precio.PrecioBase, Servicio.Impuestos);
                    if (idGrupoDescuentos > 0) Precio.Descuentos = LoadDescuentos(idServicio, idGrupoDescuentos, Precio.PrecioBase + Precio.TotalImpuestosTrasladados - Precio.TotalImpuestosRetenidos);
                }
                #endregion
                // Net = base + transferred taxes − retained taxes − discounts, rounded to the
                // price currency's decimals, halves away from zero.
                Precio.PrecioNeto = decimal.Round(Precio.PrecioBase + Precio.TotalImpuestosTrasladados - Precio.TotalImpuestosRetenidos - Precio.TotalDescuentos, Precio.Divisa.Decimales, MidpointRounding.AwayFromZero);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al calcular el precio del artículo: " + idServicio.ToString(), ex);
            }
            return Precio;
        }

        /// <summary>
        /// Client variant of CalcularPrecio. The price list comes from the client through
        /// LoadPrecioCliente and the discount group through LoadDescuentosCliente. The override,
        /// exchange-rate, policy-order and rounding steps match the other overload.
        /// </summary>
        public PrecioInfo CalcularPrecio(int idServicio, int idCliente, int idEmpresa, int idZonaVenta, decimal precioBruto = 0)
        {
            PrecioInfo Precio = new PrecioInfo();
            try
            {
                EmpresaService EmpresaService = new EmpresaService(SessionID, base.Connection, base.Transaction);
                EmpresaInfo Empresa = EmpresaService.GetDetailFromCache(idEmpresa);
                Miratix.Business.Contabilidad.EmpresaService Divisa = new Miratix.Business.Contabilidad.EmpresaService(SessionID, base.Connection, base.Transaction);
                Miratix.Business.Contabilidad.EmpresaInfo _empresa = Divisa.GetDetailFromCache(idEmpresa);
                ServicioService ServicioService = new ServicioService(SessionID, base.Connection, base.Transaction);
                ServicioInfo Servicio = ServicioService.GetDetailFromCache(idServicio);
                Servicio.Impuestos = Servicio.Impuestos.Where(item => item.IdZonaVenta == idZonaVenta).ToList();

                PrecioBrutoInfo _precioBruto = LoadPrecioCliente(idEmpresa, idServicio, idCliente, Empresa.TipoPrecio);
                if (Servicio.Libre && precioBruto > 0)
                {
                    _precioBruto.Importe = precioBruto;
                }
                Precio.Divisa = _precioBruto.Divisa;
                Precio.TipoCambio = GetTipoCambio(Precio.Divisa.Identity, _empresa.IdDivisa, idEmpresa);
                if (Servicio.ImpuestoIncluido)
                {
                    Precio.PrecioBase = CalcularPrecioBase(_precioBruto.Importe, Precio.Divisa, Servicio.Impuestos);
                }
                else
                {
                    Precio.PrecioBase = _precioBruto.Importe;
                }
                #region Descuentos
                if (Empresa.PoliticaDescuentos == "A")
                {
                    // No group-id check here, since the group is resolved from the client; when
                    // none is found, LoadDescuentosCliente returns a DescuentosInfo with its
                    // initial values.
                    Precio.Descuentos = LoadDescuentosCliente(idServicio, idCliente, Precio.PrecioBase);
                    Precio.Impuestos = CalcularImpuestos(Precio.PrecioBase - Precio.TotalDescuentos, Servicio.Impuestos);
                }
                else
                {
                    Precio.Impuestos = CalcularImpuestos(Precio.PrecioBase, Servicio.Impuestos);
                    Precio.Descuentos = LoadDescuentosCliente(idServicio, idCliente, Precio.PrecioBase + Precio.TotalImpuestosTrasladados - Precio.TotalImpuestosRetenidos);
                }
                #endregion
                Precio.PrecioNeto = decimal.Round(Precio.PrecioBase + Precio.TotalImpuestosTrasladados - Precio.TotalImpuestosRetenidos - Precio.TotalDescuentos, Precio.Divisa.Decimales, MidpointRounding.AwayFromZero);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al calcular el precio del artículo: " + idServicio.ToString(), ex);
            }
            return Precio;
        }
		#endregion

		#region Constructor
		/// <summary>
		/// Binds the base catalog to "Sales"/"Servicios" for the session and keeps the connection
		/// and transaction that every function and procedure in this class is built with.
		/// </summary>
		public ServicioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction): base("Sales", "Servicios", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}

        /// <summary>
        /// No transaction: the commands built here receive null as their transaction.
        /// </summary>
        public ServicioService(Guid sessionID, IDbConnection connection): this(sessionID, connection, null) { }

        public ServicioService(Guid sessionID): this(sessionID, null) { }

        /// <summary>
        /// Uses Guid.Empty as the session with no connection or transaction.
        /// </summary>
        internal ServicioService(): this(Guid.Empty) { }

        /// <summary>
        /// Fills a service from the row the base GetDetail leaves in ItemInfo. The direct casts
        /// mean a DBNull in any of these columns throws. The tax assignments are loaded before
        /// CalcularPrecio can use them. The fiscal category is looked up only for a positive id;
        /// otherwise CategoriaFiscal is left as it was.
        /// </summary>
        public override void GetDetail(int idServicio, ServicioInfo servicio, bool checkStatus)
        {
            base.GetDetail(idServicio, servicio, checkStatus);
            servicio.Nombre = ItemInfo["Nombre"].ToString();
            servicio.IdEstructuraComercial = (int)ItemInfo["IdEstCom"];
            servicio.IdFlujo = (int)ItemInfo["IdFlujo"];
            servicio.IdCuenta = (int)ItemInfo["IdCuenta"];
            servicio.ImpuestoIncluido = (bool)ItemInfo["ImpuestoIncluido"];
            servicio.Libre = (bool)ItemInfo["Libre"];
            LoadImpuestos(idServicio, servicio);
            servicio.IdCategoriaFiscal = (int)ItemInfo["IdCategoriaFiscal"];
            servicio.IdUnidadMedida = (int)ItemInfo["IdUnidadMedida"];

            CategoriaArticulosService CategoriaService = new CategoriaArticulosService(SessionID, base.Connection, base.Transaction);
            if (servicio.IdCategoriaFiscal > 0) servicio.CategoriaFiscal = CategoriaService.GetDetailFromCache(servicio.IdCategoriaFiscal);
        }

        /// <summary>
        /// The service-specific columns are added to SPUpdate before base.Update runs. The taxes
        /// are saved against the identity of the returned service and then reloaded into it, so the
        /// caller gets the stored tax rows rather than the edited list.
        /// </summary>
        public override ServicioInfo Update(ServicioInfo servicio)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = servicio.Nombre;
            SPUpdate.Parameters.Add("@IdEstCom", DbType.Int32).Value = servicio.IdEstructuraComercial;
            SPUpdate.Parameters.Add("@IdFlujo", DbType.Int32).Value = servicio.IdFlujo;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = servicio.IdCuenta;
            SPUpdate.Parameters.Add("@ImpuestoIncluido", DbType.Boolean).Value = servicio.ImpuestoIncluido;
            SPUpdate.Parameters.Add("@IdCategoriaFiscal", DbType.Int32).Value = servicio.IdCategoriaFiscal;
            SPUpdate.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = servicio.IdUnidadMedida;
            SPUpdate.Parameters.Add("@Libre", DbType.Boolean).Value = servicio.Libre;
            ServicioInfo CurrentServicio = base.Update(servicio);
            UpdateImpuestos(CurrentServicio.Identity, servicio);
            LoadImpuestos(CurrentServicio.Identity, CurrentServicio);
            return CurrentServicio;
        }

        /// <summary>
        /// Adds no checks beyond the base validation.
        /// </summary>
        protected override bool ValidateInfo(ServicioInfo servicio)
        {
            return base.ValidateInfo(servicio);
        }

        public override ServicioInfo Create()
        {
            return new ServicioInfo();
        }

        /// <summary>
        /// Reads the service's tax assignments from fxServicioImpuestos and maps each row to an
        /// ImpuestoAsignacionZonaInfo. Each item then gets its tax definition from cache; the
        /// pricing code reads Impuesto.Factor from it, so an assignment without it cannot be
        /// priced. Any failure is wrapped with the service id.
        /// </summary>
        private void LoadImpuestos(int idServicio, ServicioInfo servicio)
        {
            try
            {
                FunctionSQL FImpuestos = new FunctionSQL("Sales", "fxServicioImpuestos", Connection, Transaction);
                FImpuestos.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;                
                DataTable Impuestos = FImpuestos.GetTable();
                servicio.Impuestos = DataTableUtils.ToList<ImpuestoAsignacionZonaInfo>(Impuestos);
                servicio.Impuestos.ForEach(i =>
                {
                    ImpuestoService ImpuestoService = new ImpuestoService(base.SessionID, base.Connection, base.Transaction);
                    i.Impuesto = ImpuestoService.GetDetailFromCache(i.IdImpuesto);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los impuestos del servicio: " + idServicio.ToString(), ex);
            }
        }

        /// <summary>
        /// Saves the edited tax list by each item's State. Items marked "DELETED" with a positive
        /// tax id are removed by service, zone, tax and application type; "ADDED" and "MODIFIED"
        /// items go through ServicioImpuestoUPD. Items in any other state are not written.
        /// Deletions run before the inserts and updates.
        /// </summary>
        private void UpdateImpuestos(int idServicio, ServicioInfo servicio)
        {
            try
            {
                servicio.Impuestos.FindAll(i => i.State == "DELETED" && i.IdImpuesto > 0).ForEach(i =>
                {
                    StoredProcedure SP = new StoredProcedure("Sales", "ServicioImpuestoDEL", Connection, Transaction);
                    SP.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;
                    SP.Parameters.Add("@IdZonaVenta", DbType.Int32).Value = i.IdZonaVenta;
                    SP.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.IdImpuesto;
                    SP.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
                    SP.Execute();
                });
                // Base, rate, calculation type and calculation order are written for both new and
                // changed rows; there is no separate insert call.
                servicio.Impuestos.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED").ForEach(i =>
                {
                    StoredProcedure SP = new StoredProcedure("Sales", "ServicioImpuestoUPD", Connection, Transaction);
                    SP.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;
                    SP.Parameters.Add("@IdZonaVenta", DbType.Int32).Value = i.IdZonaVenta;
                    SP.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.IdImpuesto;
                    SP.Parameters.Add("@Base", DbType.Decimal).Value = i.Base;
                    SP.Parameters.Add("@TasaOCuota", DbType.Decimal).Value = i.TasaOCuota;
                    SP.Parameters.Add("@TipoCalculo", DbType.String).Value = i.TipoCalculo;
                    SP.Parameters.Add("@OrdenCalculo", DbType.Int32).Value = i.OrdenCalculo;
                    SP.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
                    SP.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los impuestos del servicio: " + idServicio.ToString(), ex);
            }
        }
		#endregion
	}
}
