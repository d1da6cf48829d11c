/*
 * Manages solicitud vacacional documents: it saves header and per-period detail rows through
 * stored procedures, and it applies or reverses their effects when document activities run.
 * CalcularRangoVacacional splits a requested range across vacation periods and counts days against
 * the sucursal's calendar. The DISCOUNT activity checks those days and charges them to each
 * period. The KARDEX activity rewrites the employee's attendance kardex and adds checador events.
 * CancelActivity reverses each of these. Every helper service is built on this instance's
 * SessionID, Connection and Transaction, so their work runs on the same connection and
 * transaction.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using static Miratix.Kernel.Server;
using System.Data;
using Miratix.Kernel.General;
using Miratix.Data;

namespace Miratix.Business.RH
{
    public class SolicitudVacacionalService : DocumentService<SolicitudVacacionalInfo, SolicitudVacacionalDetail>
    {
        /// <summary>
        /// fechaCount carries over between periods. Each period's detail starts where the previous
        /// one stopped and runs to the earlier of FechaFin and the period's FechaMax. Example: a
        /// range of days 1–5, a first period with FechaMax day 3, and a non-habil day 2 give a
        /// first detail for days 1–3 with 2 Dias and a second detail for days 4–5 with 2 Dias. Once
        /// the range is used up, any remaining period still gets a detail whose loop never runs, so
        /// it has 0 Dias.
        /// </summary>
        public List<SolicitudVacacionalDetail> CalcularRangoVacacional(int IdEmpleado, DateTime FechaIni, DateTime FechaFin, int IdSucursal, bool Regenerar, bool Manual)
        {
            List<SolicitudVacacionalDetail> Details = new List<SolicitudVacacionalDetail>();

            var periodoService = new Tiempo.PeriodoVacacionalService(SessionID, Connection, Transaction);
            var Periodos = periodoService.Generar(IdEmpleado, FechaIni, FechaFin, Regenerar, Manual);

            var sucursalService = new SucursalService(SessionID, Connection, Transaction);
            var sucursal = sucursalService.GetDetailFromCache(IdSucursal);

            var calendarioService = new CalendarioService(SessionID, Connection, Transaction);
            var Fechas = calendarioService.GetFechas(sucursal.IdCalendario);

            var fechaCount = FechaIni;
            Periodos.ForEach(Periodo =>
            {
                SolicitudVacacionalDetail solicitud = new SolicitudVacacionalDetail();
                solicitud.FechaIni = fechaCount;
                solicitud.PeriodoVacacional = Periodo;
                // A date missing from the calendar counts as a day; a listed date counts only when
                // it is Habil. FechaFin ends up on the last date visited.
                while (fechaCount <= FechaFin && fechaCount <= Periodo.FechaMax)
                {
                    var diaPeriodo = Fechas.Find(Dia => Dia.Fecha == fechaCount);
                    if (diaPeriodo == null)
                        solicitud.Dias++;
                    else if (diaPeriodo.Habil) solicitud.Dias++;

                    solicitud.FechaFin = fechaCount;
                    fechaCount = fechaCount.AddDays(1);
                }
                solicitud.SetModified();
                Details.Add(solicitud);
            });

            return Details;
        }

        /// <summary>
        /// For each detail, the days already authorized plus the requested days must not exceed
        /// DiasDisfrute. Example: 10 authorized plus 6 requested against 15 is rejected with
        /// "(16/15)". The overlap check then runs once per detail with the same document identity.
        /// Periods charged by earlier details have already been updated through Afectar when a
        /// later detail throws.
        /// </summary>
        public void Descontar(SolicitudVacacionalInfo Document)
        {
            Document.Details.ForEach(detail =>
            {
                if ((detail.PeriodoVacacional.DiasAutorizados + detail.Dias) > detail.PeriodoVacacional.DiasDisfrute)
                    throw new BusinessException("Se esta tratando de utilizar mas dias que los disponibles. (" + (detail.PeriodoVacacional.DiasAutorizados + detail.Dias).ToString() + "/" + detail.PeriodoVacacional.DiasDisfrute + ")");

                if (ValidarRepeticiones(Document.Identity))
                {
                    var service = new Tiempo.PeriodoVacacionalService(SessionID, Connection, Transaction);
                    service.Afectar(detail.PeriodoVacacional.ID, detail.Dias);
                }
                else
                    throw new BusinessException("Existe una solicitud vacacional para este empleado que se sobrepone con dias definidos en el periodo de esta solicitud");
            });
        }
        /// <summary>
        /// Returns false as soon as the SolicitudesVacacionalesValid procedure returns any row, and
        /// true when it returns none. Exceptions are rethrown to the caller.
        /// </summary>
        public bool ValidarRepeticiones(string IdSolicitudVacacional)
        {
            bool Continuar = true;
            try
            {
                StoredProcedure spr = new StoredProcedure("RH", "SolicitudesVacacionalesValid", Connection, Transaction);
                spr.Parameters.Add("@IdSolicitudVacacional", DbType.String).Value = IdSolicitudVacacional;
                var result = spr.GetTable();

                if (result.Rows.Count > 0)
                {
                    return Continuar = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Continuar;
        }
        /// <summary>
        /// Reverses Descontar by calling Afectar with each detail's Dias negated, for example 5
        /// becomes -5. No limit or overlap check is made.
        /// </summary>
        public void DescontarCancel(SolicitudVacacionalInfo Document)
        {
            Document.Details.ForEach(detail =>
            {
                var service = new Tiempo.PeriodoVacacionalService(SessionID, Connection, Transaction);
                service.Afectar(detail.PeriodoVacacional.ID, detail.Dias * -1);
            });
        }

        /// <summary>
        /// Deletes every kardex row for the employee in the range, whatever its Folio, then writes
        /// one manual row per day with this solicitud as Folio. The status is "V", or "D" when the
        /// calendar lists the day as non-habil; days missing from the calendar stay "V". Example:
        /// three days with a non-habil middle day give V, D, V. Each day also gets restricting
        /// checador events, and the day after FechaFin gets a non-restricting one.
        /// </summary>
        public void AfectarKardex(SolicitudVacacionalInfo Solicitud)
        {
            var sucursalService = new SucursalService(SessionID, Connection, Transaction);
            var sucursal = sucursalService.GetDetailFromCache(Solicitud.IdSucursal);

            var calendarioService = new CalendarioService(SessionID, Connection, Transaction);
            var Fechas = calendarioService.GetFechas(sucursal.IdCalendario);

            var KdxSvc = new KardexAsistenciaService(SessionID, Connection, Transaction);
            var Kardex = KdxSvc.GetKardexAsistencia(Solicitud.IdEmpleado, Solicitud.FechaIni, Solicitud.FechaFin);
            Kardex.ForEach(kdx =>
            {
                KdxSvc = new KardexAsistenciaService(SessionID, Connection, Transaction);
                KdxSvc.DeleteKardexAsistencia(kdx);
            });

            DateTime FechaCount = Solicitud.FechaIni;
            while (FechaCount <= Solicitud.FechaFin)
            {
                string Estatus = "V";
                var Dia = Fechas.Find(Fec => Fec.Fecha == FechaCount);
                if (Dia != null)
                    if (!Dia.Habil) Estatus = "D";

                KdxSvc = new KardexAsistenciaService(SessionID, Connection, Transaction);
                var kardex = new KardexAsistenciaInfo()
                {
                    IdEmpleado = Solicitud.IdEmpleado,
                    Fecha = FechaCount,
                    Estatus = Estatus,
                    Folio = Solicitud.Identity,
                    Manual = true
                };

                kardex = KdxSvc.Update(kardex);

                AddEventosEmpleado(Solicitud.IdEmpleado, FechaCount, true);

                FechaCount = FechaCount.AddDays(1);
            }

            //Agregar evento de disponible

            AddEventosEmpleado(Solicitud.IdEmpleado, Solicitud.FechaFin.AddDays(1), false);
        }

        /// <summary>
        /// Deletes only the kardex rows whose Folio is this solicitud, then saves an evaluation
        /// over the range with period, checada and kardex regeneration turned on. The event query
        /// reaches the day after FechaFin, the day on which AfectarKardex adds its final event.
        /// Events not yet applied are switched off; an applied event throws, after any earlier
        /// events in the list have already been switched off.
        /// </summary>
        public void AfectarKardexCNL(SolicitudVacacionalInfo Solicitud)
        {
            var KdxSvc = new KardexAsistenciaService(SessionID, Connection, Transaction);
            var Kardex = KdxSvc.GetKardexAsistencia(Solicitud.IdEmpleado, Solicitud.FechaIni, Solicitud.FechaFin);
            var ChecadorSvc = new ChecadorService(SessionID, Connection, Transaction);

            Kardex.ForEach(kdx =>
            {
                if (kdx.Folio == Solicitud.Identity)
                {
                    KdxSvc.DeleteKardexAsistencia(kdx);
                }
            });

            var EvKardexService = new EvaluacionKardexService(SessionID, Connection, Transaction);
            var Evaluacion = new EvaluacionKardexInfo()
            {
                FechaIni = Solicitud.FechaIni,
                FechaFin = Solicitud.FechaFin,
                IdEmpleado = Solicitud.IdEmpleado,
                RegenerarPeriodo = true,
                RegenerarChecada = true,
                RegenerarKardex = true
            };

            EvKardexService.Update(Evaluacion);

            List<EventosUsuarioInfo> Eventos = ChecadorSvc.GetEventosEmpleado(Solicitud.IdEmpleado, Solicitud.FechaIni, Solicitud.FechaFin.AddDays(1));
            Eventos.ForEach(evento =>
            {
                if (!evento.Aplicado)
                    ChecadorSvc.EventoStatus(evento.IdEventoUsuario, false, evento.IdUser);
                else
                    throw new BusinessException("Existen eventos ya aplicados que intentan ser cancelados");
            });
        }

        /// <summary>
        /// Saves one active event for each checador linked to the employee, using that checador's
        /// Codigo and the message "Vacaciones". An employee with no checadores gets no events.
        /// </summary>
        private void AddEventosEmpleado(int IdEmpleado, DateTime Fecha, bool Restringir)
        {
            var ChecadorSvc = new ChecadorService(SessionID, Connection, Transaction);
            var Checadores = ChecadorSvc.GetChecadoresByEmpleado(IdEmpleado);
            Checadores.ForEach(Checador =>
            {
                var Evento = new EventosUsuarioInfo
                {
                    Fecha = Fecha
                    ,
                    IdEmpleado = IdEmpleado
                    ,
                    Codigo = Checador.Codigo
                    ,
                    IdChecador = Checador.IdChecador
                    ,
                    Restringir = Restringir
                    ,
                    Activo = true
                    ,
                    Mensaje = "Vacaciones"
                };
                ChecadorSvc.SaveEventoUsuario(Evento);
            });
        }

        /// <summary>
        /// Connection and Transaction are stored so that every helper service created in this class
        /// uses them. The shorter constructors pass null for the transaction, or for both
        /// connection and transaction.
        /// </summary>
        public SolicitudVacacionalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("RH", "SolicitudesVacacionales", "SolicitudesVacacionalesDet", "RH_VACATION_REQUEST", "IdSolicitudVacacional", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public SolicitudVacacionalService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public SolicitudVacacionalService(Guid sessionID)
            : this(sessionID, null) { }

        internal SolicitudVacacionalService()
            : this(Guid.Empty) { }

        public override SolicitudVacacionalInfo Create()
        {
            return new SolicitudVacacionalInfo();
        }

        /// <summary>
        /// Header fields are read from DocInfo after the base load; each cast throws if its column
        /// is null or of another type.
        /// </summary>
        public override SolicitudVacacionalInfo GetDetail(string documentId)
        {
            var solicitud = base.GetDetail(documentId);
            solicitud.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            solicitud.IdEmpleado = (int)DocInfo["IdEmpleado"];
            solicitud.FechaIni = (DateTime)DocInfo["FechaIni"];
            solicitud.FechaFin = (DateTime)DocInfo["FechaFin"];
            solicitud.IdAutorizacion = (int)DocInfo["IdAutorizacion"];
            return solicitud;
        }

        /// <summary>
        /// The header parameters are added to SPUpdate before base.Update runs it.
        /// </summary>
        public override SolicitudVacacionalInfo Update(SolicitudVacacionalInfo solicitudVacacional)
        {
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = solicitudVacacional.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = solicitudVacacional.IdEmpleado;
            SPUpdate.Parameters.Add("@FechaIni", DbType.DateTime).Value = solicitudVacacional.FechaIni;
            SPUpdate.Parameters.Add("@FechaFin", DbType.DateTime).Value = solicitudVacacional.FechaFin;
            SPUpdate.Parameters.Add("@TotalDias", DbType.Int32).Value = solicitudVacacional.TotalDias;
            return base.Update(solicitudVacacional);
        }

        public override SolicitudVacacionalDetail CreateDetail()
        {
            return new SolicitudVacacionalDetail();
        }

        /// <summary>
        /// Runs one stored procedure call per detail, linking the detail to the document identity
        /// and to its period's ID, with FechaSys taken from the document.
        /// </summary>
        protected override void UpdateDetail(SolicitudVacacionalInfo document, SolicitudVacacionalDetail docDetail)
        {
            StoredProcedure spr = new StoredProcedure("RH", "SolicitudesVacacionalesDetUPD", Connection, Transaction);
            spr.Parameters.Add("@ID", DbType.Int32).Value = docDetail.ID;
            spr.Parameters.Add("@IdSolicitudVacacional", DbType.String).Value = document.Identity;
            spr.Parameters.Add("@IdPeriodoVacacional", DbType.Int32).Value = docDetail.PeriodoVacacional.ID;
            spr.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            spr.Parameters.Add("@FechaIni", DbType.DateTime).Value = docDetail.FechaIni;
            spr.Parameters.Add("@FechaFin", DbType.DateTime).Value = docDetail.FechaFin;
            spr.Parameters.Add("@Dias", DbType.Int32).Value = docDetail.Dias;
            spr.Execute();
        }

        /// <summary>
        /// After the base mapping, each detail's PeriodoVacacional is loaded by its
        /// IdPeriodoVacacional, with one lookup per detail. Descontar and DescontarCancel read
        /// PeriodoVacacional, so they need these objects to be filled in.
        /// </summary>
        protected override void MapDetails(SolicitudVacacionalInfo document, DataTable details)
        {
            base.MapDetails(document, details);
            document.Details.ForEach(det =>
            {
                var service = new Tiempo.PeriodoVacacionalService(SessionID, Connection, Transaction);
                det.PeriodoVacacional = service.GetDetail(det.IdPeriodoVacacional);
            });
        }


        /// <summary>
        /// The two tags are checked independently; any other tag does nothing.
        /// </summary>
        protected override void ApplyActivity(SolicitudVacacionalInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "DISCOUNT")
            {
                Descontar(document);
            }
            if (activity.Tag == "KARDEX")
            {
                AfectarKardex(document);
            }
        }

        /// <summary>
        /// Mirrors ApplyActivity: DISCOUNT gives the charged days back and KARDEX removes this
        /// solicitud's kardex rows and events.
        /// </summary>
        protected override void CancelActivity(SolicitudVacacionalInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "DISCOUNT")
            {
                DescontarCancel(document);
            }
            if (activity.Tag == "KARDEX")
            {
                AfectarKardexCNL(document);
            }
        }
    }
}
