/*
 * Handles voucher cancellation requests: it turns pending request UUIDs into stored request rows,
 * sends an acceptance or rejection for a stored request and records the outcome, and runs paged
 * searches over the request listing function. Each method works through the Connection and
 * Transaction given to the constructor, including the ComprobanteFiscalService and SearchManager
 * instances it creates, so all writes share the caller's transaction. Database failures reach
 * callers as BusinessException, and an existing BusinessException is rethrown as it is instead of
 * being wrapped again.
 */
using System;
using System.Data;

namespace Miratix.Business.Contabilidad
{
    using Miratix.Data;
    using Miratix.Kernel;
    using Miratix.Kernel.Business;
    using Miratix.Kernel.Search;
    using Miratix.Kernel.Tracing;

    public class CancelacionSolicitudService : Service
    {
        /// <summary>
        /// A request row is saved for every pending UUID, even when its voucher cannot be found;
        /// such rows have no voucher ID or voucher date.
        /// </summary>
        public void DownloadPeticionesPendientes(int idCompany)
        {
            try
            {
                var mgr = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                var peticiones = mgr.GetPeticionesPendientes(idCompany);
                foreach (var uuid in peticiones)
                {
                    ComprobanteFiscalInfo comprobante = null;
                    try
                    {
                        var comprobanteService = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                        // Any exception from this lookup is treated as a missing voucher: the UUID
                        // is recorded and logged, and the loop continues with a null voucher.
                        comprobante = comprobanteService.GetDetailByUUID(uuid);
                    }
                    catch
                    {
                        // If this insert fails, its BusinessException escapes the loop, and the
                        // remaining UUIDs are not processed.
                        UpdateComprobanteFaltante(uuid, idCompany);
                        EventLog.WriteEntry($"El comprobante fiscal con el folio [{uuid}] no se encuentra en el sistema", EventLogType.Error);
                    }

                    var info = new CancelacionSolicitudInfo
                    {
                        UUID = uuid,
                    };
                    if(comprobante != null)
                    {
                        info.IdComprobante = comprobante.Identity;
                        info.FechaComprobante = comprobante.FechaSys;
                    }
                    // Fecha holds today's date with no time part, while CreateDate keeps the full
                    // timestamp with its offset.
                    info.Fecha = DateTime.Now.Date;
                    info.CreateDate = DateTimeOffset.Now;
                    Update(info);
                }

            }
            catch (BusinessException businessException)
            {
                throw businessException;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al descargar las peticiones pendientes", ex);
            }

        }

        /// <summary>
        /// Records a UUID that has no matching voucher, together with the company and the current
        /// time.
        /// </summary>
        public void UpdateComprobanteFaltante(string uuid, int idCompany)
        {
            try
            {
                var sp = new StoredProcedure("Accounting", "ComprobantesFaltantesINS",
                                                Connection, Transaction);
                sp.Parameters.Add("@UUID", DbType.String).Value = uuid;
                sp.Parameters.Add("@CreateDate", DbType.DateTimeOffset).Value = DateTimeOffset.Now;
                sp.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idCompany;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar el comprobante faltante", ex);
            }
        }

        /// <summary>
        /// Loads the request (which throws if it does not exist) and sends the decision for its
        /// single UUID. It then always stores an outcome row, and only on success marks the request
        /// as notified. For example, a successful call with aceptar false stores Notificado true
        /// and Rechazada true.
        /// </summary>
        public void AceptarRechazarSolicitud(int idSucursal, bool aceptar, int idCancelacionSolicitud)
        {
            try
            {
                var detail = GetDetail(idCancelacionSolicitud);
                var error = string.Empty;
                var responseB64 = string.Empty;
                // Set through the out parameter; it stays 0 if the call throws before assigning
                // it.
                var idAcuse = 0;

                try
                {
                    var mgr = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                    mgr.AcetparRechazarSolicitud(idSucursal, aceptar, new[] { detail.UUID }, out idAcuse, detail.IdComprobante, detail.FechaComprobante);
                }
                catch (BusinessException ex)
                {
                    // For a BusinessException only the message is kept; for other exceptions the
                    // text includes the full ToString output with the stack.
                    error = ex.Message;
                    throw ex;
                }
                catch (Exception ex)
                {
                    error = ex.ToString();
                    throw ex;
                }
                finally
                {
                    // This runs on both success and failure, so a failed attempt is recorded
                    // before the exception propagates.
                    var acuse = new AceptacionRechazoAcuseInfo
                    {
                        IdCancelacionSolicitud = detail.IdCancelacionSolicitud,
                        IdAcuse = idAcuse,
                        Error = error != string.Empty,
                        ErrorText = error
                    };
                    UpdateAceptacionRechazo(acuse);
                    if (string.IsNullOrEmpty(error))
                    {
                        detail.Notificado = true;
                        detail.Rechazada = !aceptar;
                        Update(detail);
                    }
                }

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al envar la aceptación y/o rechazo de cancelación", exception);
            }
        }

        /// <summary>
        /// Inserts one outcome row that links the request to the acknowledgement ID, with the error
        /// flag and text.
        /// </summary>
        public void UpdateAceptacionRechazo(AceptacionRechazoAcuseInfo info)
        {
            try
            {
                var sp = new StoredProcedure("Accounting", "AceptacionRechazoAcusesINS",
                                                Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.Int32).Value = info.IdAceptacionCancelacionAcuse;
                sp.Parameters.Add("@IdCancelacionSolicitud", DbType.Int32).Value = info.IdCancelacionSolicitud;
                sp.Parameters.Add("@IdAcuse", DbType.Int32).Value = info.IdAcuse;
                sp.Parameters.Add("@Error", DbType.Boolean).Value = info.Error;
                sp.Parameters.Add("@ErrorText", DbType.String).Value = info.ErrorText;
                sp.Parameters.Add("@CreateDate", DbType.DateTimeOffset).Value = info.CreateDate;
                sp.Execute();
                info.IdAceptacionCancelacionAcuse = (int)sp.Parameters["@ID"].Value;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al guardar el acuse de aceptacitón y/o rechazo", exception);
            }
        }

        public CancelacionSolicitudService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base(sessionID, connection, transaction)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// The current ID goes in as an input-output value, and the ID returned by the procedure is
        /// written onto the same instance, which is then returned.
        /// </summary>
        public CancelacionSolicitudInfo Update(CancelacionSolicitudInfo info)
        {
            try
            {
                var sp = new StoredProcedure("Accounting", "CancelacionesSolicitudesUPD",
                                                Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = info.IdCancelacionSolicitud;
                sp.Parameters.Add("@Fecha", DbType.DateTime).Value = info.Fecha;
                sp.Parameters.Add("@UUID", DbType.String).Value = info.UUID;
                sp.Parameters.Add("@Rechazada", DbType.Boolean).Value = info.Rechazada;
                sp.Parameters.Add("@IdComprobante", DbType.String).Value = info.IdComprobante;
                // Dates before 1900, such as the default left when no voucher was found, are
                // stored as NULL, and GetDetail maps NULL back by leaving the default.
                if (info.FechaComprobante.Year < 1900)
                    sp.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = System.DBNull.Value;
                else
                    sp.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = info.FechaComprobante;
                sp.Parameters.Add("@Notificado", DbType.Boolean).Value = info.Notificado;
                sp.Parameters.Add("@CreateDate", DbType.DateTimeOffset).Value = info.CreateDate;
                sp.Execute();
                var id = (int)sp.Parameters["@ID"].Value;
                info.IdCancelacionSolicitud = id;
                return info;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la solicitud de cancelación", ex);
            }
        }

        public CancelacionSolicitudInfo GetDetail(int idCancelacionSolicitud)
        {
            try
            {
                var sp = new FunctionSQL("Accounting", "fxCancelacionesSolicitudesSEL",
                                                Connection, Transaction);
                sp.Parameters.Add("@IdCancelacionSolicitud", DbType.Int32).Value = idCancelacionSolicitud;
                var dt = sp.GetTable();
                // This BusinessException is also caught by the catch below and wrapped again with
                // the general query message.
                if (dt.Rows.Count == 0)
                {
                    throw new BusinessException($"No se encontró la solicitud de cancelación con el identificador {idCancelacionSolicitud}");
                }
                // Only the first row is used when the function returns more than one.
                var tR = dt.Rows[0];
                var item = new CancelacionSolicitudInfo
                {
                    IdCancelacionSolicitud = (int)tR["IdCancelacionSolicitud"],
                    Fecha = (DateTime)tR["Fecha"],
                    UUID = tR["UUID"].ToString(),
                    Rechazada = (bool)tR["Rechazada"],
                    IdComprobante = tR["IdComprobante"].ToString(),
                    Notificado = (bool)tR["Notificado"],
                    CreateDate = (DateTimeOffset)tR["CreateDate"]
                };
                // A NULL voucher date leaves FechaComprobante at its default value.
                if (tR["FechaComprobante"] != DBNull.Value)
                    item.FechaComprobante = (DateTime)tR["FechaComprobante"];
                return item;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los comprobantes pendientes de cancelar", ex);
            }
        }

        public void AcceptarSolicitud(int idCancelacionSolicitud)
        {
            try
            {

            }
            catch (BusinessException businessException)
            {
                throw businessException;
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al aceptar la solicitud de cancelación", exception);
            }
        }

        /// <summary>
        /// Counts rows of the listing function for the branch and conditions, with the manager's
        /// local cache turned off.
        /// </summary>
        public int GetTotalRecords(int idBranch, SearchConditionCollection conditions)
        {
            var mgr = new Kernel.Search.SearchManager(SessionID, Connection, Transaction);
            mgr.UseLocalCache = false;

            return mgr.GetTotalRecords("Accounting.fxCancelacionesSolicitudesLST",
                idBranch, conditions);
        }

        /// <summary>
        /// Uses the same listing function and conditions as GetTotalRecords, so page counts and
        /// record counts match for the same filter.
        /// </summary>
        public int GetNumberOfPages(int idBranch, Kernel.Search.SearchConditionCollection conditions)
        {
            var mgr = new Kernel.Search.SearchManager(SessionID, Connection, Transaction);
            mgr.UseLocalCache = false;

            return mgr.GetNumberOfPages("Accounting.fxCancelacionesSolicitudesLST",
                   idBranch, conditions);
        }

        /// <summary>
        /// Returns one page of the listing function, filtered and sorted, with the manager's local
        /// cache turned off.
        /// </summary>
        public System.Data.DataTable Search(int idBranch, Kernel.Search.SearchConditionCollection conditions, Kernel.Search.SortOrderCollection sortOrder, int page, int pageSize)
        {
            var mgr = new Kernel.Search.SearchManager(SessionID, Connection, Transaction);
            mgr.UseLocalCache = false;

            return mgr.Search("Accounting.fxCancelacionesSolicitudesLST",
                idBranch, conditions, sortOrder, page, pageSize);
        }
    }
}
