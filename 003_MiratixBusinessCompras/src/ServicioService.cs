/*
 * Catalog service for purchasable services in the Purchasing schema. It loads and saves a service
 * record together with its tax assignments, and searches services by supplier through
 * SearchManager. It also prices a service for a supplier. CalcularCosto loads the supplier's gross
 * cost and discounts, then picks the exchange rate into the company currency. It applies the
 * discounts before building the tax details and rounds the net cost to the currency's decimals.
 * Every helper reuses this instance's Connection and Transaction, so all queries issued during one
 * call share the caller's transaction.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Search;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Business.Inventario;
using Miratix.Business.Contabilidad;
using Miratix.Business.Tesoreria;
using System.Linq;
using System.Collections.Generic;

namespace Miratix.Business.Compras
{
    public class ServicioService: CatalogService<ServicioInfo>
    {
        /// <summary>Esquema del catálogo ("Purchasing").</summary>
        protected string Schema { get { return _CatalogSchema; } }
        /// <summary>
        /// Replaces servicio.Impuestos with the rows of fxServiciosImpuestos. It then fills each
        /// entry's Impuesto from ImpuestoService's cache. CalcularCostoBase and CalcularImpuestos
        /// read i.Impuesto.Factor, so entries loaded without this step cannot be priced.
        /// </summary>
        private void LoadImpuestos(int idServicio, ServicioInfo servicio)
        {
            try
            {
                FunctionSQL Fn = new FunctionSQL(Schema, "fxServiciosImpuestos", Connection, Transaction);

                Fn.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;

                DataTable dtDetalle = Fn.GetTable();

                servicio.Impuestos = DataTableUtils.ToList<ImpuestoAsignacionInfo>(dtDetalle);
                servicio.Impuestos.ForEach(i =>
                {
                    ImpuestoService service = new ImpuestoService(this.SessionID, Connection, Transaction);
                    i.Impuesto = service.GetDetailFromCache(i.IdImpuesto);
                });
            }
            catch (Exception ex)
            {
                // Any failure, including a cache miss inside the loop, is wrapped with the service
                // id so the caller sees which service failed.
                throw new BusinessException("Error al cargar los impuestos del servicio: " + idServicio.ToString(), ex);
            }
        }

        /// <summary>
        /// Persists only changed tax assignments. Entries in any other state, such as unchanged
        /// ones, are skipped, and deletions are executed before the inserts and updates.
        /// </summary>
        private void UpdateImpuestos(int idServicio, ServicioInfo servicio)
        {
            try
            {
                // Only DELETED entries with a positive IdImpuesto are removed. The delete is keyed
                // by service, tax and TipoAplicacion, so the same tax under another TipoAplicacion
                // is left in place.
                servicio.Impuestos
                    .FindAll(i => i.State == ChangeState.DELETED && i.IdImpuesto > 0)
                    .ForEach(i =>
                    {
                        StoredProcedure SPDelete = new StoredProcedure(Schema, "ServicioImpuestoDEL", Connection, Transaction);

                        SPDelete.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;
                        SPDelete.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.IdImpuesto;
                        SPDelete.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;

                        SPDelete.Execute();
                    });

                // ADDED and MODIFIED entries both go to the same UPD procedure, which receives
                // every calculation field of the assignment.
                servicio.Impuestos
                    .FindAll(i => i.State == ChangeState.ADDED || i.State == ChangeState.MODIFIED)
                    .ForEach(i =>
                    {
                        StoredProcedure SPUpdate = new StoredProcedure(Schema, "ServicioImpuestoUPD", Connection, Transaction);

                        SPUpdate.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;
                        SPUpdate.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.IdImpuesto;
                        SPUpdate.Parameters.Add("@Base", DbType.Decimal).Value = i.Base;
                        SPUpdate.Parameters.Add("@TasaOCuota", DbType.Decimal).Value = i.TasaOCuota;
                        SPUpdate.Parameters.Add("@TipoCalculo", DbType.String).Value = i.TipoCalculo;
                        SPUpdate.Parameters.Add("@OrdenCalculo", DbType.Int32).Value = i.OrdenCalculo;
                        SPUpdate.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;

                        SPUpdate.Execute();
                    });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los impuestos del servicio: " + idServicio.ToString(), ex);
            }
        }

        #region Servicios por Proveedor

        public int GetTotalRecordsServiciosProveedor(int idProveedor, int idBranch, SearchConditionCollection conditions)
        {
            SearchManager.SearchParameterCollection spc = new SearchManager.SearchParameterCollection();
            spc.Add("@IdProveedor", DbType.Int32).Value = idProveedor;

            SearchManager sm = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            sm.UseLocalCache = false;
            return sm.GetTotalRecords(this.Schema + ".fxServiciosByProveedor", spc, idBranch, conditions);
        }

        /// <summary>
        /// Page count comes from SearchManager for the same function, parameter and conditions as
        /// the total above.
        /// </summary>
        public int GetNumberOfPagesServiciosProveedor(int idProveedor, int idBranch, SearchConditionCollection conditions)
        {
            SearchManager.SearchParameterCollection spc = new SearchManager.SearchParameterCollection();
            spc.Add("@IdProveedor", DbType.Int32).Value = idProveedor;

            SearchManager sm = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            sm.UseLocalCache = false;
            return sm.GetNumberOfPages(this.Schema + ".fxServiciosByProveedor", spc, idBranch, conditions);
        }

        /// <summary>
        /// Returns one page of rows. page and pageSize are passed unchanged to SearchManager.
        /// </summary>
        public DataTable SearchServiciosProveedor(int idProveedor, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchManager.SearchParameterCollection spc = new SearchManager.SearchParameterCollection();
            spc.Add("@IdProveedor", DbType.Int32).Value = idProveedor;

            SearchManager sm = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            sm.UseLocalCache = false;
            return sm.Search(this.Schema + ".fxServiciosByProveedor", spc, idBranch, conditions, sortOrder, page, pageSize);
        }

        #endregion

        #region Costo Servicios

        /// <summary>
        /// Prices a service for one supplier in the supplier's currency, with the exchange rate
        /// into the company currency stored alongside. A costoBruto above zero replaces the
        /// supplier's cost, while zero or a negative value keeps it. Example with no override:
        /// Importe 100 with 10% and 5% discounts gives Descuento1 10 and Descuento2 4.5. The taxes
        /// are then built on 85.5. CostoNeto is 85.5 plus transferred taxes, minus withheld taxes,
        /// rounded to Divisa.Decimales.
        /// </summary>
        public CostoInfo CalcularCosto(int idServicio, int idProveedor, int idEmpresa, decimal costoBruto = 0)
        {
            CostoInfo costo = new CostoInfo();
            try
            {
                Contabilidad.EmpresaService empService = new Contabilidad.EmpresaService(this.SessionID, Connection, Transaction);
                Contabilidad.EmpresaInfo empresa = empService.GetDetailFromCache(idEmpresa);

                ServicioService servService = new ServicioService(this.SessionID, Connection, Transaction);
                ServicioInfo servicio = servService.GetDetailFromCache(idServicio);
                
                // The supplier's cost row provides the amount, the currency and up to five
                // discount percentages. If the supplier has none, the company currency is used
                // instead.
                CostoBrutoInfo costoBruto2 = LoadCostoProveedor(idEmpresa, idServicio, idProveedor);

                if (costoBruto > 0) //Si se mandó un valor, se asigna
                {
                    costoBruto2.Importe = costoBruto;
                }

                costo.Divisa = costoBruto2.Divisa;
                // The rate goes from the supplier's currency to the company's currency and is 1
                // when both are the same.
                costo.TipoCambio = GetTipoCambio(costo.Divisa.Identity, empresa.IdDivisa, idEmpresa);

                // With the flag false, the supplier amount is taken as the base cost directly and
                // is not treated as a tax-inclusive price to be reduced.
                bool calculaImpuestos = false;
                if (calculaImpuestos)
                {
                    costo.CostoBase = CalcularCostoBase(costoBruto2.Importe, costo.Divisa, servicio.Impuestos);
                }
                else
                {
                    costo.CostoBase = costoBruto2.Importe;
                }

                // Policy 1 takes discounts from the base first and builds taxes on the discounted
                // base. Any other value builds taxes on the full base and discounts the base plus
                // net taxes.
                int politicaAplicacionDeDescuentos = 1;
                if (politicaAplicacionDeDescuentos == 1)
                {
                    costo.Descuentos = LoadDescuentosProveedor(idServicio, idProveedor, costo.CostoBase, costoBruto2.Descuentos);
                    costo.Impuestos = CalcularImpuestos(costo.CostoBase - costo.TotalDescuentos, servicio.Impuestos);
                }
                else
                {
                    costo.Impuestos = CalcularImpuestos(costo.CostoBase, servicio.Impuestos);
                    costo.Descuentos = LoadDescuentosProveedor(idServicio, idProveedor, costo.CostoBase + costo.TotalImpuestosTrasladados - costo.TotalImpuestosRetenidos, costoBruto2.Descuentos);
                }

                // Rounded away from zero to the currency's decimal count. For example, 85.555 with
                // 2 decimals becomes 85.56.
                costo.CostoNeto = Decimal.Round(costo.CostoBase + costo.TotalImpuestosTrasladados - costo.TotalImpuestosRetenidos - costo.TotalDescuentos, costo.Divisa.Decimales, MidpointRounding.AwayFromZero);
                
                return costo;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al calcular el costo del servicio: " + idServicio.ToString(), ex);
            }
        }

        /// <summary>
        /// Reads the first row of fxProveedorCostoServicio for the supplier and service; further
        /// rows are ignored. The direct casts expect non-null Costo, IdDivisa and discount columns,
        /// and a failed cast surfaces as the BusinessException below. With no row, only the
        /// currency is set, taken from the company.
        /// </summary>
        public CostoBrutoInfo LoadCostoProveedor(int idEmpresa, int idServicio, int idProveedor)
        {
            CostoBrutoInfo costoBruto = new CostoBrutoInfo();  
            DataTable myTable = new DataTable();

            try
            {
                DivisaService divisaService = new DivisaService(SessionID, Connection, Transaction);

                FunctionSQL fn = new FunctionSQL(Schema, "fxProveedorCostoServicio", Connection, Transaction);
                fn.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
                fn.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;

                myTable = fn.GetTable();
                if (myTable.Rows.Count > 0)
                {
                    DataRow row = myTable.Rows[0];
                    costoBruto.Importe = (decimal)row["Costo"];

                    int idDivisa = (int)row["IdDivisa"];
                    costoBruto.Divisa = divisaService.GetDetailFromCache(idDivisa);

                    costoBruto.Descuentos.PorcentajeDescuento1 = (decimal)row["PorcDescuento1"];
                    costoBruto.Descuentos.PorcentajeDescuento2 = (decimal)row["PorcDescuento2"];
                    costoBruto.Descuentos.PorcentajeDescuento3 = (decimal)row["PorcDescuento3"];
                    costoBruto.Descuentos.PorcentajeDescuento4 = (decimal)row["PorcDescuento4"];
                    costoBruto.Descuentos.PorcentajeDescuento5 = (decimal)row["PorcDescuento5"];
                }
                else
                {
                    costoBruto.Divisa = divisaService.GetDetailByEmpresa(idEmpresa);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el costo del servicio: " + idServicio.ToString(), ex);
            }

            return costoBruto;
        }

        /// <summary>
        /// Returns 1 when both currencies match. Otherwise it loads the rate for the pair and picks
        /// the price that the company's TipoCambio setting names: "O" selects PrecioOtro, "C"
        /// selects PrecioCompra, and any other value selects PrecioVenta.
        /// </summary>
        private decimal GetTipoCambio(int idDivisaOrigen, int idDivisaDestino, int idEmpresa)
        {
            if (idDivisaDestino == idDivisaOrigen)
            {
                return 1;
            }
            else
            {
                DivisaService divisaService = new DivisaService(SessionID, Connection, Transaction);

                TipoCambioInfo tipoCambio = divisaService.LoadTipoCambio(idDivisaOrigen, idDivisaDestino, idEmpresa);
                Contabilidad.EmpresaService empService = new Contabilidad.EmpresaService(SessionID, Connection, Transaction);
                
                Contabilidad.EmpresaInfo empresa = new Contabilidad.EmpresaInfo();
                empresa = empService.GetDetailFromCache(idEmpresa);
                
                if (empresa.TipoCambio == "O")
                    return tipoCambio.PrecioOtro;
                else if (empresa.TipoCambio == "C")
                    return tipoCambio.PrecioCompra;
                else
                    return tipoCambio.PrecioVenta;
            }
        }

        /// <summary>
        /// Backs a base price out of a tax-inclusive amount. Rate-factor taxes ("T") scale the
        /// base, and quota-factor taxes ("C") add TasaOCuota times Base as fixed amounts.
        /// Transferred taxes ("T" application) increase the price and withheld taxes ("R") decrease
        /// it. Example: 116 with one transferred 0.16 rate gives 116 / 1.16 = 100. Adding a 0.10
        /// withholding gives 116 / 1.06 ≈ 109.43 at two decimals.
        /// </summary>
        private decimal CalcularCostoBase(decimal CostoNeto, DivisaInfo divisa, List<ImpuestoAsignacionInfo> impuestos)
        {
            decimal sumaFactorT = impuestos
                .Where(i => i.TipoAplicacion == "T" && i.Impuesto.Factor == "T")
                .Sum(i => i.TasaOCuota);

            decimal sumaFactorC = impuestos
                .Where(i => i.TipoAplicacion == "T" && i.Impuesto.Factor == "C")
                .Sum(i => i.TasaOCuota * i.Base);

            decimal sumaRetFactorT = impuestos
                .Where(i => i.TipoAplicacion == "R" && i.Impuesto.Factor == "T")
                .Sum(i => i.TasaOCuota);

            decimal sumaRetFactorC = impuestos
                .Where(i => i.TipoAplicacion == "R" && i.Impuesto.Factor == "C")
                .Sum(i => i.TasaOCuota * i.Base);

            // The divisor is 1 + transferred rates − withheld rates. If those rates cancel to -1
            // the divisor is zero and the division throws.
            decimal precioBase = (CostoNeto - sumaFactorC + sumaRetFactorC) / (1 + (sumaFactorT - sumaRetFactorT));

            return Decimal.Round(precioBase, divisa.Decimales, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Applies the five percentages in cascade, each to what remains after the earlier
        /// discounts, and stores the amounts in the same DescuentosInfo it returns. The percentages
        /// are multiplied directly, so 0.10 takes 10%. Example: base 200 with 0.10 and 0.05 gives
        /// 20, then 0.05 × 180 = 9. Discounts three to five are zero when their percentages are
        /// zero.
        /// </summary>
        public DescuentosInfo LoadDescuentosProveedor(int idServicio, int idProveedor, decimal CostoBase, DescuentosInfo Descuentos)
        {
            try
            {
                Descuentos.Descuento1 = Descuentos.PorcentajeDescuento1 * CostoBase;
                Descuentos.Descuento2 = Descuentos.PorcentajeDescuento2 * (CostoBase - Descuentos.Descuento1);
                Descuentos.Descuento3 = Descuentos.PorcentajeDescuento3 * (CostoBase - Descuentos.Descuento1 - Descuentos.Descuento2);
                Descuentos.Descuento4 = Descuentos.PorcentajeDescuento4 * (CostoBase - Descuentos.Descuento1 - Descuentos.Descuento2 - Descuentos.Descuento3);
                Descuentos.Descuento5 = Descuentos.PorcentajeDescuento5 * (CostoBase - Descuentos.Descuento1 - Descuentos.Descuento2 - Descuentos.Descuento3 - Descuentos.Descuento4);

                return Descuentos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los descuentos del serivicio.", ex);
            }
        }

        /// <summary>
        /// Builds one detail entry per assigned tax, copying its identity, factor, application type
        /// and rate. No tax amount is set here.
        /// </summary>
        private List<ImpuestoDetailInfo> CalcularImpuestos(decimal precioBase, List<ImpuestoAsignacionInfo> impuestos)
        {
            List<ImpuestoDetailInfo> RetImpuestos = new List<ImpuestoDetailInfo>();

            impuestos.ForEach(i =>
            {
                ImpuestoDetailInfo impuesto = new ImpuestoDetailInfo();

                impuesto.IdImpuesto = i.IdImpuesto;
                impuesto.Impuesto = i.Impuesto;
                impuesto.TipoFactor = i.Impuesto.Factor;
                impuesto.TipoAplicacion = i.TipoAplicacion;
                impuesto.TasaOCuota = i.TasaOCuota;
                impuesto.Base = i.Base;

                // Rate-factor taxes take the computed base price as their base. Quota-factor taxes
                // keep the base from the assignment, because they are charged per unit of that
                // base.
                if (i.Impuesto.Factor == "T")
                {
                    impuesto.Base = precioBase;
                }
                else
                {
                    impuesto.Base = i.Base;
                }
                RetImpuestos.Add(impuesto);
            });

            return RetImpuestos;
        }
        #endregion

        #region Constructores

        /// <summary>
        /// All constructors chain here, binding the catalog to schema "Purchasing" and table
        /// "Servicios". The connection and transaction may be null when the shorter overloads are
        /// used.
        /// </summary>
        public ServicioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Purchasing", "Servicios", sessionID) 
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public ServicioService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public ServicioService(Guid sessionID) : this(sessionID, null) { }
        internal ServicioService() : this(Guid.Empty) { }

        #endregion
        /// <summary>
        /// The base loads the catalog row into ItemInfo, then the service-specific columns are
        /// copied by direct cast. Tax assignments are loaded last, so a service read here is ready
        /// for CalcularCosto.
        /// </summary>
        public override void GetDetail(int idServicio, ServicioInfo servicio, bool checkStatus)
        {
            base.GetDetail(idServicio, servicio, checkStatus);

            servicio.Nombre = ItemInfo["Nombre"].ToString();
            servicio.Libre = (bool)ItemInfo["Libre"];
            servicio.UltimoCosto = (decimal)ItemInfo["UltimoCosto"];
            servicio.IdCuenta = (int)ItemInfo["IdCuenta"];

            LoadImpuestos(idServicio, servicio);           
        }

        public override ServicioInfo Update(ServicioInfo servicio)
        {
            // These parameters are added to SPUpdate before base.Update runs, so the base save
            // receives them together with its own parameters.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = servicio.Nombre;
            SPUpdate.Parameters.Add("@Libre", DbType.Boolean).Value = servicio.Libre;
            SPUpdate.Parameters.Add("@UltimoCosto", DbType.Decimal).Value = servicio.UltimoCosto;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = servicio.IdCuenta;

            ServicioInfo result = base.Update(servicio);

            // Uses result.Identity so that a newly created service's taxes are saved under the id
            // assigned by the save. The tax list comes from the input object. The saved
            // assignments are then reloaded into the returned object.
            UpdateImpuestos(result.Identity, servicio);
            LoadImpuestos(result.Identity, result);
            
            return result;
        }

        protected override bool ValidateInfo(ServicioInfo servicio)
        {
            return base.ValidateInfo(servicio);
        }

        public override ServicioInfo Create()
        {
            return new ServicioInfo();
        }


        #region refTrueWeb.Fac

        /// <summary>
        /// Loads tax assignments from fxServiciosImpuestosLST and resolves each Impuesto from the
        /// cache, as LoadImpuestos does with a different function.
        /// </summary>
        private void LoadServiciosImpuestos(int IdServicio, ServicioInfo Servicio)
        {
            DataTable dt = new DataTable();

            try
            {
                FunctionSQL fn = new FunctionSQL(Schema, "fxServiciosImpuestosLST", Connection, Transaction);
                fn.Parameters.Add("@IdServicio", DbType.Int32).Value = IdServicio;

                dt = fn.GetTable();
                Servicio.Impuestos = DataTableUtils.ToList<ImpuestoAsignacionInfo>(dt);

                Servicio.Impuestos.ForEach(i =>
                {
                    ImpuestoService Service = new ImpuestoService(this.SessionID, Connection, Transaction);
                    i.Impuesto = Service.GetDetailFromCache(i.IdImpuesto);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los impuestos del servicio.", ex);
            }
        }
        /// <summary>
        /// Saves tax assignments through the ServiciosImpuestos procedures, deletions first. Here
        /// deletion is filtered on ID rather than IdImpuesto and is keyed only by service and tax.
        /// The update sends only OrdenCalculo and TipoCalculo. The error message carries the
        /// service's Nombre instead of its id.
        /// </summary>
        public void UpdateServicioImpuestos(int IdServicio, ServicioInfo Servicio)
        {
            try
            {
                Servicio.Impuestos
                    .FindAll(i => i.State == ChangeState.DELETED && i.ID > 0)
                    .ForEach(i =>
                    {
                        StoredProcedure spDelete = new StoredProcedure(Schema, "ServiciosImpuestosDEL", Connection, Transaction);
                        spDelete.Parameters.Add("@IdServicio", DbType.Int32).Value = IdServicio;
                        spDelete.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.IdImpuesto;

                        spDelete.Execute();
                    });

                Servicio.Impuestos
                    .FindAll(i => i.State == ChangeState.ADDED || i.State == ChangeState.MODIFIED)
                    .ForEach(i =>
                    {
                        StoredProcedure spUpdate = new StoredProcedure(Schema, "ServiciosImpuestosUPD", Connection, Transaction);
                        spUpdate.Parameters.Add("@IdServicio", DbType.Int32).Value = IdServicio;
                        spUpdate.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.IdImpuesto;
                        spUpdate.Parameters.Add("@OrdenCalculo", DbType.Int32).Value = i.OrdenCalculo;
                        spUpdate.Parameters.Add("@TipoCalculo", DbType.String).Value = i.TipoCalculo;

                        spUpdate.Execute();
                    });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los impuestos del servicio: " + Servicio.Nombre, ex);
            }
        }
        #endregion
    }
}
