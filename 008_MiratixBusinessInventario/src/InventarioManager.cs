/*
 * Splits inventory document lines into per-lot or per-serial lines after checking stock, and
 * schedules a provision-adjustment job. Lotificar groups unassigned, non-deleted lines by stock
 * article and checks their base-unit total against stock. For lot-managed articles it deletes
 * those lines and calls AgregarSeries or AgregarLotes, which append new lines to the same list.
 * All services share the manager's session, connection and transaction, so every stock read and
 * change runs in the caller's transaction. JobAjusteProvision is a separate queue job that
 * enqueues itself under its TAG with the current date as its parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Miratix.Kernel;



using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Tracing;

using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Generic over the line type so any document whose lines implement ILoteDetail can be split
    /// into lots. The lines are built through the createDetail factory passed in.
    /// </summary>
    public class InventoryManager<TDetail>: Service
        where TDetail: ILoteDetail
    {
        public InventoryManager(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
           base(sessionID, connection, transaction)
        { }

        /// <summary>
        /// Mutates details in place by deleting grouped lines and appending replacements. Throws
        /// BusinessException before touching an article whose availability is short, but articles
        /// handled earlier in the loop stay changed.
        /// </summary>
        public void Lotificar(List<TDetail> details, int idAlmacen, Func<TDetail> createDetail, bool ConsumirReserva)
        {
            // Totals are in base units, for example 2 lines of 3 boxes with Factor 12 give 72.
            // Only lines with IdLote 0 are taken, so lines already tied to a lot are left alone.
            // GroupBy buffers the whole list on first enumeration, so lines appended inside the
            // loop are not regrouped.
            var detallesAgrupados = details
                                .Where(d => d.State != "DELETED" && d.IdLote == 0)
                                .GroupBy(d => d.ArticuloStock.Identity)
                                .Select(g => new { IdArticuloStock = g.Key, Detalles = g.ToList(), Total = g.Sum(x => x.Cantidad * x.UnidadMedida.Factor) });

            foreach (var agrupado in detallesAgrupados)
            {
                // Informacion de existencias
                var almacenService = new AlmacenService(SessionID, Connection, Transaction);
                var stock = almacenService.LoadStock(idAlmacen, agrupado.IdArticuloStock);
                var primerDetalle = agrupado.Detalles[0];

                // When ConsumirReserva is false the reserved quantity is not usable. With
                // Disponible 10 and Reserva 4, only 6 may be taken: a request of 6 passes and 7
                // throws.
                decimal reserva = 0;
                if (!ConsumirReserva)
                    reserva = stock.Reserva;

                if (stock.Disponible - reserva < agrupado.Total)
                {
                    string textoReserva = ConsumirReserva ? "" : " - Reserva: " + stock.Reserva.ToString("#0.00") + " = Disponible permitido: " + (stock.Disponible - reserva).ToString("#0.00");

                    throw new BusinessException("No hay disponible suficiente para el artículo: (" + primerDetalle.ArticuloStock.Code + ") - " + primerDetalle.ArticuloStock.Nombre + 
                        " | Disponible: " + stock.Disponible.ToString("#.00")  + textoReserva + " / Solicitado: " + agrupado.Total.ToString("#0.00"));
                }

                // Articles without lot handling, or whose MetodoValuacion is "N" or empty, pass
                // the check but keep their lines unchanged.
                if (stock.ManejaLotes && stock.MetodoValuacion != "N" && stock.MetodoValuacion != "")
                {
                    // Eliminamos las referencias a lotes que se traían en los detalles ya que se haran en este metodo.
                    agrupado.Detalles.ForEach(detail => { detail.Delete(); });

                    // Almacenes donde hay un metodo de valuación por identificador individual
                    if (stock.ManejaSeries)
                    {
                        AgregarSeries(idAlmacen, primerDetalle.ArticuloStock, primerDetalle.UnidadMedida, agrupado.Total, details, createDetail);
                    }
                    // Almacenes donde hay un metodo de valuación por Lote
                    else
                    {
                        var articuloStockService = new ArticuloStockService(SessionID, Connection, Transaction);

                        // Obtener las existencias disponibles por lote para el articulo/almacen
                        var lotes = articuloStockService.ExistenciasPorLote(primerDetalle.ArticuloStock.Identity, idAlmacen);

                        // The lot list is loaded once and shared by every unit group. AgregarLotes
                        // lowers each lot's Disponible, so later unit groups draw only from what
                        // earlier groups left.
                        var agrupadoPorUnidades = agrupado.Detalles.GroupBy(u => u.UnidadMedida.Identity)
                                                .Select(g => new { IdUnidadMedida = g.Key, Details = g.ToList(), Total = g.Sum(x => x.Cantidad * x.UnidadMedida.Factor) });

                        foreach (var agrupadoUM in agrupadoPorUnidades)
                        {
                            var primerDetalleGrupo = agrupadoUM.Details[0];

                            AgregarLotes(idAlmacen, primerDetalleGrupo.ArticuloStock, primerDetalleGrupo.UnidadMedida, agrupadoUM.Total, details, lotes, createDetail);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes series in the order ExistenciasPorSerie returns them, one base unit per series. It
        /// stops once cantidad is used up or the series run out.
        /// </summary>
        private void AgregarSeries(int idAlmacen, ArticuloStockInfo articuloStock, UnidadMedidaInfo unidadMedida, decimal cantidad, List<TDetail> details, Func<TDetail> createDetail)
        {
            decimal cantidadRestante = cantidad;

            var articuloStockService = new ArticuloStockService(SessionID, Connection, Transaction);
            var seriesXArticulo = articuloStockService.ExistenciasPorSerie(articuloStock.Identity, idAlmacen);

            seriesXArticulo.ForEach(serie =>
            {                
                // Remaining drops by 1 per series, so a fractional total rounds up: 2.5 gives
                // lines at 2.5, 1.5 and 0.5, which makes three series.
                if (cantidadRestante > 0)
                {
                    TDetail detail = createDetail();
                    detail.IdArticuloStock = articuloStock.Identity;
                    detail.IdUnidadMedida = unidadMedida.Identity;
                    detail.ArticuloStock = articuloStock;
                    detail.IdLote = serie.IdLote;
                    detail.NumeroSerie = serie.NumeroSerie;
                    detail.UnidadMedida = unidadMedida;
                    // One base unit written in the line's own unit, so with Factor 12 each line
                    // holds 1/12 of a box.
                    detail.Cantidad = 1m / unidadMedida.Factor;

                    detail.SetAdded();

                    details.Add(detail);

                    cantidadRestante -= 1;
                }
            });
        }

        /// <summary>
        /// Fills the request greedily, lot by lot, in list order. With lots of 5 and 8 available
        /// and 9 requested, the first lot gives 5 and drops to 0, and the second gives 4 and keeps
        /// 4. If the lots run out first, the loop simply ends.
        /// </summary>
        private void AgregarLotes(int idAlmacen, ArticuloStockInfo articuloStock, UnidadMedidaInfo unidadMedida, decimal cantidad, List<TDetail> details, List<LoteInfo> lotes, Func<TDetail> createDetail)
        {
            decimal cantidadRestante = cantidad;

            lotes.ForEach(lote =>
            {
                if (cantidadRestante > 0)
                {
                    TDetail detail = createDetail();
                    detail.IdArticuloStock = articuloStock.Identity;
                    detail.IdUnidadMedida = unidadMedida.Identity;
                    detail.ArticuloStock = articuloStock;
                    detail.UnidadMedida = unidadMedida;
                    detail.IdLote = lote.ID;
                    detail.NumeroSerie = "";

                    decimal cantidadSalida = 0;

                    // Either the whole lot is used up or only the rest of the request is taken
                    // from it. The lot's Disponible is updated in both cases so the shared list
                    // stays current.
                    if (lote.Disponible <= cantidadRestante)
                    {
                        cantidadSalida = lote.Disponible;
                        lote.Disponible = 0;
                    }
                    else
                    {
                        cantidadSalida = cantidadRestante;
                        lote.Disponible -= cantidadSalida;
                    }

                    // la cantidad que se ha seleccionado en el lote debe ser convertida a la unidad de medida en que ha sido declarada dentro de la partida.                    
                    detail.Cantidad = cantidadSalida / unidadMedida.Factor;

                    detail.SetAdded();

                    details.Add(detail);

                    cantidadRestante -= cantidadSalida;
                }
            });
        }

        /// <summary>
        /// Deep-copies the lines through a JSON round trip, so the copy shares no objects with the
        /// original. Only what Json.NET serializes and can deserialize into TDetail survives.
        /// </summary>
        private List<TDetail> Copy(List<TDetail> original)
        {
            var valueStr = JsonConvert.SerializeObject(original);

            return JsonConvert.DeserializeObject<List<TDetail>>(valueStr);
        }

    }

    public class JobAjusteProvision : IQueueable
    {
        /// <summary>
        /// Queue tag under which Enqueue registers the job.
        /// </summary>
        public const string TAG = "INVENTORY_PROVISION";
        SessionInfo Session;

        /// <summary>
        /// Runs under the system session, not a user session, and writes debug log entries before
        /// and after enqueuing.
        /// </summary>
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            var sessionID = SystemSession.SessionID;

            EventLog.WriteEntry("va a generar las cola de ajuste de provision", EventLogType.Debug);
            var jobService = new JobService(sessionID, connection, transaction);

            var @params = new JObject();
            // The date goes in as a yyyy-MM-dd string in the JSON parameters.
            @params.Add("fecha", DateTime.Now.ToString("yyyy-MM-dd"));

            var jobInfo = new Job
            {
                ReferenceDate = DateTime.Now,
                Parameters = JsonConvert.SerializeObject(@params),
                Reference = DateTime.Now.ToString("yyyyMMddHHmm"),
                ScheduleDate = DateTimeOffset.Now
            };

            jobService.EnqueueJob(TAG, jobInfo);

            EventLog.WriteEntry("inserto la cola de ajuste de provision", EventLogType.Debug);
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            // Keeps the job's session in the field before GenerarAjustes runs.
            Session = job.Session;

            GenerarAjustes(job);
        }

        private void GenerarAjustes(Job job)
        {
        }
    }

    /// <summary>
    /// Fields a document line must expose so Lotificar can read its article and unit and write lot,
    /// serial and quantity on new lines.
    /// </summary>
    public interface ILoteDetail : IChangeTracking
    {
        ArticuloStockInfo ArticuloStock { get; set; }
        UnidadMedidaInfo UnidadMedida { get; set; }
        int IdArticuloStock { get; set; }
        int IdUnidadMedida { get; set; }
        int IdLote { get; set; }
        string NumeroSerie { get; set; }
        /// <summary>
        /// Expressed in UnidadMedida. Multiply by its Factor to get base units.
        /// </summary>
        decimal Cantidad { get; set; }
    }
}
