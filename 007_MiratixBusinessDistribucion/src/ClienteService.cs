/*
 * Manages distribution customers in the "Distribution" schema's "Clientes" catalog. Each customer
 * is tied to a sales customer record, which is loaded and saved through Ventas.ClienteService on
 * the same connection and transaction. Alongside the catalog members it queues two background
 * jobs, one to cancel rejected invoices and one to print a CFDI batch. It also reads back print
 * batches, their file names, the invoices of a period and a customer's routes. A print batch row
 * is written in two passes: the first yields its ID, the job is queued with that ID, and the
 * second pass stores the job's ID on the same row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Business.Ventas;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Newtonsoft.Json;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Reports;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Catalog service bound to the Distribution/Clientes pair given to the base; its GetDetail and
    /// Update also drive the linked sales customer record.
    /// </summary>
    public class ClienteService : CatalogService<ClienteInfo>
    {
        #region Funciones Públicas

        /// <summary>
        /// Cancels nothing directly: it serializes the branch, date and current user into
        /// JobCancelarFacturasRechazadas.Parameters and queues a DIST_CANCEL_FAC_RECH job, so the
        /// work happens only when that job runs.
        /// </summary>
        public void CancelarFacturasRechazadas(DateTime fecha, int idSucursal)
        {
            try
            {
                JobCancelarFacturasRechazadas.Parameters parameters = new JobCancelarFacturasRechazadas.Parameters();
                parameters.IdSucursal = idSucursal;
                parameters.Fecha = fecha;
                // The user identity comes from the session, so a session without a user makes this
                // line throw, and the catch reports it as a BusinessException.
                parameters.IdUsuario = this.Session.User.Identity;
                parameters.IdSucursal = idSucursal;

                // The job service is given this service's session, connection and transaction.
                JobService js = new JobService(this.SessionID, this.Connection, this.Transaction);
                Job j = new Job();
                j.ReferenceDate = DateTime.Now;
                j.Parameters = JsonConvert.SerializeObject(parameters);
                // The reference joins branch and date, e.g. branch 3 gives "3-" followed by the
                // date as DateTime.ToString renders it in the current culture, so the exact text
                // depends on the server's culture settings.
                j.Reference = idSucursal.ToString() + "-" + fecha.ToString();
                // ReferenceDate is local time while ScheduleDate is the current UTC instant, so
                // the job is scheduled for the moment it is queued.
                j.ScheduleDate = DateTimeOffset.UtcNow;
                Job jobQueue = js.EnqueueJob("DIST_CANCEL_FAC_RECH", j);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cancelar facturas rechazadas.", ex);
            }
        }

        /// <summary>
        /// Creates a CFDI print batch and queues the job that prints it. condiconesPago "C" marks
        /// the batch as credit; any other value, null included, gives Credito false.
        /// </summary>
        public void GenerarImpresionLoteCFDI(DateTimeOffset fechaComprobantes, int idSucursal, string rfc, string condiconesPago)
        {
            try
            {
                StoredProcedure spLote = new StoredProcedure("Distribution", "LoteImpresionCfdiUPD", this.Connection, this.Transaction);
                // @ID goes in as 0 and is InputOutput, so the key the procedure assigns is read
                // back from the same parameter below; IdJobQueue is 0 because no job exists yet.
                spLote.Parameters.Add("@ID", System.Data.DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                // FechaLote is the creation instant in UTC, separate from the caller's
                // fechaComprobantes.
                spLote.Parameters.Add("@FechaLote", System.Data.DbType.DateTimeOffset).Value = DateTimeOffset.UtcNow;
                spLote.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = idSucursal;
                spLote.Parameters.Add("@FechaComprobantes", System.Data.DbType.DateTimeOffset).Value = fechaComprobantes;
                spLote.Parameters.Add("@IdJobQueue", System.Data.DbType.Int32).Value = 0; ;
                spLote.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = this.Session.User.Identity;
                spLote.Execute();

                // Unboxing to int throws if the procedure leaves @ID as DBNull or another type,
                // and the catch reports that as a batch failure.
                int idLote = (int)spLote.Parameters["@ID"].Value;

                JobLoteImpresionCFDI.Parameters parameters = new JobLoteImpresionCFDI.Parameters();
                parameters.IdLoteImpresion = idLote;
                parameters.Fecha = fechaComprobantes;
                parameters.Rfc = rfc;
                parameters.Credito = condiconesPago == "C";
                parameters.IdUsuario = this.Session.User.Identity;
                parameters.IdSucursal = idSucursal;
                JobService js = new JobService(this.SessionID, this.Connection, this.Transaction);
                Job j = new Job();
                j.ReferenceDate = DateTime.Now;
                j.Parameters = JsonConvert.SerializeObject(parameters);
                // Example: batch 42 gives the reference "Lote-42".
                j.Reference = "Lote-" + idLote;
                j.ScheduleDate = DateTimeOffset.UtcNow;
                Job jobQueue = js.EnqueueJob("DIST_LOTE_PRINT_CFDI", j);

                // Second pass over the same command. Every other parameter keeps its first-pass
                // value, including the same FechaLote. Only @ID now holds the batch key and
                // @IdJobQueue the queued job's ID, so the batch row gets linked to its job. This
                // must come after EnqueueJob because the job ID exists only then.
                spLote.Parameters["@ID"].Value = idLote;
                spLote.Parameters["@IdJobQueue"].Value = jobQueue.ID;
                spLote.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar el lote de impresión de CFDI.", ex);
            }
        }



        /// <summary>
        /// Returns the print batches of a branch for the given date, mapping each row of
        /// fxLotesImpresionCFDI to LoteImpresionCfdiItem with DataTableUtils.ToList.
        /// </summary>
        public List<LoteImpresionCfdiItem> LoadLotesImpresionCFDI(int idSucursal, DateTimeOffset fechaLotes)
        {
            List<LoteImpresionCfdiItem> list = null;

            try
            {
                FunctionSQL fxLotes = new FunctionSQL("Distribution", "fxLotesImpresionCFDI", this.Connection, this.Transaction);
                fxLotes.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = idSucursal;
                fxLotes.Parameters.Add("@fechaLotes", System.Data.DbType.DateTimeOffset).Value = fechaLotes;

                DataTable dtLotes = fxLotes.GetTable();

                list = DataTableUtils.ToList<LoteImpresionCfdiItem>(dtLotes);

            }
            catch (Exception ex)
            {
                // The date is formatted day/month/year with two-digit day and month, and only for
                // the error text.
                throw new BusinessException("Error al cargar los lotes del día " + fechaLotes.ToString("dd/MM/yyyy"), ex);
            }
            return list;

        }

        /// <summary>
        /// Collects file names for several batches in list order, querying fxLoteImpresionArchivos
        /// once per ID. A failure on any batch throws and drops the names already gathered. A null
        /// list throws NullReferenceException outside the try, so it is not wrapped. Duplicate IDs
        /// give duplicate names.
        /// </summary>
        public List<string> GetArchivosLoteImpresion(List<int> lotes)
        {

            List<string> archivos = new List<string>();

            foreach (int idLote in lotes)
            {
                try
                {
                    FunctionSQL fxLote = new FunctionSQL("Distribution", "fxLoteImpresionArchivos", this.Connection, this.Transaction);
                    fxLote.Parameters.Add("@IdLote", System.Data.DbType.Int32).Value = idLote;

                    DataTable dtLote = fxLote.GetTable();

                    if (dtLote.Rows.Count > 0)
                    {
                        // Only the first row is read; its Archivos column holds names joined by
                        // '|'.
                        string nombreArchivosTR = dtLote.Rows[0]["Archivos"].ToString();
                        string[] nombreArchivosTRS = nombreArchivosTR.Split("|".ToCharArray());
                        foreach (string itemTR in nombreArchivosTRS)
                        {
                            // Empty or whitespace-only pieces are skipped, but kept pieces are
                            // added untrimmed, e.g. "a.pdf||b.pdf| " yields "a.pdf" and "b.pdf".
                            if (itemTR.Trim() != string.Empty)
                            {
                                archivos.Add(itemTR);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al obtener los archivos del lote de impresión", ex);

                }
            }
            return archivos;

        }

        /// <summary>
        /// Single-batch form of the method above with the same parsing rules; a batch with no row
        /// returns an empty list, not null.
        /// </summary>
        public List<string> GetArchivosLoteImpresion(int idLote)
        {
            List<string> archivos = new List<string>();
            try
            {
                FunctionSQL fxLote = new FunctionSQL("Distribution", "fxLoteImpresionArchivos", this.Connection, this.Transaction);
                fxLote.Parameters.Add("@IdLote", System.Data.DbType.Int32).Value = idLote;

                DataTable dtLote = fxLote.GetTable();

                if (dtLote.Rows.Count > 0)
                {
                    string nombreArchivosTR = dtLote.Rows[0]["Archivos"].ToString();
                    string[] nombreArchivosTRS = nombreArchivosTR.Split("|".ToCharArray());
                    foreach (string itemTR in nombreArchivosTRS)
                    {
                        if (itemTR.Trim() != string.Empty)
                        {
                            archivos.Add(itemTR);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los archivos del lote de impresión", ex);

            }
            return archivos;
        }

        /// <summary>
        /// Fills a new DataTable with the branch's invoices between fechaIni and fechaFin; whether
        /// the bounds are inclusive is up to fxFacturasPeriodo.
        /// </summary>
        public DataTable GetFacturasPeriodo(int idSucursal, DateTime fechaIni, DateTime fechaFin)
        {
            DataTable dt = new DataTable();
            try
            {
                FunctionSQL fxFacturas = new FunctionSQL("Distribution", "fxFacturasPeriodo", this.Connection, this.Transaction);
                fxFacturas.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = idSucursal;
                fxFacturas.Parameters.Add("@FechaIni", System.Data.DbType.DateTime).Value = fechaIni;
                fxFacturas.Parameters.Add("@FechaFin", System.Data.DbType.DateTime).Value = fechaFin;

                // Only this query sets a timeout of 0; for ADO.NET commands, 0 means waiting
                // without limit.
                fxFacturas.CommandTimeOut = 0;

                fxFacturas.Fill(dt);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la facturas a imprimir", ex);
            }
            return dt;
        }

        /// <summary>
        /// Returns the routes linked to one customer, filled from fxClienteRutasList.
        /// </summary>
        public DataTable GetClientesRutas(int IdCliente)
        {
            DataTable dt = new DataTable();

            try
            {
                FunctionSQL fxClientesRutas = new FunctionSQL("Distribution", "fxClienteRutasList", this.Connection, this.Transaction);
                fxClientesRutas.Parameters.Add("@IdCliente", System.Data.DbType.Int32).Value = IdCliente;

                fxClientesRutas.Fill(dt);


            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de rutas del cliente", ex);
            }
            return dt;
        }

        #endregion

        #region Constructores

        /// <summary>
        /// Binds the base catalog to Distribution/Clientes and stores the connection and
        /// transaction that every helper service and command below reuses.
        /// </summary>
        public ClienteService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Distribution", "Clientes", sessionID)
        {
            // Configurar conexión y transacción
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Same as the full constructor but with no transaction.
        /// </summary>
        public ClienteService(Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Passes null for both connection and transaction.
        /// </summary>
        public ClienteService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Internal only: uses Guid.Empty as the session ID.
        /// </summary>
        internal ClienteService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Consultas por código

        /// <summary>
        /// Resolves the code within the given branch to an ID, then loads the full detail without a
        /// status check. An unknown code (ID 0 or less) returns a blank new ClienteInfo, never
        /// null, so callers must test its fields rather than test for null.
        /// </summary>
        public ClienteInfo GetDetailFromCodeCache(string Code, int IdBranch)
        {
            // Obtener el id del objeto a partir del código
            int idItem = this.CodeToID(Code, IdBranch);
            ClienteInfo cliente = new ClienteInfo();

            // Cargar sólo si existe
            if (idItem > 0)
                this.GetDetail(idItem, cliente, false);

            return cliente;
        }

        #endregion

        #region Miembros de CatalogService<ClienteInfo>

        /// <summary>
        /// Fills the customer in place: base fields first, then the extended columns from ItemInfo,
        /// then the linked sales customer. Each (int), (bool) or (decimal) cast throws
        /// InvalidCastException if the column is null or holds another type.
        /// </summary>
        public override void GetDetail(int idCliente, ClienteInfo cliente, bool checkStatus)
        {
            // Cargar los campos base
            base.GetDetail(idCliente, cliente, checkStatus);

            // Configurar las propiedades del objeto a partir de la información extendida
            cliente.IdClienteVentas = (int)ItemInfo["IdClienteVentas"];
            cliente.CodigoBarras = ItemInfo["CodigoBarras"].ToString();
            cliente.Atiende = ItemInfo["Atiende"].ToString();
            cliente.ManejaPaquetes = (bool)ItemInfo["ManejaPaquetes"];
            cliente.IdClienteCategoria = (int)ItemInfo["IdClienteCategoria"];
            cliente.IdGrupoBeneficio = (int)ItemInfo["IdGrupoBeneficio"];
            cliente.IdGama = (int)ItemInfo["IdGama"];
            cliente.IdCelula = (int)ItemInfo["IdCelula"];
            cliente.PorcBonificacion = (decimal)ItemInfo["PorcBonificacion"];
            cliente.SaldoBonificacion = (decimal)ItemInfo["SaldoBonificacion"];
            cliente.TipoBonificacion = ItemInfo["TipoBonificacion"].ToString();
            cliente.AutVale = (bool)ItemInfo["AutVale"];
            cliente.AutDescVale = (bool)ItemInfo["AutDescVale"];
            cliente.AutDoctos = (bool)ItemInfo["AutDoctos"];
            cliente.IdReferencia = (int)ItemInfo["IdReferencia"];
            cliente.Referencia = ItemInfo["Referencia"].ToString();
            cliente.AltaOrigen = ItemInfo["AltaOrigen"].ToString();
            cliente.IdCuentaContable = (int)ItemInfo["IdCuentaContable"];

            // Cargar la información extendida del objeto base
            Ventas.ClienteService srvClienteVentas = new Ventas.ClienteService(this.SessionID, this.Connection, this.Transaction);
            // The sales record is loaded into the existing cliente.ClienteVentas object, using the
            // IdClienteVentas read above, so that property must already hold an instance.
            srvClienteVentas.GetDetail(cliente.IdClienteVentas, cliente.ClienteVentas, false);
        }

        public override ClienteInfo Update(ClienteInfo cliente)
        {
            // Actualizar el registro base
            Ventas.ClienteService clienteVentasMgr = new Ventas.ClienteService(this.SessionID, this.Connection, this.Transaction);
            cliente.ClienteVentas.IdBranch = cliente.IdBranch;
            cliente.ClienteVentas.IdCompany = cliente.IdCompany;
            cliente.ClienteVentas = clienteVentasMgr.Update(cliente.ClienteVentas);
            cliente.IdClienteVentas = cliente.ClienteVentas.Identity;

            // Configurar parámetros para actualizar la información extendida

            this.SPUpdate.Parameters.Add("@IdClienteVentas", DbType.Int32).Value = cliente.IdClienteVentas;
            this.SPUpdate.Parameters.Add("@CodigoBarras", DbType.String).Value = cliente.CodigoBarras;
            this.SPUpdate.Parameters.Add("@Atiende", DbType.String).Value = cliente.Atiende;
            this.SPUpdate.Parameters.Add("@ManejaPaquetes", DbType.Boolean).Value = cliente.ManejaPaquetes;
            this.SPUpdate.Parameters.Add("@IdClienteCategoria", DbType.Int32).Value = cliente.IdClienteCategoria;
            this.SPUpdate.Parameters.Add("@IdGrupoBeneficio", DbType.Int32).Value = cliente.IdGrupoBeneficio;
            this.SPUpdate.Parameters.Add("@IdGama", DbType.Int32).Value = cliente.IdGama;
            this.SPUpdate.Parameters.Add("@IdCelula", DbType.Int32).Value = cliente.IdCelula;
            this.SPUpdate.Parameters.Add("@PorcBonificacion", DbType.Decimal).Value = cliente.PorcBonificacion;
            this.SPUpdate.Parameters.Add("@TipoBonificacion", DbType.String).Value = cliente.TipoBonificacion;
            this.SPUpdate.Parameters.Add("@AutVale", DbType.Boolean).Value = cliente.AutVale;
            this.SPUpdate.Parameters.Add("@AutDescVale", DbType.Boolean).Value = cliente.AutDescVale;
            this.SPUpdate.Parameters.Add("@AutDoctos", DbType.Boolean).Value = cliente.AutDoctos;
            this.SPUpdate.Parameters.Add("@IdReferencia", DbType.Int32).Value = cliente.IdReferencia;
            this.SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = cliente.Referencia;
            this.SPUpdate.Parameters.Add("@AltaOrigen", DbType.String).Value = cliente.AltaOrigen;
            this.SPUpdate.Parameters.Add("@IdCuentaContable", DbType.Int32).Value = cliente.IdCuentaContable;

            //Actualizar la información extendida
            return base.Update(cliente);
        }

        /// <summary>
        /// Adds no checks beyond the base validation.
        /// </summary>
        protected override bool ValidateInfo(ClienteInfo cliente)
        {
            // Validar la información base
            return base.ValidateInfo(cliente);
        }

        /// <summary>
        /// Returns a blank customer; unlike Create in the other catalogs here, no session ID is
        /// passed.
        /// </summary>
        public override ClienteInfo Create()
        {
            return new ClienteInfo();
        }

        #endregion
    }
}
