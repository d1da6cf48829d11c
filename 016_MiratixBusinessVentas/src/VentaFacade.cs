/*
 * Serves sales operations to session holders: most methods validate the session, open their own
 * connection into the shared Connection property, build a VentaService on it, delegate, and close
 * the connection in a finally block. Errors go to HandlException; if that returns, the method
 * returns its result variable, which stays null when the service call failed. SaveAndApply alone
 * begins a transaction, chaining the sale update, an optional inventory exit and the receivable
 * under one commit or rollback. Deserialize opens nothing and reuses the facade's current
 * connection state.
 */
using Miratix.Business.Inventario;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Ventas
{
    public class VentaFacade : DocumentFacade<VentaInfo, VentaDetail, VentaService>
    {
        public VentaFacade() : base(new VentaService()) { }
        public VentaInfo Deserialize(Guid sessionID, JObject ventaJson)
        {
            // Uses the facade's existing Connection and Transaction without opening or closing
            // them, so the caller decides what they are.
            VentaService service = new VentaService(sessionID, this.Connection, this.Transaction);
            VentaInfo venta = service.Deserialize(ventaJson);

            return venta;
        }
        /// <summary>
        ///  Extrae la version basica de las ventas realizadas en la sucursal contiene MASTER: idVenta Y detail estadoVenta Y MonedaCodigo
        /// </summary>
        /// <param name="sessionID"></param>
        ///<param name="idBranch"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public List<VentaItem> BuscarVentas(Guid sessionID, int idBranch, string keyword)
        {
            // Runs before the try block, so a failed session check is not routed through
            // HandlException and no connection is opened.
            ValidateSession(sessionID);

            List<VentaItem> ventasList = null;
            try
            {
                // Assigning the shared Connection property is what lets the finally block close
                // the connection this call opened; the service gets no transaction.
                Connection = DataServices.OpenConnection();

                VentaService service = new VentaService(sessionID, Connection);
                ventasList = service.BuscarVentas(idBranch, keyword);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            
            return ventasList;
        }
        public override void NextStep<TData>(Guid sessionID, string documentID, int idWorkflowStep, TData data)
        {
            // The session is checked here before the base workflow step runs, so an invalid
            // session stops the step first.
            ValidateSession(sessionID);
            base.NextStep<TData>(sessionID, documentID, idWorkflowStep, data);
        }

        ///<summary>
        ///Busca documento y lo transforma en pdf regresa direccion en tu file
        ///</summary>
        public FileLink GenerarPdfFactura(Guid sessionID, string idVenta)
        {
            ValidateSession(sessionID);

            // Remains null if opening the connection or generating the PDF throws, so callers must
            // allow a null FileLink.
            FileLink file = null;
            try
            {
                Connection = DataServices.OpenConnection();

                VentaService service = new VentaService(sessionID, Connection);
                file = service.GenerarPdfFactura(idVenta);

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
        ///<summary>
        ///Busca el xml de la factura del documento y regresa direccion en tu file
        ///</summary>
        public FileLink GetXmlFactura(Guid sessionID, string idVenta)
        {
            ValidateSession(sessionID);

            // As in GenerarPdfFactura, a failure leaves this null.
            FileLink file = null;
            try
            {
                Connection = DataServices.OpenConnection();

                VentaService service = new VentaService(sessionID, Connection);
                file = service.GetXmlFactura(idVenta);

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
        
        
        /// <summary>
        /// Extrae en un datatable los registros del historico de ventass que correspond a la sucursal 
        /// para cada dia de un periodo
        /// </summary>
        /// <param name="sessionID">Sesion en la que se solicita el servicio</param>
        /// <param name="idSucursal">id de la sucursal</param>
        /// <param name="fechaInicial">Fecha Inicial del periodo</param>
        /// <param name="fechaFinal">Fecha final del periodo</param>
        /// <returns></returns>
        public DataTable LoadEstadisticaPeriodo(Guid sessionID, int idSucursal, DateTimeOffset fechaInicial, DateTimeOffset fechaFinal)
        {
            ValidateSession(sessionID);

            DataTable estadistica = null;
            try
            {
                Connection = DataServices.OpenConnection();

                VentaService service = new VentaService(sessionID, Connection);
                estadistica = service.LoadEstadisticaPeriodo( idSucursal,fechaInicial, fechaFinal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return estadistica;
        }



        /// <summary>
        /// Writes the sale and its effects together: a failure in any step rolls back all of them,
        /// and nothing is committed partially.
        /// </summary>
        public VentaInfo SaveAndApply(Guid sessionID, VentaInfo Venta, Dictionary<string, object> Cobro)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                // The inner catch rolls back and rethrows, so the outer catch still hands the
                // error to HandlException and the outer finally closes the connection.
                try
                {
                    //Preparar el servicio y comenzar la transaccion
                    this.Transaction = DataServices.BeginTransaction(this.Connection);
                    // The service shares the one Connection and Transaction, so the update,
                    // inventory exit and receivable commit or roll back as a unit.
                    VentaService service = new VentaService(sessionID, this.Connection, this.Transaction);

                    //1. Guardar la venta
                    Venta = service.Update(Venta);

                    //2. Aplicar salida en Inventario
                    if (Venta.UnidadNegocio.AfectarInventario && Venta.UnidadNegocio.AfectarInvLinea)
                    {
                        // Reached only when both AfectarInventario and AfectarInvLinea are true;
                        // otherwise no inventory exit is written and only the sale and receivable
                        // are saved.
                        var concepService = new ConceptoService(sessionID, this.Connection, this.Transaction);
                        ConceptoInfo concepto = concepService.GetDetailByTag("SALES_SALIDA_VENTA");
                        // A missing SALES_SALIDA_VENTA concept throws BusinessException, which
                        // rolls back the update already made in this transaction.
                        if (concepto != null)
                            service.GenerarSalida(Venta, concepto.Identity,  Venta.Identity,Venta.FechaSys);
                        else
                            throw new BusinessException("No se configuró el concepto de inventario para salidas por venta.");
                    }

                    //3. modificar los saldos de la CXCobrar y autorizar el pago total o parcial
                    service.GenerarCuentaPorCobrar(Venta, Cobro);


                    // Reached only when every prior step finished without throwing.
                    this.Transaction.Commit();
                }
                catch (Exception)
                {
                    // A bare throw keeps the original exception and stack trace for the outer
                    // catch.
                    DataServices.RollbackTransaction(this.Transaction);
                    throw;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            // This is the object Update returned; if Update itself threw, the caller's original
            // object comes back, and if a later step threw, the returned object reflects a write
            // that was rolled back.
            return Venta;
        }

        public DataSet loadPrintTicketInfo(Guid sessionID, VentaInfo Venta)
        {
            ValidateSession(sessionID);

            // Created before the try, so on failure the caller receives an empty or partly filled
            // DataSet instead of null.
            DataSet dataset = new DataSet();
            try
            {
                this.Connection = DataServices.OpenConnection();

                // No transaction is begun here; the service receives whatever Transaction the
                // facade currently holds.
                VentaService service = new VentaService(sessionID, this.Connection, this.Transaction);
                DataTable table = service.LoadPrintTicketInfo(Venta.Identity);

                dataset.Tables.Add(table);

                // Added after the ticket table, so the ticket data is table 0 and the locations
                // for the sale's warehouse are table 1.
                DataTable tableUbicacion = service.LoadPrintUbicaciones(Venta.Identity, Venta.IdAlmacen);
                dataset.Tables.Add(tableUbicacion);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }


            return dataset;
        }
        
        /// <summary>
        /// Regresa el formato byte de la factura basado en la pagina json
        /// </summary>
        ///<param name="sessionID">Sesion</param>
        /// <param name="idVenta">id de la venta</param>
        /// <returns></returns>
        public byte[] GetFormatoVenta(Guid sessionID, string idVenta)
        {
            ValidateSession(sessionID);           
            // Stays null if the format cannot be produced, so callers must check before writing
            // the bytes.
            byte[] file = null;
            try
            {
                Connection = DataServices.OpenConnection();

                VentaService service = new VentaService(sessionID, Connection);


                file =service.GetFormatoVenta(idVenta);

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

        
    }
}
