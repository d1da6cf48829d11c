/*
 * Builds and drives physical loads (CargaFisicaInfo): each detail names a source document (Origen
 * "P" for a pedido, "V" for a vale) with its product lines, and Productos holds extra products or
 * articles. Reserving a pedido or vale finds the load that already holds it, or creates one whose
 * warehouses default from its delivery route. ApartarTraspaso then creates, activates and reserves
 * one inventory transfer per detail and one complement transfer for Productos. AplicarTraspaso and
 * CancelarAplicarTraspaso move those same transfers forward or back through TraspasoService. Every
 * query, procedure and nested service runs on this instance's Connection and Transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;
using Miratix.Business;
using Miratix.Business.Ventas;
using Miratix.Business.Distribucion;
using Miratix.Business.RH;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Depends on the base DocumentService for header loading, saving, activation and the DocInfo
    /// row, and extends it with the load's warehouses, route, complement transfer and a second
    /// level of product lines under each detail.
    /// </summary>
    public class CargaFisicaService : DocumentService<CargaFisicaInfo, CargaFisicaDetail>
    {
        /// <summary>
        /// Returns the raw table from the fxRutasRepartoCargasFisicas function. Any non-business
        /// failure is wrapped in a BusinessException, while BusinessExceptions pass through
        /// unchanged, the same pattern used by most methods here.
        /// </summary>
        public DataTable GetRutasReparto(int idSucursal, DateTimeOffset fechaIni, DateTimeOffset fechaFin, bool porCargar)
        {
            try
            {
                var fn = new FunctionSQL("Distribution", "fxRutasRepartoCargasFisicas", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                // Drops the time of day and keeps the offset's whole hours, so a value at 15:40
                // with offset -06:00 is sent as midnight of the same calendar day at -06:00.
                fn.Parameters.Add("@FechaIni", DbType.DateTimeOffset).Value = new DateTimeOffset( fechaIni.Date.Date, TimeSpan.FromHours(fechaIni.Offset.Hours));
                fn.Parameters.Add("@FechaFin", DbType.DateTimeOffset).Value = new DateTimeOffset(fechaFin.Date.Date, TimeSpan.FromHours(fechaIni.Offset.Hours));
                fn.Parameters.Add("@PorCargar", DbType.Boolean).Value = porCargar;
                return fn.GetTable();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar las rutas de reparto", ex);
            }
        }

        /// <summary>
        /// Turns the flat rows of fxCargasFisicasDocumentosLST, one per document and product, into
        /// one CargaFisicaDetail per document with its products nested in DocumentsDet.
        /// </summary>
        public List<CargaFisicaDetail> GetCargaFisicaDocumentos(int idRutaReparto, DateTimeOffset fechaIni, DateTimeOffset fechaFin, bool porCargar)
        {
            try
            {
                var fn = new FunctionSQL("Distribution", "fxCargasFisicasDocumentosLST", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = idRutaReparto;
                fn.Parameters.Add("@FechaIni", DbType.DateTimeOffset).Value = new DateTimeOffset(fechaIni.Date.Date, TimeSpan.FromHours(fechaIni.Offset.Hours));
                fn.Parameters.Add("@FechaFin", DbType.DateTimeOffset).Value = new DateTimeOffset(fechaFin.Date.Date, TimeSpan.FromHours(fechaIni.Offset.Hours));
                fn.Parameters.Add("@PorCargar", DbType.Boolean).Value = porCargar;

                var dt = fn.GetTable();
                var result = new List<CargaFisicaDetail>();
                foreach (DataRow row in dt.Rows)
                {
                    // A document is identified by both its id and its date, so two rows with the
                    // same IdDocumento but different FechaDocumento yield two separate details.
                    var idDocumento = row["IdDocumento"].ToString();
                    var fechaDocumento = (DateTime)row["FechaDocumento"];
                    CargaFisicaDetail detail = null;
                    // Linear scan of the details built so far. For rows (A, p1), (A, p2), (B, p3)
                    // the result is two details: A holding p1 and p2, and B holding p3.
                    result.ForEach(item =>
                    {
                        if (item.IdDocumento == idDocumento && item.FechaDocumento == fechaDocumento)
                        {
                            detail = item;
                        }
                    });

                    if (detail == null)
                    {
                        detail = this.CreateDetail();
                        detail.IdDocumento = idDocumento;
                        detail.FechaDocumento = fechaDocumento;
                        detail.Origen = row["Origen"].ToString();
                        // When FechaCarga or FechaApartado is DBNull, the property keeps its
                        // default value.
                        if (row["FechaCarga"] != null && row["FechaCarga"] != DBNull.Value) detail.FechaCarga = (DateTime)row["FechaCarga"];
                        if (row["FechaApartado"] != null && row["FechaApartado"] != DBNull.Value) detail.FechaApartado = (DateTime)row["FechaApartado"];
                        result.Add(detail);
                    }

                    var idProducto = (int)row["IdProducto"];
                    var codigoProducto = row["Codigo"].ToString();
                    var nombreProducto = row["Nombre"].ToString();
                    var cantidadPTA = (decimal)row["CantidadPTA"];
                    // The direct casts require non-null values in IdProducto, CantidadPTA and
                    // NumeroRef; a DBNull here raises InvalidCastException, which is reported as
                    // the generic documents error below.
                    var numeroRef = (int)row["NumeroRef"];

                    var producto = detail.DocumentsDet.Add(idProducto, cantidadPTA);
                    producto.Codigo = codigoProducto;
                    producto.Nombre = nombreProducto;
                    producto.NumeroRef = numeroRef;

                    // A new ProductosService is built for every row. Besides the cached product,
                    // it also loads the product's containers into the product object.
                    var svc = new ProductosService(this.SessionID, this.Connection, this.Transaction);
                    producto.Producto = svc.GetDetailFromCache(producto.IdProducto);
                    producto.Producto.Contenedores = svc.GetContenedores(producto.IdProducto);
                }
                return result;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los documentos", ex);
            }
        }

        /// <summary>
        /// Writes one product line under a load detail through CargasFisicasDocumentosDetUPD;
        /// UpdateDetail calls it for every line after the detail row itself is saved, passing the
        /// detail key that procedure returned.
        /// </summary>
        public void UpdateDocumentoDet(int idCargaFisicaDet, string idCargaFisica, DateTime fechaCargaFisica, CargaFisicaDetail.ProductoItem producto)
        {
            try
            {
                var sp = new StoredProcedure("Distribution", "CargasFisicasDocumentosDetUPD", this.Connection, this.Transaction);
                // @ID is declared InputOutput, but this method never reads it back, so producto.ID
                // keeps whatever value it had before the call.
                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = producto.ID;
                sp.Parameters.Add("@IdCargaFisicaDet", DbType.Int32).Value = idCargaFisicaDet;
                sp.Parameters.Add("@IdCargaFisica", DbType.String).Value = idCargaFisica;
                sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = fechaCargaFisica;
                sp.Parameters.Add("@NumeroRef", DbType.Int32).Value = producto.NumeroRef;
                sp.Parameters.Add("@IdProducto", DbType.Int32).Value = producto.IdProducto;
                sp.Parameters.Add("@Cantidad", DbType.Decimal).Value = producto.Cantidad;
                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el detalle del documento", ex);
            }
        }

        /// <summary>
        /// Loads the product lines stored under one load detail. Only ID, IdProducto, Cantidad and
        /// NumeroRef are filled; Codigo, Nombre and the Producto object are left unset. MapDetails
        /// calls this once per detail.
        /// </summary>
        public CargaFisicaDetail.CargaFisicaDocumentsDet GetDetailDocumentoDet(int idCargaFisicaDet, string idCargaFisica, DateTime fechaCargaFisica)
        {
            try
            {
                var result = new CargaFisicaDetail.CargaFisicaDocumentsDet();
                var fn = new FunctionSQL("Distribution", "fxCargasFisicasDocumentosDet", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdCargaFisicaDet", DbType.Int32).Value = idCargaFisicaDet;
                fn.Parameters.Add("@IdCargaFisica", DbType.String).Value = idCargaFisica;
                fn.Parameters.Add("@FechaSys", DbType.DateTime).Value = fechaCargaFisica;
                var dt = fn.GetTable();
                foreach (DataRow row in dt.Rows)
                {
                    var item = new CargaFisicaDetail.ProductoItem();
                    item.ID = (int)row["ID"];
                    item.IdProducto = (int)row["IdProducto"];
                    item.Cantidad = (decimal)row["Cantidad"];
                    item.NumeroRef = (int)row["NumeroRef"];

                    result.Add(item);
                }
                return result;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los detalles del documento", ex);
            }
        }

        /// <summary>
        /// Inserts or updates one row of the load's extra products or articles. Update calls it for
        /// each item whose State is ADDED or MODIFIED.
        /// </summary>
        public CargaFisicaProductoInfo UpdateProductoArticulo(string idCargaFisica, DateTime fechaCargaFisica, CargaFisicaProductoInfo producto)
        {
            try
            {
                var sp = new StoredProcedure("Distribution", "CargasFisicasProductosUPD", this.Connection, this.Transaction);
                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = producto.ID;
                sp.Parameters.Add("@IdCargaFisica", DbType.String).Value = idCargaFisica;
                sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = fechaCargaFisica;
                sp.Parameters.Add("@IdTipoConteo", DbType.Int32).Value = producto.IdTipoConteo;
                sp.Parameters.Add("@IdProducto", DbType.Int32).Value = producto.IdProducto;
                sp.Parameters.Add("@IdArticulo", DbType.Int32).Value = producto.IdArticulo;
                sp.Parameters.Add("@Cantidad", DbType.Decimal).Value = producto.Cantidad;
                sp.Execute();
                // Copies the key returned by the procedure onto the item, so an item saved for the
                // first time leaves with its new database ID.
                producto.ID = (int)sp.Parameters["@ID"].Value;
                return producto;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar los productos y/o artículos de la carga", ex);
            }
        }

        /// <summary>
        /// Loads the load's extra products and articles, mapping the columns by name onto
        /// CargaFisicaProductoInfo.
        /// </summary>
        public List<CargaFisicaProductoInfo> GetProductoArticulo(string idCargaFisica)
        {
            try
            {
                var fn = new FunctionSQL("Distribution", "fxCargasFisicasProductos", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdCargaFisica", DbType.String).Value = idCargaFisica;
                var dt = fn.GetTable();
                var result = Miratix.Kernel.Common.DataTableUtils.ToList<CargaFisicaProductoInfo>(dt);
                // Attaches the cached article and/or product objects. An item may get both, one or
                // neither, depending on which ids are above zero. ApartarTraspaso reads Articulo
                // when IdArticulo > 0 and Producto otherwise, so items it processes need those
                // objects set.
                result.ForEach(item => {
                    if (item.IdArticulo > 0)
                    {
                        var svc = new Miratix.Business.Ventas.ArticuloService(this.SessionID, this.Connection, this.Transaction);
                        item.Articulo = svc.GetDetailFromCache(item.IdArticulo);
                    }
                    if (item.IdProducto > 0)
                    {
                        var svc = new ProductosService(this.SessionID, this.Connection, this.Transaction);
                        item.Producto = svc.GetDetailFromCache(item.IdProducto);
                    }
                });
                return result;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los productos y/o artículos de la carga", ex);
            }
        }

        public void DeleteProductoArticulo(int idCargaFisicaProducto, string idCargFisica)
        {
            try
            {
                var sp = new StoredProcedure("Distribution", "CargasFisicasProductosDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@ID", DbType.Int32).Value = idCargaFisicaProducto;
                sp.Parameters.Add("@IdDocumento", DbType.String).Value = idCargFisica;
                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el producto y/o artículo de la carga", ex);
            }
        }

        /// <summary>
        /// Reserves stock for a pedido and returns the load holding it. A cancelled load is set
        /// aside and a new one is built in its place. An existing active or draft load only has the
        /// transfer for this pedido's detail reserved.
        /// </summary>
        public CargaFisicaInfo ApartarPedido(PedidoInfo pedido)
        {
            try
            {
                // Looks up the load that already contains this pedido, if any.
                CargaFisicaInfo item = this.GetCargaFisicaDocumento(pedido.Identity);

                if (item != null)
                {
                    if (item.Status == DocumentStatus.CANCELADO)   // Cancelado
                    {
                        item = null;
                    }
                    else
                    {
                        // Limits the reservation to the detail of this pedido; details that
                        // already have a transfer are skipped, so calling this again for the same
                        // pedido creates no second transfer.
                        this.ApartarTraspaso(item, pedido.Identity);
                        // Only a draft load can be saved; an active one already holds its transfers.
                        if (item.Status == DocumentStatus.BORRADOR)
                            item = this.Update(item);
                    }
                }

                if (item == null)
                {
                    // New load: route and branch come from the pedido, and CargarDocumento later
                    // fills any missing warehouse from that route.
                    item = new CargaFisicaInfo();
                    item.IdRutaReparto = pedido.IdRutaReparto;
                    item.IdSucursal = pedido.IdSucursal;
                    var cargaFisicaPedidoDet = new CargaFisicaDetail();
                    cargaFisicaPedidoDet.IdDocumento = pedido.Identity;
                    cargaFisicaPedidoDet.FechaDocumento = pedido.FechaSys;
                    cargaFisicaPedidoDet.Origen = "P";
                    // Each pedido line becomes a product line with the PTA quantity. NumeroRef
                    // keeps the pedido line ID so the load line can be traced back to it.
                    pedido.Details.ForEach(item2 =>
                    {
                        var producto = new CargaFisicaDetail.ProductoItem();
                        producto.IdProducto = item2.IdProducto;
                        producto.Cantidad = item2.CantidadPTA;
                        producto.NumeroRef = item2.ID;
                        cargaFisicaPedidoDet.DocumentsDet.Add(producto);
                    });
                    // Marks the detail as new so the base save writes it through UpdateDetail.
                    cargaFisicaPedidoDet.SetAdded();
                    item.Details.Add(cargaFisicaPedidoDet);
                    // Fills warehouses, reserves transfers, saves, activates and reloads the new
                    // load. The load returned here is the object passed in, not the reloaded copy.
                    this.CargarDocumento(item);
                }

                return item;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al apartar el pedido [" + pedido.Identity, ex);
            }
        }

        /// <summary>
        /// Applies the pedido's transfers, reserving the pedido first if no load contains it yet.
        /// Unlike ApartarPedido, a cancelled load found here is not replaced; it raises a
        /// BusinessException.
        /// </summary>
        public CargaFisicaInfo AplicarCargaPedido(PedidoInfo pedido)
        {
            try
            {
                var item = this.GetCargaFisicaDocumento(pedido.Identity);

                if (item == null)
                {
                    item = this.ApartarPedido(pedido);
                }

                if (item != null)
                {
                    if (item.Status == DocumentStatus.CANCELADO)   // Cancelado
                    {
                        throw new BusinessException("La carga del pedido [" + pedido.Identity + "] se encuentra cancelada");
                    }
                    // Besides the pedido's own detail transfer, AplicarTraspaso also applies the
                    // load's complement transfer whenever the load has one, whatever document is
                    // passed.
                    this.AplicarTraspaso(item, pedido.Identity);
                }
                else
                {
                    throw new BusinessException("No se encontró un apartado del pedido [" + pedido.Identity + "]");
                }

                return item;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al aplicar la carga del pedido [" + pedido.Identity + "]", ex);
            }
        }

        /// <summary>
        /// Reverses the application of a pedido's transfers. The pedido must already be in a load
        /// that is not cancelled; otherwise a BusinessException names the pedido.
        /// </summary>
        public CargaFisicaInfo CanelarAplicarCargaPedido(PedidoInfo pedido)
        {
            try
            {
                var item = this.GetCargaFisicaDocumento(pedido.Identity);

                if (item != null)
                {
                    if (item.Status == DocumentStatus.CANCELADO)   // Cancelado
                    {
                        throw new BusinessException("La carga del pedido [" + pedido.Identity + "] se encuentra cancelada");
                    }
                    this.CancelarAplicarTraspaso(item, pedido.Identity);
                }
                else
                {
                    throw new BusinessException("No se encontró un apartado del pedido [" + pedido.Identity + "]");
                }

                return item;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al aplicar la carga del pedido [" + pedido.Identity + "]", ex);
            }
        }

        /// <summary>
        /// Same flow as ApartarPedido but for a vale: details carry Origen "V" and each line takes
        /// Cantidad rather than CantidadPTA.
        /// </summary>
        public CargaFisicaInfo ApartarVale(ValeInfo vale)
        {
            try
            {
                CargaFisicaInfo item = this.GetCargaFisicaDocumento(vale.Identity);

                if (item != null)
                {
                    if (item.Status == DocumentStatus.CANCELADO)   // Cancelado
                    {
                        item = null;
                    }
                    else
                    {
                        this.ApartarTraspaso(item, vale.Identity);
                        // Only a draft load can be saved; an active one already holds its transfers.
                        if (item.Status == DocumentStatus.BORRADOR)
                            item = this.Update(item);
                    }
                }

                if (item == null)
                {
                    item = new CargaFisicaInfo();
                    item.IdRutaReparto = vale.IdRutaReparto;
                    item.IdSucursal = vale.IdSucursal;
                    var cargaFisicaValeDet = new CargaFisicaDetail();
                    cargaFisicaValeDet.IdDocumento = vale.Identity;
                    cargaFisicaValeDet.FechaDocumento = vale.FechaSys;
                    cargaFisicaValeDet.Origen = "V";
                    vale.Details.ForEach(item2 =>
                    {
                        var producto = new CargaFisicaDetail.ProductoItem();
                        producto.IdProducto = item2.IdProducto;
                        // NumeroRef holds the vale line ID, tying the load line back to its source
                        // line.
                        producto.Cantidad = item2.Cantidad;
                        producto.NumeroRef = item2.ID;
                        cargaFisicaValeDet.DocumentsDet.Add(producto);
                    });
                    cargaFisicaValeDet.SetAdded();
                    item.Details.Add(cargaFisicaValeDet);
                    this.CargarDocumento(item);
                }

                return item;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al apartar el vale [" + vale.Identity, ex);
            }
        }

        /// <summary>
        /// Applies the vale's transfers, reserving it first when no load holds it; a cancelled load
        /// raises a BusinessException instead of being replaced.
        /// </summary>
        public CargaFisicaInfo AplicarCargaVale(ValeInfo vale)
        {
            try
            {
                var item = this.GetCargaFisicaDocumento(vale.Identity);

                if (item == null)
                {
                    item = this.ApartarVale(vale);
                }

                if (item != null)
                {
                    if (item.Status == DocumentStatus.CANCELADO)   // Cancelado
                    {
                        throw new BusinessException("La carga del vale [" + vale.Identity + "] se encuentra cancelada");
                    }
                    this.AplicarTraspaso(item, vale.Identity);
                }
                else
                {
                    throw new BusinessException("No se encontró un apartado del vale [" + vale.Identity + "]");
                }

                return item;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al aplicar la carga del vale [" + vale.Identity + "]", ex);
            }
        }

        /// <summary>
        /// Reverses the vale's applied transfers; the vale must already be in a load that is not
        /// cancelled.
        /// </summary>
        public CargaFisicaInfo CancelarAplicarCargaVale(ValeInfo vale)
        {
            try
            {
                var item = this.GetCargaFisicaDocumento(vale.Identity);

                if (item != null)
                {
                    if (item.Status == DocumentStatus.CANCELADO)   // Cancelado
                    {
                        throw new BusinessException("La carga del vale [" + vale.Identity + "] se encuentra cancelada");
                    }
                    this.CancelarAplicarTraspaso(item, vale.Identity);
                }
                else
                {
                    throw new BusinessException("No se encontró un apartado del vale [" + vale.Identity + "]");
                }

                return item;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cancelar la carga del vale [" + vale.Identity + "]", ex);
            }
        }

        /// <summary>
        /// Resolves the id of the load that contains a document through a scalar function, then
        /// loads that load in full. Returns null when the function yields null or DBNull.
        /// </summary>
        public CargaFisicaInfo GetCargaFisicaDocumento(string idDocumento)
        {
            try
            {
                var fn = new FunctionSQL("Distribution", "fxCargasFisicasDocumentos", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdDocumento", DbType.String).Value = idDocumento;
                var tmp = fn.GetScalar();
                if (tmp != null && tmp != DBNull.Value)
                {
                    // A separate service on the same connection and transaction loads the result,
                    // so this instance's own state is not touched by that load.
                    var svc = new CargaFisicaService(this.SessionID, this.Connection, this.Transaction);
                    return svc.GetDetail(tmp.ToString());
                }
                else return null;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar la carga física del documento [" + idDocumento + "]", ex);
            }
        }

        /// <summary>
        /// For origen "P", moves an active pedido to its next workflow step, and only when that
        /// next step is tagged "APPLY". Returns null in every case that does not throw.
        /// </summary>
        public CargaFisicaInfo AplicarCargaDocumento(string idDocumento, string origen)
        {
            try
            {
                switch (origen)
                {
                    case "P":
                        var pedidoService = new PedidoService(this.SessionID, this.Connection, this.Transaction);
                        var pedido = pedidoService.GetDetail(idDocumento);
                        if (pedido.Status == DocumentStatus.ACTIVO)  // Activo
                        {
                            // The tag is checked on the next step, not the current one: the pedido
                            // must be one step before "APPLY" to advance.
                            if (pedido.CurrentStep.NextStep.Tag == "APPLY")
                            {   // Apartado
                                pedidoService.NextStep(idDocumento, pedido.CurrentStep.NextStep.IdWorkflowStep);
                            }
                            else
                            {
                                throw new BusinessException("El pedido [" + idDocumento + "] no se encuentra apatado");
                            }
                        }
                        else
                        {
                            throw new BusinessException("El pedido [" + idDocumento + "] no se encuentra activo");
                        }
                        break;
                }
                return null;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al aplicar la carga del documento [" + idDocumento + "]", ex);
            }
        }

        /// <summary>
        /// For origen "P", moves an active pedido back one workflow step, and only when its current
        /// step is tagged "APPLY". Returns null in every case that does not throw.
        /// </summary>
        public CargaFisicaInfo CancelarAplicarCargaDocumento(string idDocumento, string origen)
        {
            try
            {
                switch (origen)
                {
                    case "P":
                        var pedidoService = new PedidoService(this.SessionID, this.Connection, this.Transaction);
                        var pedido = pedidoService.GetDetail(idDocumento);
                        if (pedido.Status == DocumentStatus.ACTIVO)  // Activo
                        {
                            if (pedido.CurrentStep.Tag == "APPLY")
                            {   // Aplicado
                                pedidoService.PreviousStep(pedido.Identity);
                            }
                            else
                            {
                                throw new BusinessException("El pedido [" + idDocumento + "] no se encuentra aplicado");
                            }
                        }
                        else
                        {
                            throw new BusinessException("El pedido [" + idDocumento + "] no se encuentra activo");
                        }
                        break;
                }
                return null;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al aplicar la carga del documento [" + idDocumento + "]", ex);
            }
        }

        /// <summary>
        /// Entry point that turns an assembled load into a saved, active one. It acts only when
        /// Productos has a positive total quantity or there is at least one detail. For example,
        /// two products with quantity 0 and no details leave the load untouched and unsaved.
        /// </summary>
        public CargaFisicaInfo CargarDocumento(CargaFisicaInfo cargaFisica)
        {
            try
            {
                if (cargaFisica.Productos.Sum(d => d.Cantidad) > 0 || cargaFisica.Details.Count > 0)
                {
                    // A blank Identity marks a load that has never been saved.
                    if (cargaFisica.Identity.Trim() == string.Empty)
                    {
                        // The route is needed only when a warehouse is missing. For example, with
                        // IdAlmacenCarga 5, IdAlmacen 0 and a route whose IdAlmacen is 8, the
                        // result is IdAlmacenCarga 5 and IdAlmacen 8. A warehouse already set is
                        // never overwritten.
                        if (cargaFisica.IdAlmacenCarga == 0 || cargaFisica.IdAlmacen == 0)
                        {
                            if (cargaFisica.IdRutaReparto == 0)
                            {
                                throw new BusinessException("Ruta de reparto no especificada");
                            }
                            var rutasRepartoSvc = new RutasRepartoService(this.SessionID, this.Connection, this.Transaction);
                            var rutaReparto = rutasRepartoSvc.GetDetailFromCache(cargaFisica.IdRutaReparto);
                            if (cargaFisica.IdAlmacenCarga == 0 && rutaReparto.IdAlmacenCarga == 0)
                            {
                                throw new BusinessException("Almacén de carga no especificado");
                            }
                            if (cargaFisica.IdAlmacen == 0 && rutaReparto.IdAlmacen == 0)
                            {
                                throw new BusinessException("Almacén destino no especificado");
                            }

                            if (cargaFisica.IdAlmacenCarga == 0)
                            {
                                cargaFisica.IdAlmacenCarga = rutaReparto.IdAlmacenCarga;
                            }

                            if (cargaFisica.IdAlmacen == 0)
                            {
                                cargaFisica.IdAlmacen = rutaReparto.IdAlmacen;
                            }
                        }

                        // Transfers are reserved before saving so that their ids and dates, set on
                        // the details and header, are written by the same Update. Activate then
                        // runs on the saved identity, and GetDetail reloads the load to pick up
                        // its new status and stored values.
                        this.ApartarTraspaso(cargaFisica);
                        cargaFisica = this.Update(cargaFisica);
                        this.Activate(cargaFisica.Identity);
                        cargaFisica = this.GetDetail(cargaFisica.Identity);
                    }
                    else
                    {
                        // An existing load only gets transfers for details and products that lack
                        // one; nothing is saved here, so the caller has to call Update to store
                        // the new transfer ids.
                        this.ApartarTraspaso(cargaFisica);
                    }
                }
                return cargaFisica;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la carga física", ex);
            }
        }

        /// <summary>
        /// Creates and reserves inventory transfers from IdAlmacenCarga to IdAlmacen. With
        /// idDocumento null every detail is processed; otherwise only the detail of that document
        /// is. Any detail or load that already has a transfer id is skipped, which keeps repeated
        /// calls from duplicating transfers.
        /// </summary>
        public CargaFisicaInfo ApartarTraspaso(CargaFisicaInfo cargaFisica, string idDocumento = null)
        {
            try
            {
                var conceptoSvc = new Miratix.Business.Inventario.ConceptoService(this.SessionID, this.Connection, this.Transaction);
                // The "DISTRIBUTION_CARGA_PEDIDO" concept is fetched once and reused for every
                // detail transfer, whether the detail came from a pedido or a vale.
                var conceptoPedido = conceptoSvc.GetDetailByTag("DISTRIBUTION_CARGA_PEDIDO");

                cargaFisica.Details.ForEach(item =>
                {
                    if ((item.IdTraspaso == null || item.IdTraspaso.Trim() == string.Empty) && (idDocumento == null || idDocumento == item.IdDocumento))
                    {
                        var TraspasoSvc = new Inventario.TraspasoService(this.SessionID, this.Connection, this.Transaction);
                        var traspaso = TraspasoSvc.Create();
                        traspaso.IdAlmacenOrigen = cargaFisica.IdAlmacenCarga;
                        traspaso.IdAlmacenDestino = cargaFisica.IdAlmacen;
                        traspaso.IdConcepto = conceptoPedido.Identity;
                        traspaso.Observaciones = "CARGA_FISICA " + item.IdDocumento;

                        // One transfer line per product line, using the stock article and unit of
                        // measure of the product's article; the sent quantity is the line
                        // quantity.
                        foreach (var item2 in item.DocumentsDet)
                        {
                            var r = new ProductosService(this.SessionID, this.Connection, this.Transaction);
                            var producto = r.GetDetailFromCache(item2.IdProducto);
                            var traspasoDet = TraspasoSvc.CreateDetail();
                            traspasoDet.IdArticuloStock = producto.Articulo.IdArticuloStock;
                            traspasoDet.IdUnidadMedida = producto.Articulo.ArticuloStock.IdUnidadMedida;
                            traspasoDet.CantidadEnviada = item2.Cantidad;
                            traspasoDet.SetAdded();
                            traspaso.Details.Add(traspasoDet);
                        }
                        // The order matters: the transfer must be saved to get its identity before
                        // it can be activated and then reserved.
                        traspaso = TraspasoSvc.Update(traspaso);
                        TraspasoSvc.Activate(traspaso.Identity);
                        TraspasoSvc.Apartar(traspaso.Identity);
                        // Stamps the transfer on the detail and marks it added so the next save of
                        // the load writes the link through UpdateDetail.
                        item.IdTraspaso = traspaso.Identity;
                        item.FechaTraspaso = traspaso.FechaSys;
                        item.SetAdded();
                    }
                });
                // The complement transfer covers all of Productos in one document and is created
                // only once per load; later calls see IdTraspaso set and skip it.
                if (cargaFisica.Productos.Count > 0 && (cargaFisica.IdTraspaso == null || cargaFisica.IdTraspaso.Trim() == string.Empty))
                {
                    conceptoSvc = new Miratix.Business.Inventario.ConceptoService(this.SessionID, this.Connection, this.Transaction);
                    var conceptoComplemento = conceptoSvc.GetDetailByTag("DISTRIBUTION_CARGA_COMPLEMENTO");

                    var TraspasoSvc = new Inventario.TraspasoService(this.SessionID, this.Connection, this.Transaction);
                    var traspaso = TraspasoSvc.Create();
                    traspaso.IdAlmacenOrigen = cargaFisica.IdAlmacenCarga;
                    traspaso.IdAlmacenDestino = cargaFisica.IdAlmacen;
                    traspaso.IdConcepto = conceptoComplemento.Identity;
                    traspaso.Observaciones = "COMPLEMENTO_CARGA";

                    cargaFisica.Productos.ForEach(item =>
                    {
                        var traspasoDet = TraspasoSvc.CreateDetail();
                        if (item.IdArticulo > 0)
                        {
                            traspasoDet.IdArticuloStock = item.Articulo.IdArticuloStock;
                            traspasoDet.IdUnidadMedida = item.Articulo.ArticuloStock.IdUnidadMedida;
                        }
                        else
                        {
                            traspasoDet.IdArticuloStock = item.Producto.Articulo.IdArticuloStock;
                            traspasoDet.IdUnidadMedida = item.Producto.Articulo.ArticuloStock.IdUnidadMedida;
                        }
                        traspasoDet.CantidadEnviada = item.Cantidad;
                        traspasoDet.SetAdded();
                        traspaso.Details.Add(traspasoDet);
                    });

                    // The transfer is saved, activated and reserved once, after all lines are added.
                    traspaso = TraspasoSvc.Update(traspaso);
                    TraspasoSvc.Activate(traspaso.Identity);
                    TraspasoSvc.Apartar(traspaso.Identity);

                    cargaFisica.IdTraspaso = traspaso.Identity;
                    cargaFisica.FechaTraspaso = traspaso.FechaSys;
                }

                return cargaFisica;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al apartar el traspaso", ex);
            }
        }

        /// <summary>
        /// Applies and marks as loaded the transfers of the selected details, then the complement
        /// transfer. A date at or before 1900-01-01 counts as "not yet done", so a second call
        /// skips steps already completed. A cancelled transfer raises a BusinessException, and
        /// because it is thrown inside ForEach, the remaining details are not processed.
        /// </summary>
        public CargaFisicaInfo AplicarTraspaso(CargaFisicaInfo cargaFisica, string idDocumento = null)
        {
            try
            {
                cargaFisica.Details.ForEach(item =>
                {
                    if ((item.IdTraspaso != null && item.IdTraspaso.Trim() != string.Empty) && (idDocumento == null || idDocumento == item.IdDocumento))
                    {
                        var TraspasoSvc = new Inventario.TraspasoService(this.SessionID, this.Connection, this.Transaction);
                        var traspaso = TraspasoSvc.GetDetail(item.IdTraspaso);
                        if (traspaso.Status == DocumentStatus.CANCELADO)
                            throw new BusinessException("El traspaso del documento [" + item.IdDocumento + "] se encuentra cancelado");
                        if (traspaso.HoraAplicado <= new DateTime(1900, 1, 1))
                            TraspasoSvc.Aplicar(traspaso.Identity);
                        if (traspaso.HoraCarga <= new DateTime(1900, 1, 1))
                            TraspasoSvc.TraspasoCargar(traspaso.Identity, DateTime.Now);
                    }
                });

                // The complement transfer is applied whenever present, even when idDocumento
                // limits the details to a single document.
                if (cargaFisica.IdTraspaso != null && cargaFisica.IdTraspaso.Trim() != string.Empty)
                {
                    var TraspasoSvc = new Inventario.TraspasoService(this.SessionID, this.Connection, this.Transaction);
                    var traspaso = TraspasoSvc.GetDetail(cargaFisica.IdTraspaso);
                    if (traspaso.Status == DocumentStatus.CANCELADO)
                        throw new BusinessException("El traspaso del documento [" + cargaFisica.Identity + "] se encuentra cancelado");
                    if (traspaso.HoraAplicado <= new DateTime(1900, 1, 1))
                        TraspasoSvc.Aplicar(traspaso.Identity);
                    if (traspaso.HoraCarga <= new DateTime(1900, 1, 1))
                        TraspasoSvc.TraspasoCargar(traspaso.Identity, DateTime.Now);
                }

                return cargaFisica;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al aplicar el traspaso", ex);
            }
        }

        /// <summary>
        /// Reverses the selected detail transfers and the complement transfer. CancelarAfectacion
        /// runs unconditionally, while the load time is cleared only when one was recorded after
        /// 1900-01-01. A cancelled transfer raises a BusinessException.
        /// </summary>
        public CargaFisicaInfo CancelarAplicarTraspaso(CargaFisicaInfo cargaFisica, string idDocumento = null)
        {
            try
            {
                cargaFisica.Details.ForEach(item =>
                {
                    if ((item.IdTraspaso != null && item.IdTraspaso.Trim() != string.Empty) && (idDocumento == null || idDocumento == item.IdDocumento))
                    {
                        var TraspasoSvc = new Inventario.TraspasoService(this.SessionID, this.Connection, this.Transaction);
                        var traspaso = TraspasoSvc.GetDetail(item.IdTraspaso);
                        if (traspaso.Status == DocumentStatus.CANCELADO)
                            throw new BusinessException("El traspaso del documento [" + item.IdDocumento + "] se encuentra cancelado");
                        TraspasoSvc.CancelarAfectacion(traspaso.Identity);
                        if (traspaso.HoraCarga > new DateTime(1900, 1, 1))
                            TraspasoSvc.TraspasoCargar(traspaso.Identity, null);
                    }
                });

                if (cargaFisica.IdTraspaso != null && cargaFisica.IdTraspaso.Trim() != string.Empty)
                {
                    if (cargaFisica.IdTraspaso != null && cargaFisica.IdTraspaso.Trim() != string.Empty)
                    {
                        var TraspasoSvc = new Inventario.TraspasoService(this.SessionID, this.Connection, this.Transaction);
                        var traspaso = TraspasoSvc.GetDetail(cargaFisica.IdTraspaso);
                        if (traspaso.Status == DocumentStatus.CANCELADO)
                            throw new BusinessException("El traspaso del documento [" + cargaFisica.Identity + "] se encuentra cancelado");
                        TraspasoSvc.CancelarAfectacion(traspaso.Identity);
                        if (traspaso.HoraCarga > new DateTime(1900, 1, 1))
                            TraspasoSvc.TraspasoCargar(traspaso.Identity, null);
                    }
                }

                return cargaFisica;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al aplicar el traspaso", ex);
            }
        }

        #region Constructores

        /// <summary>
        /// Stores the connection and transaction that every query, procedure and nested service in
        /// this class reuses, so all of its work joins the caller's transaction.
        /// </summary>
        public CargaFisicaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : 
            base("Distribution", "CargasFisicas", "CargasFisicasDet", "CARGA_FISICA", "IdCargaFisica", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Chains to the full constructor with no transaction; the next two overloads go on to drop
        /// the connection and then use Guid.Empty as the session.
        /// </summary>
        public CargaFisicaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public CargaFisicaService(Guid sessionID) : this(sessionID, null) { }

        internal CargaFisicaService() : this(Guid.Empty) { }

        #endregion

        #region Métodos públicos
        
        public override CargaFisicaInfo Create()
        {
            return new CargaFisicaInfo();
        }

        /// <summary>
        /// After the base loads the header, reads the load-specific columns from DocInfo. A DBNull
        /// IdTraspaso becomes an empty string through ToString, which the blank checks on transfer
        /// ids accept as "no transfer". A DBNull FechaTraspaso leaves the default date.
        /// </summary>
        public override CargaFisicaInfo GetDetail(string documentId)
        {
            var item = base.GetDetail(documentId);
            item.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            item.IdRutaReparto = (int)DocInfo["IdRutaReparto"];
            item.IdAlmacen = (int)DocInfo["IdAlmacen"];
            item.IdAlmacenCarga = (int)DocInfo["IdAlmacenCarga"];
            item.IdTraspaso = DocInfo["IdTraspaso"].ToString();
            if (DocInfo["FechaTraspaso"] != DBNull.Value) item.FechaTraspaso = (DateTime)DocInfo["FechaTraspaso"];
            item.Productos = this.GetProductoArticulo(documentId);
            return item;
        }

        public override CargaFisicaInfo Update(CargaFisicaInfo cargaFisica)
        {
            // The extra parameters are added to SPUpdate before base.Update, so they are sent on
            // the header save that the base performs.
            this.SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = cargaFisica.FechaAfectacion;
            this.SPUpdate.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = cargaFisica.IdRutaReparto;
            this.SPUpdate.Parameters.Add("@IdAlmacen", DbType.Int32).Value = cargaFisica.IdAlmacen;
            this.SPUpdate.Parameters.Add("@IdAlmacenCarga", DbType.Int32).Value = cargaFisica.IdAlmacenCarga;
            this.SPUpdate.Parameters.Add("@IdTraspaso", DbType.String).Value = cargaFisica.IdTraspaso;
            // Any date before year 1900, including the default DateTime (year 1), is sent as NULL.
            if (cargaFisica.FechaTraspaso.Year < 1900) this.SPUpdate.Parameters.Add("@FechaTraspaso", DbType.DateTime).Value = DBNull.Value;
            else this.SPUpdate.Parameters.Add("@FechaTraspaso", DbType.DateTime).Value = cargaFisica.FechaTraspaso;
            var document = base.Update(cargaFisica);

            // Items are saved after the header, so a new load already has its identity and
            // FechaSys. Items in any state other than ADDED, MODIFIED or DELETED are left as they
            // are.
            cargaFisica.Productos.ForEach(item => {
                switch(item.State)
                {
                    case "ADDED":
                    case "MODIFIED":
                        this.UpdateProductoArticulo(document.Identity, document.FechaSys, item);
                        break;
                    case "DELETED":
                        // A deleted item with ID 0 was never stored, so there is no row to remove.
                        if (item.ID > 0) this.DeleteProductoArticulo(item.ID, document.Identity);
                        break;
                }
            });

            // Reloads Productos so the returned document carries database IDs and the freshly
            // attached Articulo and Producto objects.
            document.Productos = this.GetProductoArticulo(document.Identity);

            return document;
        }

        public override CargaFisicaDetail CreateDetail()
        {
            return new CargaFisicaDetail();
        }

        #endregion

        #region Métodos protegidos

        /// <summary>
        /// Adds a second query per detail to fill its product lines once the base has mapped the
        /// detail rows.
        /// </summary>
        protected override void MapDetails(CargaFisicaInfo document, DataTable details)
        {
            base.MapDetails(document, details);
            document.Details.ForEach(detail =>
            {
                detail.DocumentsDet = this.GetDetailDocumentoDet(detail.ID, document.Identity, document.FechaSys);
            });
        }

        protected override void UpdateDetail(CargaFisicaInfo document, CargaFisicaDetail docDetail)
        {
            var sp = new StoredProcedure("Distribution", "CargasFisicasDetUPD", this.Connection, this.Transaction);
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            sp.Parameters.Add("@IdCargaFisica", DbType.String).Value = document.Identity;
            sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            sp.Parameters.Add("@IdDocumento", DbType.String).Value = docDetail.IdDocumento;
            sp.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = docDetail.FechaDocumento;
            sp.Parameters.Add("@IdTraspaso", DbType.String).Value = docDetail.IdTraspaso;
            sp.Parameters.Add("@FechaTraspaso", DbType.DateTime).Value = docDetail.FechaTraspaso;
            sp.Parameters.Add("@Origen", DbType.String).Value = docDetail.Origen;
            sp.Execute();
            var idCargaFisicaDet = (int)sp.Parameters["@ID"].Value;
            foreach(var producto in docDetail.DocumentsDet)
            {
                this.UpdateDocumentoDet(idCargaFisicaDet, document.Identity, document.FechaSys, producto);
            }
        }

        protected override void ApplyActivity(CargaFisicaInfo document, DocumentTypeInfo docType, Kernel.Business.Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "ACTION_TAG")
            {
                
            }
        }

        protected override void CancelActivity(CargaFisicaInfo document, DocumentTypeInfo docType, Kernel.Business.Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
                
            }
        }
        #endregion

    }
}
