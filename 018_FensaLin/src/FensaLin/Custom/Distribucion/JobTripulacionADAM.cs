/*
 * Builds crew (tripulacion) records for every branch of a company from base-chart rows returned by
 * the SQL function fxCuadroBaseADAM for today's date. GeneraTripulaciones reduces those rows to
 * distinct route codes. For each branch and route it decides whether the route is a delivery (R)
 * or presale (P) route and calls GenerarTripulacion. GenerarTripulacion copies the route's vehicle
 * and capture device onto a new crew, then fills the empty detail slots from the matching chart
 * rows and saves the crew. All of this runs on the connection and transaction stored by Execute.
 */
using Miratix.Business.Distribucion;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FensaLin.Custom.Distribucion
{
    public class JobTripulacionADAM : IQueueable
    {
        /// <summary>
        /// Deserialized from the job's JSON parameters; IdEmpresa selects the branches that get
        /// crews.
        /// </summary>
        public class Parameters
        {
            public DateTime Fecha { get; set; }
            public int IdEmpresa { get; set; }
        }

        SessionInfo Session;
        IDbConnection Connection;
        IDbTransaction Transaction;

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            this.Connection = connection;
            this.Transaction = transaction;
            this.Session = job.Session;

            GeneraTripulaciones(job);
        }

        private void GeneraTripulaciones(Job job)
        {
            // Throws if job.Parameters is not valid JSON; properties missing from the JSON keep
            // their defaults, so IdEmpresa becomes 0.
            var parameters = JsonConvert.DeserializeObject<Parameters>(job.Parameters);
            //Obtenemos las sucursales
            var sucursalServ = new Miratix.Business.Distribucion.SucursalService(this.Session.SessionID, this.Connection, this.Transaction);
            // Returns a table whose rows are read by their "ID" column as branch IDs.
            var sucursales = sucursalServ.LoadList(parameters.IdEmpresa);

            //Obtenemos los datos del cuadrobase
            var datos = new FunctionSQL("Distribution", "fxCuadroBaseADAM", this.Connection, this.Transaction);
            // The chart is queried for today's date.
            datos.Parameters.Add("@Fecha", DbType.DateTime).Value = DateTime.Now.ToShortDateString();
            var dataCuadro = datos.GetTable();
            var listaCuadrosBase = DataTableUtils.ToList<CuadroBase>(dataCuadro);

            // Distinct (Dato, CodigoRuta) pairs. A route code that appears under two Dato values
            // yields two entries, so its crew is generated twice. The query is lazy and is
            // re-evaluated for each branch.
            var listaRutas = listaCuadrosBase.GroupBy(a => new { a.Dato, a.CodigoRuta }).Select(g => new { g.Key.Dato, g.Key.CodigoRuta });


            //Por cada sucursal y cada ruta que exista en el archivo se genera la tripulacion
            foreach (DataRow sucursal in sucursales.Rows)
            {
                // Direct cast, so the ID column must hold an int.
                int idSucursal = (int)sucursal["ID"];
                foreach (var ruta in listaRutas)
                {
                    var rutaReparto = new RutasRepartoService(this.Session.SessionID,this.Connection,this.Transaction);
                    var rutaPreventa = new RutasPreventaService(this.Session.SessionID, this.Connection, this.Transaction);
                    // Delivery is checked first, so a code that exists as both kinds is treated as
                    // R. A code that exists as neither kind gets no crew for this branch.
                    if (rutaReparto.Exists(idSucursal,ruta.CodigoRuta))
                    {                       
                        GenerarTripulacion(listaCuadrosBase,ruta.CodigoRuta, "R", idSucursal);
                    }else if (rutaPreventa.Exists(idSucursal,ruta.CodigoRuta))
                    {                      
                        GenerarTripulacion(listaCuadrosBase, ruta.CodigoRuta, "P", idSucursal);
                    }
                    



                }
            }


        }

        /// <summary>
        /// Builds and saves one crew of type "P" or "R" for a branch and route code. It copies the
        /// route's ID, vehicle and capture device from the matching route record. It takes the
        /// template detail slots for that type and branch and writes the employees of the chart
        /// rows for this route into the slots in Puesto order.
        /// </summary>
        private void GenerarTripulacion(List<CuadroBase> lstCuadrosBase, string codgoRuta, string tipoTripulacion,int idSucursal)
        {
            var tripulacion = new TripulacionInfo();

            tripulacion.TipoTripulacion = tipoTripulacion;
            tripulacion.IdSucursal = idSucursal;
            if (tipoTripulacion == "P")
            {
                var rutaPreventaServ = new RutasPreventaService(this.Session.SessionID, this.Connection, this.Transaction);
                var preventaInfo = new RutasPreventaInfo();
                // Fills preventaInfo in place from the route found by branch and code.
                rutaPreventaServ.GetDetail(idSucursal, codgoRuta, preventaInfo, false);
                tripulacion.IdRuta = preventaInfo.Identity;
                tripulacion.IdVehiculo = preventaInfo.IdVehiculo;
                tripulacion.IdDispositivoCaptura = preventaInfo.IdDispositivoCaptura;

            }
            if (tipoTripulacion == "R")
            {
                var rutaRepartoServ = new RutasRepartoService(this.Session.SessionID, this.Connection, this.Transaction);
                var repartoInfo = new RutasRepartoInfo();
                rutaRepartoServ.GetDetail(idSucursal, codgoRuta, repartoInfo, false);
                tripulacion.IdRuta = repartoInfo.Identity;
                tripulacion.IdVehiculo = repartoInfo.IdVehiculo;
                tripulacion.IdDispositivoCaptura = repartoInfo.IdDispositivoCaptura;
            }


            List<TripulacionDetail> lstTripData = new List<TripulacionDetail>();
            TripulacionService tripService = new TripulacionService(this.Session.SessionID, this.Connection, this.Transaction);

            // Template slots for a new crew document of this type and branch; their count caps how
            // many employees are assigned.
            lstTripData = tripService.DetailNewDocument(tipoTripulacion, idSucursal);


            // Only the rows whose route code equals the given route code are taken.
            var listaOrdenada = lstCuadrosBase.Where(det => det.CodigoRuta == codgoRuta);
            //Es necesario que siempre el vendedor sea el primero en guardarse en el listado
            listaOrdenada = listaOrdenada.OrderBy(c => c.Puesto);

            // Walks the slots in order. With 3 slots and 5 matching chart rows, only the first 3
            // sorted rows are assigned and the rest are ignored.
            int contador = 0;
            foreach (var det in listaOrdenada)
            {
                if (contador <= lstTripData.Count - 1)
                {
                    if (lstTripData[contador].CodigoPuesto == "VENDEDOR" && det.Puesto == "V")
                    {
                        lstTripData[contador].IdEmpleado = det.IdEmpleado;
                    }
                    else {
                        lstTripData[contador].IdEmpleado = det.IdEmpleado;
                    }
                    // Marks the slot as filled from the base chart.
                    lstTripData[contador].Base = true;
                    contador++;
                }
            }
            tripulacion.Details = lstTripData ;

            // Every slot is flagged as modified, including slots left without an employee, so
            // Update writes all of them.
            foreach (TripulacionDetail detail in tripulacion.Details)
            {
                detail.SetModified();
            }
            // Saved on the job's transaction, so it commits or rolls back with the rest of the
            // job.
            tripService.Update(tripulacion);


        }

    }
    /// <summary>
    /// Row shape of fxCuadroBaseADAM. GenerarTripulacion and GeneraTripulaciones read only Dato,
    /// CodigoRuta, IdEmpleado and Puesto.
    /// </summary>
    public class CuadroBase
    {
        public string Dato { get; set; }
        public string CodigoRuta { get; set; }
        public int IdEmpleado { get; set; }
        public string Puesto { get; set; }
        public int IdIncidencia { get; set; }
        public bool Asistencia { get; set; }
        public int Desfalco { get; set; }

    }

}
