/*
 * Persists and processes payments against vouchers ("vales") as documents with header, detail
 * lines and tax rows, all run on the connection and transaction the service was built with. Reads
 * go through base.GetDetail, then extra header columns, the linked voucher and per-line taxes are
 * attached. Saves send the header through SPUpdate and then a tax summary, and each detail line
 * with its own tax rows. Applying the "APPLY" activity creates and activates a sale for the sold
 * quantities, links it to the payment and updates the voucher balances. Cancelling that activity
 * deactivates the linked sale, if there is one, and reverses the balances.
 */
using Miratix.Data;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Business.Ventas;
using System;
using Miratix.Business.Inventario;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Business.Distribucion
{
    public class ValePagoService : DocumentService<ValePagoInfo, ValePagoDetail>
    {
        public List<ValePagoPendiente> Pendientes(DateTime FechaInicial, DateTime FechaFinal, string filtro, Int32 idSucursal)
        {
            List<ValePagoPendiente> valePendientes = new List<ValePagoPendiente>();

            try
            {
                FunctionSQL func = new FunctionSQL("Distribution", "fxValesPagoPendienteLST", Connection, Transaction);
                func.Parameters.Add("@FechaIni", DbType.DateTime).Value = FechaInicial.ToShortDateString();
                func.Parameters.Add("@FechaFin", DbType.DateTime).Value = FechaFinal.ToShortDateString();
                func.Parameters.Add("@FechaTipo", DbType.String).Value = filtro;
                func.Parameters.Add("@idSucursal", DbType.Int32).Value = idSucursal;


                DataTable table = func.GetTable();

                valePendientes = DataTableUtils.ToList<ValePagoPendiente>(table);


            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar vales pendientes de pago", ex);
            }

            return valePendientes;
        }

        #region "Impuestos Service Methods"

        /// <summary>
        /// Reads every tax row of the payment in one query, keyed by Identity and FechaSys, and
        /// then splits them among the lines. It must run after the details are loaded, because
        /// lines are matched by detail ID; GetDetail calls it after base.GetDetail for that reason.
        /// </summary>
        private void LoadImpuestosDetail(ValePagoInfo valePago)
        {
            try
            {
                FunctionSQL func = new FunctionSQL("Distribution", "fxValePagoImpuestosDetail", Connection, Transaction);
                func.Parameters.Add("@IdValePago", DbType.String).Value = valePago.Identity;
                func.Parameters.Add("@FechaSys", DbType.DateTime).Value = valePago.FechaSys;

                DataTable table = func.GetTable();

                List<ImpuestoDetailInfo> Impuestos = DataTableUtils.ToList<ImpuestoDetailInfo>(table);

                // A fresh ImpuestoService is built per row, and the tax definition comes from its
                // cache rather than from the table.
                Impuestos.ForEach(delegate(ImpuestoDetailInfo i)
                {
                    ImpuestoService ser = new ImpuestoService(SessionID, Connection, Transaction);
                    i.Impuesto = ser.GetDetailFromCache(i.IdImpuesto);
                });

                valePago.Details.ForEach(delegate(ValePagoDetail detail)
                {
                    detail.Impuestos = Impuestos.FindAll(delegate(ImpuestoDetailInfo i)
                    {
                        return i.IdDetail == detail.ID;
                    });
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el detalle de impuestos del Pago del Vale: " + valePago.Identity, ex);
            }
        }

        private void SaveImpuestos(ValePagoInfo document, List<ImpuestoResumenInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(delegate(ImpuestoResumenInfo i)
                {
                    StoredProcedure sp = new StoredProcedure("Distribution", "ValesPagosImpuestosUPD", Connection, Transaction);
                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    sp.Parameters.Add("@IdValePago", DbType.String).Value = document.Identity;
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    sp.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
                    sp.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el resumen de impuestos del Pago del Vale: " + document.Identity, ex);
            }
        }

        private void SaveImpuestosDetail(ValePagoInfo document, Int32 idValePagoDetail, List<ImpuestoDetailInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(delegate(ImpuestoDetailInfo i)
                {
                    StoredProcedure sp = new StoredProcedure("Distribution", "ValesPagosImpuestosDetUPD", Connection, Transaction);
                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    sp.Parameters.Add("@IdValePagoDet", DbType.Int32).Value = idValePagoDetail;
                    sp.Parameters.Add("@IdValePago", DbType.String).Value = document.Identity;
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    sp.Parameters.Add("@Base", DbType.Decimal).Value = i.Base;
                    sp.Parameters.Add("@TipoFactor", DbType.String).Value = i.TipoFactor;
                    sp.Parameters.Add("@TasaOCuota", DbType.String).Value = i.TasaOCuota;
                    sp.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
                    sp.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los impuestos de la partida del pago del vale. " + document.Identity, ex);
            }
        }
        #endregion

        /// <summary>
        /// Turns the sold quantities of a payment into a sale and links it back. Lines with
        /// CantidadVTA of zero or less are skipped; if none remain, no sale is saved or activated
        /// and the payment keeps its IdVenta unchanged.
        /// </summary>
        private void Venta(ValePagoInfo valePago)
        {

            //creando la venta
            VentaInfo venta = new VentaInfo();
            VentaService serVenta = new VentaService(SessionID, Connection, Transaction);

            venta.IdReferencia = valePago.Identity;
            // La venta es del cliente de venta del cliente de distribución del vale
            venta.IdCliente = valePago.Vale.Cliente.IdClienteVentas;
            venta.IdVendedor = 0;
            venta.IdTerminal = 0;
            venta.CondicionesPago = "E";
            venta.IdListaPrecio = 0;
            venta.Observaciones = "Venta por pago de vale";
            venta.OrdenCompra = "";
            venta.TotalCantidad = valePago.TotalCantidadVTA;
            venta.IdDivisa = valePago.IdDivisa;
            venta.TipoCambio = valePago.TipoCambio;
            venta.Flete = 0;
            venta.Comision = 0;

            //obteniendo el origen de la venta normal
            DocumentTypeService serTipoDocto = new DocumentTypeService(SessionID, Connection, Transaction);
            venta.IdOrigen = 2;

            MetaAlmacenService serMetaAlmacen = new MetaAlmacenService(SessionID, Connection, Transaction);
            // The warehouse is resolved for the payment's branch under the key "VALES".
            venta.IdAlmacen = serMetaAlmacen.Almacen(valePago.IdSucursal, "VALES");

            //Obtiene la unidad de negocio
            UnidadNegocioService serUnidades = new UnidadNegocioService(SessionID, Connection, Transaction);
            UnidadNegocioInfo infoUnidad = new UnidadNegocioInfo();
            List<UnidadNegocioItem> itemsUnidad = new List<UnidadNegocioItem>();

            itemsUnidad = serUnidades.LoadList(valePago.IdSucursal, Session.User.Identity);

            // Takes the first business unit the current user has in the branch; an empty list
            // makes this index throw ArgumentOutOfRangeException, which is not wrapped here.
            venta.IdUnidadNegocio = itemsUnidad[0].ID;

            venta.IdCaja = 0;

            //traemos información de la compañia para obtener los precios
            Ventas.SucursalService serSuc = new Ventas.SucursalService(SessionID, Connection, Transaction);
            Ventas.SucursalInfo infoSuc = new Ventas.SucursalInfo();
            // The branch record supplies the company and sales zone that CalcularPrecio needs for
            // each line.
            serSuc.GetDetail(valePago.IdSucursal, infoSuc, false);

            //Recorriendo los conceptos del vale
            foreach (ValePagoDetail item in valePago.Details)
            {
                if (item.CantidadVTA > 0)
                {
                    VentaArticuloDetail vta = new VentaArticuloDetail();

                    vta.Cantidad = item.CantidadVTA;
                    vta.CantidadDevolucion = 0;

                    ProductosService serProd = new ProductosService(SessionID, Connection, Transaction);
                    // Fills item.Producto in place, so the line must already hold a product
                    // object; MapDetails sets one for every line with IdProducto above zero.
                    serProd.GetDetail(item.IdProducto, item.Producto, false);

                    vta.Codigo = item.Producto.Articulo.Code;
                    vta.Descripcion = item.Producto.Articulo.Nombre;
                    vta.IdArticulo = item.Producto.IdArticulo;
                    vta.IdPromocion = 0;
                    vta.IdUnidadMedida = item.Producto.Articulo.IdUnidadMedida;

                    ArticuloService serArticulo = new ArticuloService(SessionID, Connection, Transaction);
                    PrecioInfo precio = new PrecioInfo();

                    // Price, discounts and taxes are recalculated for the sale customer and are
                    // not copied from the payment line's own PrecioUnitario or Descuentos.
                    precio = serArticulo.CalcularPrecio(vta.IdArticulo, venta.IdCliente, infoSuc.IdCompany, infoSuc.IdZonaVenta);

                    vta.Descuentos = precio.Descuentos;
                    vta.Impuestos = precio.Impuestos;
                    vta.PrecioUnitario = precio.PrecioBase;

                    venta.Details.Add(vta);
                }
            }

            // Every line built above is flagged as modified before the sale is saved.
            foreach (VentaArticuloDetail item in venta.Details)
            {
                item.SetModified();
            }

            // Order matters: Update returns the stored sale with its Identity, that Identity is
            // activated, and only then is it written onto the payment through SetVenta.
            if (venta.Details.Count() > 0)
            {
                VentaInfo NV = new VentaInfo();
                NV = serVenta.Update(venta);
                serVenta.Activate(NV.Identity);
                SetVenta(valePago.Identity, NV.Identity);
            }

        }

        /// <summary>
        /// Records on the payment row which sale was created for it; CancelActivity later reads
        /// document.IdVenta to find the sale to deactivate.
        /// </summary>
        private void SetVenta(String IdValePago, String IdVenta)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Distribution", "ValesPagosSetVenta", Connection, Transaction);
                sp.Parameters.Add("@IdValePago", DbType.String).Value = IdValePago;
                sp.Parameters.Add("@IdVenta", DbType.String).Value = IdVenta;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error establecer el IdVenta en el pago del vale", ex);
            }
        }

        /// <summary>
        /// Runs the stored procedure that applies this payment to the voucher balances;
        /// AfectaSaldosValeCancelar is its counterpart on cancellation.
        /// </summary>
        private void AfectaSaldosVale(String IdValePago)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Distribution", "ValesPagosAfectaSaldo", Connection, Transaction);
                sp.Parameters.Add("@IdValePago", DbType.String).Value = IdValePago;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al afectar los saldos en el Vale", ex);
            }
        }

        private void AfectaSaldosValeCancelar(String IdValePago)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Distribution", "ValesPagosAfectaSaldoCNL", Connection, Transaction);
                sp.Parameters.Add("@IdValePago", DbType.String).Value = IdValePago;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al afectar los saldos en el Vale", ex);
            }
        }

        /// <summary>
        /// Rejects the document if any line's received plus sold quantity exceeds its balance.
        /// Example: CantidadSaldo 10, CantidadREC 3, CantidadVTA 8 gives 11 and throws; REC 3 with
        /// VTA 7 gives exactly 10 and passes. Lines that pass fall through to the base validation.
        /// </summary>
        protected override bool ValidateInfo(ValePagoInfo info)
        {
            foreach (ValePagoDetail dpe in info.Details)
            {
                if ((dpe.CantidadREC + dpe.CantidadVTA) > dpe.CantidadSaldo)
                {
                    throw new BusinessException("La cantidad pagada mas la cantidad de rechazos no puede ser superior al saldo");
                }
            }
            return base.ValidateInfo(info);
        }


        #region Constructors

        /// <summary>
        /// Every constructor ends here, binding the service to its schema, header and detail
        /// tables, document type key and identity column. The shorter overloads pass a null
        /// transaction and, with no session, Guid.Empty.
        /// </summary>
        public ValePagoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("Distribution", "ValesPagos", "ValesPagosDet", "DISTRIBUTION_VALES_PAGOS", "IdValePago", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public ValePagoService(Guid sessionID, IDbConnection connection) :
            this(sessionID, connection, null)
        {
        }

        public ValePagoService(Guid sessionID) :
            this(sessionID, null)
        {
        }

        internal ValePagoService() :
            this(Guid.Empty)
        {
        }
        #endregion

        public override ValePagoInfo Create()
        {
            return new ValePagoInfo();
        }

        /// <summary>
        /// Reads each extra header column straight from DocInfo after the base read. ToString turns
        /// a DBNull into an empty string, but the casts to DateTime, DateTimeOffset, int and
        /// decimal throw InvalidCastException on DBNull, so these columns must hold values.
        /// </summary>
        public override ValePagoInfo GetDetail(string documentId)
        {
            ValePagoInfo doc = base.GetDetail(documentId);

            doc.FechaAfectacion = (DateTimeOffset)this.DocInfo["FechaAfectacion"];
            doc.IdVale = this.DocInfo["IdVale"].ToString();
            doc.FechaVale = (DateTime)this.DocInfo["FechaVale"];
            doc.IdVenta = this.DocInfo["IdVenta"].ToString();
            doc.FechaVenta = (DateTime)this.DocInfo["FechaVenta"];
            doc.IdDocumentoRef = this.DocInfo["IdDocumentoRef"].ToString();
            doc.FechaDocumentoRef = (DateTime)this.DocInfo["FechaDocumentoRef"];
            doc.IdDivisa = (int)this.DocInfo["IdDivisa"];
            doc.TipoCambio = (decimal)this.DocInfo["TipoCambio"];
            doc.Comision = (decimal)this.DocInfo["Comision"];
            doc.IdWorkFlowStep = (int)this.DocInfo["IdWorkflowStep"];
            
            ValeService serv = new ValeService(SessionID, Connection, Transaction);
            // The voucher is loaded in full because Venta reads its customer and the cancel path
            // relies on IdVenta being set here.
            doc.Vale = serv.GetDetail(doc.IdVale);

            LoadImpuestosDetail(doc);

            return doc;
        }

        /// <summary>
        /// Adds the extra header columns to SPUpdate ahead of base.Update, then stores the tax
        /// summary using the returned document, so the summary rows carry the Identity and FechaSys
        /// the base save produced.
        /// </summary>
        public override ValePagoInfo Update(ValePagoInfo valePago)
        {
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = valePago.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdVale", DbType.String).Value = valePago.IdVale;
            SPUpdate.Parameters.Add("@FechaVale", DbType.DateTime).Value = valePago.FechaVale;
            SPUpdate.Parameters.Add("@IdVenta", DbType.String).Value = valePago.IdVenta;
            SPUpdate.Parameters.Add("@FechaVenta", DbType.DateTime).Value = valePago.FechaVenta;
            SPUpdate.Parameters.Add("@IdDocumentoRef", DbType.String).Value = valePago.IdDocumentoRef;
            SPUpdate.Parameters.Add("@FechaDocumentoRef", DbType.DateTime).Value = valePago.FechaDocumentoRef;
            SPUpdate.Parameters.Add("@TotalCantidadREC", DbType.Decimal).Value = valePago.TotalCantidadREC;
            SPUpdate.Parameters.Add("@TotalCantidadVTA", DbType.Decimal).Value = valePago.TotalCantidadVTA;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = valePago.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = valePago.TipoCambio;
            SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = valePago.SubTotal;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = valePago.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = valePago.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = valePago.Descuentos;
            SPUpdate.Parameters.Add("@Comision", DbType.Decimal).Value = valePago.Comision;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = valePago.Total;

            ValePagoInfo res = base.Update(valePago);
            SaveImpuestos(res, valePago.Impuestos);

            return res;
        }

        public override ValePagoDetail CreateDetail()
        {
            return new ValePagoDetail();
        }

        protected override void UpdateDetail(ValePagoInfo document, ValePagoDetail docDetail)
        {
            StoredProcedure sp = new StoredProcedure("Distribution", "ValesPagosDetUPD", Connection, Transaction);
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            sp.Parameters.Add("@IdValePago", DbType.String).Value = document.Identity;
            sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            sp.Parameters.Add("@IdProducto", DbType.Int32).Value = docDetail.IdProducto;
            sp.Parameters.Add("@CantidadREC", DbType.Decimal).Value = docDetail.CantidadREC;
            sp.Parameters.Add("@CantidadVTA", DbType.Decimal).Value = docDetail.CantidadVTA;
            sp.Parameters.Add("@PrecioUnitario", DbType.Decimal).Value = docDetail.PrecioUnitario;
            sp.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento1;
            sp.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento2;
            sp.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento3;
            sp.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento4;
            sp.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento5;
            sp.Parameters.Add("@MontoDesc1", DbType.Decimal).Value = docDetail.Descuentos.Descuento1;
            sp.Parameters.Add("@MontoDesc2", DbType.Decimal).Value = docDetail.Descuentos.Descuento2;
            sp.Parameters.Add("@MontoDesc3", DbType.Decimal).Value = docDetail.Descuentos.Descuento3;
            sp.Parameters.Add("@MontoDesc4", DbType.Decimal).Value = docDetail.Descuentos.Descuento4;
            sp.Parameters.Add("@MontoDesc5", DbType.Decimal).Value = docDetail.Descuentos.Descuento5;
            sp.Parameters.Add("@IdLote", DbType.Int32).Value = docDetail.IdLote;
            sp.Parameters.Add("@NumSerie", DbType.String).Value = docDetail.NumSerie;
            sp.Parameters.Add("@FechaCaducidad", DbType.DateTime).Value = docDetail.FechaCaducidad;

            sp.Execute();

            Int32 IdDetail = (Int32)sp.Parameters["@ID"].Value;

            SaveImpuestosDetail(document, IdDetail, docDetail.Impuestos);
        }

        /// <summary>
        /// After the base mapping, lines with a product ID above zero get their product from the
        /// cache; other lines keep whatever Producto they already had.
        /// </summary>
        protected override void MapDetails(ValePagoInfo document, DataTable details)
        {
            base.MapDetails(document, details);

            foreach (ValePagoDetail item in document.Details)
            {
                if (item.IdProducto > 0)
                {
                    ProductosService serProd = new ProductosService(SessionID, Connection, Transaction);
                    item.Producto = serProd.GetDetailFromCache(item.IdProducto);
                }
            }
        }

        /// <summary>
        /// Only the "APPLY" activity has work here; other tags do nothing. The sale is created
        /// before the balances are touched, so a failure while building the sale is raised before
        /// the voucher balances change.
        /// </summary>
        protected override void ApplyActivity(ValePagoInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "APPLY")
            {
                Venta(document);

                AfectaSaldosVale(document.Identity);
            }
        }

        /// <summary>
        /// Reverses "APPLY": the linked sale is deactivated only when IdVenta is set, which is not
        /// the case if applying found no sold quantities, and the voucher balances are reversed in
        /// every case.
        /// </summary>
        protected override void CancelActivity(ValePagoInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "APPLY")
            {
                if (!String.IsNullOrEmpty(document.IdVenta))
                {
                    VentaService serVenta = new VentaService(SessionID, Connection, Transaction);
                    serVenta.Deactivate(document.IdVenta);
                }

                AfectaSaldosValeCancelar(document.Identity);
            }
        }
    }
}
