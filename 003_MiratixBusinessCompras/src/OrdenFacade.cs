/*
 * Exposes purchase-order operations. Every public method except Deserialize validates the session,
 * opens a connection into the inherited Connection field, delegates to an OrdenService built on
 * it, closes the connection in finally, and passes errors to HandlException.
 * GenerarDesdeRequisiciones works inside one transaction: it groups requisition lines by supplier,
 * currency and reception center, and through GenerarOrdenCorte it creates, activates and applies
 * one order per group. It commits only when every group succeeds. Connection and Transaction are
 * instance state, so the helper must run while the outer method holds them open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Compras
{
    public class OrdenFacade : DocumentFacade<OrdenInfo, OrdenDetail, OrdenService>
    {
        public OrdenFacade(): base(new OrdenService()) 
        {
        }

        /// <summary>
        /// Deserialize neither validates the session nor opens a connection; it passes whatever
        /// Connection and Transaction the facade currently holds to the service.
        /// </summary>
        public OrdenInfo Deserialize(Guid sessionID, JObject ordenJson)
        {
            OrdenService service = new OrdenService(sessionID, Connection, Transaction);
            OrdenInfo orden = service.Deserialize(ordenJson);
            return orden;
        }

        // Metodo para generar el pdf de la Orden de Compras
        public FileLink GenerarPdf(Guid sessionID, string idOrden)
        {
 
            ValidateSession(sessionID);
            // If the service fails and HandlException returns instead of throwing, the caller gets
            // null.
            FileLink file = null;

            try
            {
                Connection = DataServices.OpenConnection();
                OrdenService service = new OrdenService(sessionID, Connection);
                file = service.GenerarPdf(idOrden);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return file;
        }

        //Metodo para regresar las requisiciones pendientes
        public List<OrdenRequisicionDetail> RequisicionesPendientesList(Guid SessionID, int IdCentral, DateTime FechaIni, DateTime FechaFin)
        {
            ValidateSession(SessionID);
            // This list starts empty and is returned as is if loading fails and HandlException
            // returns.
            List<OrdenRequisicionDetail> requisiciones = new List<OrdenRequisicionDetail>();

            try
            {
                Connection = DataServices.OpenConnection();
                OrdenService service = new OrdenService(SessionID, Connection, Transaction);
                requisiciones = service.RequisicionesPendientesList( IdCentral, FechaIni, FechaFin);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return requisiciones;
        }

        //Metodo para generar la Ordenes de Compras.
        public void GenerarDesdeRequisiciones(Guid SessionID, int IdCentral, int IdDepartamento, List<OrdenRequisicionDetail> Requisiciones, int IdSucursal, int IdEmpresa)
        {
            ValidateSession(SessionID);
            try
            {
                Connection = DataServices.OpenConnection();

                OrdenService OrdenService = new OrdenService(SessionID, Connection, Transaction);

                try
                {
                    // GenerarOrdenCorte builds its own services from the Connection and
                    // Transaction fields, so it must be called after this assignment for its
                    // writes to join the transaction.
                    Transaction = DataServices.BeginTransaction(Connection);
                    
                    // agrupar por proveedores, divisas y centros de recepcion dentro de las requisiciones cargadas
                    var ProvsCentros = Requisiciones.GroupBy(  
                            Order => new { Order.IdProveedor, Order.IdDivisa,
                                Order.IdCentroRecepcion },
                            Order => new { Order })
                        .Select(Grupo => new {
                                IdProveedor = Grupo.Key.IdProveedor,
                                IdDivisa = Grupo.Key.IdDivisa,
                                IdCentroRecepcion = Grupo.Key.IdCentroRecepcion
                            });

                    // One entry comes out per distinct (IdProveedor, IdDivisa, IdCentroRecepcion);
                    // for example, lines for supplier 7 in currencies 1 and 2 at center 3 give two
                    // orders. Each call rescans the full Requisiciones list.
                    foreach (var Oe in ProvsCentros)
                    {
                        GenerarOrdenCorte(SessionID, IdCentral, IdDepartamento, Oe.IdProveedor, 
                            Oe.IdDivisa, Oe.IdCentroRecepcion, Requisiciones, IdSucursal, IdEmpresa
                            );
                    }

                    // The commit runs only after every group's order has been saved, activated and
                    // applied; any exception before it rolls back every order made in this call.
                    Transaction.Commit();
                }
                catch (BusinessException ex)
                {
                    DataServices.RollbackTransaction(Transaction);
                    throw ex;
                }
                catch (Exception ex)
                {
                    DataServices.RollbackTransaction(Transaction);
                    throw ex;
                }
            }
            catch (BusinessException ex)
            {
                // This reads InnerException when present, otherwise the exception's own message.
                throw new BusinessException( (ex.InnerException ?? ex).Message.ToString() );
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        //metodo para realizar Ordenes de Corte a partir de las requisiciones
        private void GenerarOrdenCorte(Guid SessionID, int IdCentral, int IdDepartamento, int IdProveedor,
                                        int IdDivisa, int IdCentroRecepcion, List<OrdenRequisicionDetail> Requisiciones, int IdSucursal, int IdEmpresa)
        {

            // Builds one order header from the group key plus the caller's central, department and
            // branch, and adds one line for each requisition that matches the key.
            OrdenInfo OrdenInf = new OrdenInfo();
            OrdenService OrdenService = new OrdenService(SessionID, Connection, Transaction);

            OrdenInf.IdCentralCompras = IdCentral;
            OrdenInf.IdDepartamento = IdDepartamento;
            OrdenInf.IdProveedor = IdProveedor;
            OrdenInf.IdDivisa = IdDivisa;
            OrdenInf.IdCentroRecepcion = IdCentroRecepcion;
            OrdenInf.IdDocumentoRef = "";
            OrdenInf.IdSucursal = IdSucursal;

            // filtrar requisiciones por proveedor, divisa y centro de recepcion.
            Requisiciones.Where(req => req.IdProveedor == IdProveedor &&
                                       req.IdDivisa == IdDivisa &&
                                       req.IdCentroRecepcion == IdCentroRecepcion).ToList().ForEach(item =>
            {
                OrdenDetail newCompra;
                CostoInfo costi;
                ArticuloService ArticuloServ = new ArticuloService(SessionID, Connection, Transaction);

                // A line with IdArticulo greater than 0 becomes an article line priced by article,
                // unit, supplier and company. Any other line, including one with IdArticulo 0,
                // becomes a service line priced by the service's CalcularCosto with a last
                // argument of 0.
                if (item.IdArticulo > 0)
                {
                    newCompra = new OrdenDetailArticulo();
                    ((OrdenDetailArticulo)newCompra).IdArticulo = item.IdArticulo;
                    ((OrdenDetailArticulo)newCompra).IdUnidadMedida = item.IdUnidadMedida;
                    costi = ArticuloServ.CalcularCosto(item.IdArticulo, item.IdUnidadMedida, IdProveedor, IdEmpresa);
                }
                else
                {
                    newCompra = new OrdenDetailServicio();
                    ((OrdenDetailServicio)newCompra).IdServicio = item.IdServicio;
                    ServicioService ServicioServ = new ServicioService(SessionID, Connection, Transaction);
                    costi = ServicioServ.CalcularCosto(item.IdServicio, IdProveedor, IdEmpresa, 0);
                }

                newCompra.Cantidad = item.Cantidad;
                // Unit cost, taxes and discounts come from the computed CostoInfo, not from the
                // requisition; from the requisition the line copies only its quantity and
                // references.
                newCompra.CostoUnitario = costi.CostoBase;

                newCompra.Impuestos = costi.Impuestos;
                newCompra.Descuentos = costi.Descuentos;
                
                // Datos de la requisicion
                newCompra.IdRequisicion = item.IdRequisicion;
                newCompra.FechaRequisicion = item.FechaRequisicion;
                newCompra.IdDepartamento = item.IdDepartamento;
                newCompra.IdPresupuesto = item.IdPresupuesto;
                newCompra.IdCategoriaPresupuestal = item.IdCategoriaPresupuestal;

                // Each line's tracked state is set to added before it joins the order's Details.
                newCompra.SetAdded();
                OrdenInf.Details.Add(newCompra);
            });

            //insertamos la Orden Compra
            OrdenInf = OrdenService.Update(OrdenInf);
            //Activa Orden de Compra
            OrdenService.Activate(OrdenInf.Identity);
            OrdenService.NextStep(OrdenInf.Identity, "APPLY");
        }

        /// <summary>
        /// Opens a connection with no transaction, and returns null if the lookup fails and
        /// HandlException returns.
        /// </summary>
        public ComprobanteFiscalInfo GetComprobanteRelacionado(Guid SessionID, string IdOrden)
        {
            ValidateSession(SessionID);
            ComprobanteFiscalInfo comprobante = null;

            try
            {
                Connection = DataServices.OpenConnection();
                OrdenService service = new OrdenService(SessionID, Connection);
                comprobante = service.GetComprobanteRelacionado(IdOrden);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return comprobante;
        }
    }
}
