/*
 * Translates XML order transactions into order objects and turns them into receivables or
 * distribution orders, then stamps, collects, cancels and tracks them through stored procedures
 * and SQL functions. Most database objects and nested services are built on the session,
 * connection and transaction given to the constructor, so the work of one call runs in the
 * caller's transaction. A typical path runs LoadPedidos, then TraducirPedidos to parse the row
 * XML, then GenerarCuentaPorCobrar, which needs pedido.PedidoDorrivan already set. GenerarCobranza
 * then collects the receivable, and GetPedidoDorrivan with UpdatePedidoDorrivan reads and writes
 * the tracking row. IEPS amounts are rescaled by rates from GetIepsByCompany, and most methods
 * rethrow BusinessException as is while wrapping other exceptions in one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Search;
using Miratix.Kernel.Tracing;
using Miratix.Data;
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
using Miratix.Business.Credito;
using Miratix.Business.Ventas;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Security;
using NotaInfo = Miratix.Business.Credito.NotaInfo;
using NotaService = Miratix.Business.Credito.NotaService;
using FormaPagoInfo = Miratix.Business.Credito.FormaPagoInfo;
using FormaPagoService = Miratix.Business.Credito.FormaPagoService;

namespace FensaLin.Custom.Dorrivan
{
    /// <summary>
    /// Servicio para la generación de pedidos de Dorrivan
    /// </summary>
    public class PedidoService : Miratix.Kernel.Service
    {
        /// <summary>
        /// Constructor del servicio
        /// </summary>
        /// <param name="sessionID">Identificador de la sesion</param>
        /// <param name="connection">Conexión al origen de datos</param>
        /// <param name="transaction">Transacción actual</param>
        public PedidoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction)
        { }
        /// <summary>
        /// Constructor del servicio
        /// </summary>
        /// <param name="sessionID">Identificador de la sesion</param>
        /// <param name="connection">Conexión al origen de datos</param>
        public PedidoService(Guid sessionID, IDbConnection connection)
            : base(sessionID, connection, null)
        { }
        /// <summary>
        /// Constructor del servicio
        /// </summary>
        /// <param name="sessionID">Identificador de la sesion</param>
        public PedidoService(Guid sessionID)
            : base(sessionID, null, null)
        { }

        /// <summary>
        /// Cuenta el total de registros que devuelve el 
        /// fxPedidosClientesLST
        /// </summary>
        /// <param name="idBranch"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public int GetTotalRecordsPedidoCliente(int idBranch, SearchConditionCollection conditions)
        {
            // Búsqueda
            SearchConditionCollection all = new SearchConditionCollection();
            // Each of the three search methods repeats this setup: an empty condition collection,
            // a parameter collection filled only by LoadConditions, and a SearchManager on this
            // service's session, connection and transaction. The empty collection is what the
            // manager receives as its conditions, so only the date parameters pulled from the
            // caller's conditions reach Distribution.fxPedidosClientesLST.
            SearchManager.SearchParameterCollection searchParams = new SearchManager.SearchParameterCollection();
            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            // Local caching is turned off here, as in the page-count and search methods; the three
            // should stay configured alike so the totals and page counts match the rows returned.
            searchManager.UseLocalCache = false;
            // Cargar las condiciones del query
            this.LoadConditions(conditions, searchParams);
            // Buscar
            return searchManager.GetTotalRecords("Distribution.fxPedidosClientesLST", searchParams, idBranch, all);
        }

        /// <summary>
        /// Obtiene el número de página para paginar resultados para GetPedidosCliente
        /// </summary>
        /// <param name="idBranch"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public int GetNumberOfPagesPedidoCliente(int idBranch, SearchConditionCollection conditions)
        {
            // Búsqueda
            SearchConditionCollection all = new SearchConditionCollection();
            // Same setup as GetTotalRecordsPedidoCliente, with the same function and date
            // parameters, so any change to the filtering must be repeated in all three search
            // methods.
            SearchManager.SearchParameterCollection searchParams = new SearchManager.SearchParameterCollection();
            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            // Cargar las condiciones del query
            this.LoadConditions(conditions, searchParams);
            // Buscar
            return searchManager.GetNumberOfPages("Distribution.fxPedidosClientesLST", searchParams, idBranch, all);
        }

        /// <summary>
        /// recupera un pedido de cliente en Perú de los pedidos generados por Dorrivan
        /// </summary>
        /// <param name="idBranch">Sucursal</param>
        /// <param name="conditions">Filtros</param>
        /// <param name="sortOrder">Ordenado por</param>
        /// <param name="page">Página actual</param>
        /// <param name="pageSize">Tamaño de la página</param>
        /// <returns></returns>
        public DataTable SearchPedidoCliente(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            // Búsqueda
            SearchConditionCollection all = new SearchConditionCollection();
            // Search adds sort order and paging on top of the same function and parameters; page
            // and pageSize are passed through unchanged to the manager.
            SearchManager.SearchParameterCollection searchParams = new SearchManager.SearchParameterCollection();
            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            // Cargar las condiciones del query
            this.LoadConditions(conditions, searchParams);
            // Buscar
            return searchManager.Search("Distribution.fxPedidosClientesLST", searchParams, idBranch, all, sortOrder, page, pageSize);
        }

        /// <summary>
        /// Carga las condiciones del query
        /// </summary>
        /// <param name="conditions">Condiciones generadas en la aplicación</param>
        /// <param name="parameters">Condiciones con las que se generará el query</param>
        private void LoadConditions(SearchConditionCollection conditions, SearchManager.SearchParameterCollection parameters)
        {
            // Buscar condiciones para: fecha inicial y fecha final
            List<SearchCondition> removes = new List<SearchCondition>();
            // A null collection adds no parameters, so the function is searched without date
            // bounds.
            if (conditions != null)
            {
                foreach (SearchCondition condition in conditions)
                {
                    // Only conditions on the field "fecha" with >= or <= become parameters; any
                    // other field or operator is skipped. The value must be a boxed DateTime or
                    // the cast throws InvalidCastException. Example: fecha >= day A and fecha <=
                    // day B give @FechaIni = A and @FechaFin = B.
                    if (condition.Field == "fecha" && condition.Operator == ConditionOperator.MayorIgual)
                    {
                        // La fecha de: (es >=)
                        parameters.Add("@FechaIni", DbType.DateTime).Value = (DateTime)condition.Value;
                    }
                    else if (condition.Field == "fecha" && condition.Operator == ConditionOperator.MenorIgual)
                    {
                        // La fecha de: (es <=)
                        parameters.Add("@FechaFin", DbType.DateTime).Value = (DateTime)condition.Value;
                    }
                }
                // Quitar las condiciones marcadas
                foreach (SearchCondition remove in removes)
                {
                    conditions.Remove(remove);
                }
            }
        }
        
        /// <summary>
        /// Obtiene el id de la empresa con la que el pedido deberá generar su documentación
        /// </summary>
        /// <param name="idSucursal">Id de la sucursal</param>
        /// <returns></returns>
        public int GetIdEmpresa(int idSucursal)
        {
            try
            {
                // Reads the company that owns a branch from a scalar function; the result is
                // unboxed straight to int, so a NULL or non-integer result throws and surfaces as
                // the BusinessException below.
                FunctionSQL function = new FunctionSQL("dbo", "fxEmpresaBySucursal", this.Connection, this.Transaction);
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return (int)function.GetScalar();
            }
            catch(Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar la empresa", ex);
            }
        }

        /// <summary>
        /// Carga los pedidos que sean recuperados del fxPedidosTransaccionesLST.
        /// 
        /// ATENCIÓN: Este criterio se usaba antes de generar el pedido pero al cambiar al proceso de la marcación
        ///             ya no es util, solo por si llegara a ser necesario
        /// </summary>
        /// <param name="idPedidoTit">Id del pedido (opcional)</param>
        /// <param name="fecha">Fecha con la que se generará el pedido</param>
        /// <param name="codigoSucursal">Código de la sucursal</param>
        /// <param name="anticipada">Determina si es Anticipada (true) o de Preventa (false)</param>
        /// <param name="origen">Origen de la información</param>
        /// <returns></returns>
        public DataTable LoadPedidos(string idPedidoTit, DateTime fecha, string codigoSucursal, bool anticipada, string origen)
        {
            try
            {
                DataTable dtPedidos;
                // A non-null idPedidoTit selects the single-transaction function; otherwise the
                // listing function is filtered by branch code, collection date, origin and type.
                // An empty string still counts as an id here, because only null switches to the
                // listing.
                if (idPedidoTit != null)
                {
                    FunctionSQL functionPedidos = new FunctionSQL("Sales", "fxPedidoTransaccion", this.Connection, this.Transaction);
                    functionPedidos.Parameters.Add("@IdPedidoTit", DbType.String).Value = idPedidoTit;
                    dtPedidos = functionPedidos.GetTable();
                }
                else
                {
                    SentenceSQL pedidos = new SentenceSQL(@"SELECT IdPedidoTransaccion, Sucursal, FechaCobro, Origen, Estatus, Tipo, Transaccion, Relacion FROM Sales.fxPedidosTransaccionesLST(@Sucursal, @FechaCobro, @Origen, @Tipo)", this.Connection, this.Transaction);
                    pedidos.Parameters.Add("@Sucursal", DbType.String).Value = codigoSucursal;
                    pedidos.Parameters.Add("@FechaCobro", DbType.DateTime).Value = fecha;
                    pedidos.Parameters.Add("@Origen", DbType.String).Value = origen;
                    // The type flag is "A" when anticipada is true and "N" otherwise; no other
                    // value is sent.
                    if (anticipada)
                        pedidos.Parameters.Add("@Tipo", DbType.String).Value = "A";
                    else
                        pedidos.Parameters.Add("@Tipo", DbType.String).Value = "N";

                    // The zero timeout is set only on the listing query; the single-id function
                    // keeps its default.
                    pedidos.CommandTimeOut = 0;
                    dtPedidos = pedidos.GetTable();
                }
                return dtPedidos;
            }
            catch (Exception ex)
            {
                // The id is concatenated into the message; for the listing call it is null, which
                // concatenates as nothing and leaves the brackets empty.
                throw new BusinessException("Ocurrió un problema al consultar el pedido [" + idPedidoTit + "] en Dorrivan", ex);
            }
        }

        /// <summary>
        /// Carga los pedidos que sean recuperados del fxPedidosTransaccionesLST.
        /// 
        /// ATENCIÓN: Este criterio se usaba antes de generar el pedido pero al cambiar al proceso de la marcación
        ///             ya no es util, solo por si llegara a ser necesario
        /// </summary>
        /// <param name="codigoSucursal">Código de la sucursal</param>
        /// <param name="fecha">Fecha con la que se generará el pedido</param>
        /// <param name="anticipada">Determina si es Anticipada (true) o de Preventa (false)</param>
        /// <param name="origen">Origen de la información</param>
        /// <returns></returns>
        public List<PedidoInfo> LoadPedidos(DateTime fecha, string codigoSucursal, bool anticipada, string origen)
        {
            List<PedidoInfo> pedidos = new List<PedidoInfo>();
            try
            {
                // Passing null forces the listing branch of the overload above. Each row's
                // Transaccion and Relacion texts are translated and all resulting orders are
                // flattened into one list, so orders are not kept apart by transaction id the way
                // TraducirPedidos(DataTable) keeps them.
                DataTable dtPedidos = this.LoadPedidos(null, fecha, codigoSucursal, anticipada, origen);
                foreach (DataRow row in dtPedidos.Rows)
                {
                    // The id is unboxed to int, so a NULL or differently typed column throws and
                    // aborts the whole load with the generic message.
                    int idPedidoTransaccion = (int)row["IdPedidoTransaccion"];
                    string transaccion = row["Transaccion"].ToString();
                    string relacion = row["Relacion"].ToString();
                    pedidos.AddRange(this.TraducirPedidos(transaccion, relacion));
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar los pedidos", ex);
            }

            return pedidos;
        }
        
        /// <summary>
        /// Marca se transacción
        /// </summary>
        /// <param name="idPedidoTransaccion">Id de la transacción</param>
        /// <param name="idBranch">Sucursal</param>
        /// <param name="fecha">Fecha del pedido</param>
        /// <param name="codigoSucursal">Código de la sucursal</param>
        /// <param name="anticipada">Determina si es Anticipada (true) o de Preventa (false)</param>
        /// <param name="origen">Origen de la información</param>
        public void MarcarTransaccion(int idPedidoTransaccion, int idBranch, DateTime fecha, string codigoSucursal, bool anticipada, string origen)
        {
            try
            {
                // Sets the status of the given transaction row to 'P' through
                // Sales.PedidosTransaccionesEstatus; the status is sent as a char value in a
                // string parameter.
                StoredProcedure mark = new StoredProcedure("Sales", "PedidosTransaccionesEstatus", this.Connection, this.Transaction);
                mark.Parameters.Add("@IdPedidoTransaccion", DbType.Int32).Value = idPedidoTransaccion;
                mark.Parameters.Add("@Estatus", DbType.String).Value = 'P';
                mark.Execute();
            }
            catch (BusinessException ex)
            {
                // A BusinessException passes through unchanged so its message is not wrapped
                // twice; any other exception becomes a BusinessException with the processing
                // message.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al procesar la transacción de pedidos", ex);
            }
        }

        /// <summary>
        /// Regresa un listado de pedidos XML definidos por su transacción y la relación con su remisión
        /// </summary>
        /// <param name="dtPedido">Tabla con información :origen de tipo XML</param>
        /// <returns></returns>
        public List<TransaccionDorrivan> TraducirPedidos(DataTable dtPedido)
        {
            try
            {
                // Rows are grouped by IdPedidoTransaccion: the first row with an id creates the
                // TransaccionDorrivan stored in the dictionary, and later rows with that id append
                // their orders to the same object. Example: rows with ids 5, 7, 5 give two
                // results, the one for 5 holding the orders of both of its rows.
                Dictionary<int, TransaccionDorrivan> dic = new Dictionary<int, TransaccionDorrivan>();
                foreach (DataRow row in dtPedido.Rows)
                {
                    TransaccionDorrivan pedidoInfo = new TransaccionDorrivan();
                    // Obtener transaccion
                    if (row.Table.Columns.Contains("IdPedidoTransaccion"))
                    {
                        int idPedidoTransaccion = (int)(row["IdPedidoTransaccion"] ?? 0);
                        if (dic.ContainsKey(idPedidoTransaccion))
                        {
                            pedidoInfo = dic[idPedidoTransaccion];
                        }
                        else
                        {
                            pedidoInfo.IdTransaccion = idPedidoTransaccion;
                            dic[idPedidoTransaccion] = pedidoInfo;
                        }
                    }
                    else
                    {
                        // When the table has no IdPedidoTransaccion column, the object built for
                        // the first row is stored under key 0 with IdTransaccion left at its
                        // default.
                        if (!dic.ContainsKey(0))
                            dic[0] = pedidoInfo;
                    }
                    // Each row's XML pair is parsed by the string overload; its failures arrive as
                    // BusinessException and the first catch below rethrows them unchanged.
                    string transaccion = row["Transaccion"].ToString();
                    string relacion = row["Relacion"].ToString();
                    pedidoInfo.Pedidos.AddRange(this.TraducirPedidos(transaccion, relacion));
                }

                // The list holds one TransaccionDorrivan per distinct transaction id found in the
                // table.
                return dic.Values.ToList();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al generar los pedidos", ex);
            }
        }
        
        /// <summary>
        /// Carga los datos de los pedidos tomando en cuenta las tabla generadas para Dorrivan
        /// </summary>
        /// <param name="transaccion">Transacción : origen de tipo XML</param>
        /// <param name="relacion">Relación de documentos : origen de tipo XML</param>
        /// <returns>Nos devuelve un tipo structPedido</returns>
        public List<PedidoInfo> TraducirPedidos(string transaccion, string relacion)
        {
            try
            {
                // Each PT element of the transaction becomes one PedidoInfo and each of its PD
                // children one PedidoDetInfo. String attributes are read with string casts and
                // become null when missing, while date, decimal and int attributes use explicit
                // casts that throw when the attribute is missing or malformed. Only FechaCobro has
                // a fallback, today's date at midnight. Comprobantes are the DP children of every
                // relation PT whose IdPedidoTit equals the order's IdDocumento.
                List<PedidoInfo> pedidos = new List<PedidoInfo>();
                // An empty transaction text is replaced by a root with no PT elements, so it
                // yields an empty list instead of a parse error; a null text is not caught by this
                // check and makes Parse throw.
                XDocument xTransaccion = XDocument.Parse(transaccion == string.Empty ? "<P/>" : transaccion);
                // An empty relation text becomes a root with one PT that has no DP children, so
                // every order gets an empty Comprobantes list.
                XDocument xRelacion = XDocument.Parse(relacion == string.Empty ? "<P><PT/></P>" : relacion);

                // Traducir la transacción
                var pedidosTmp = xTransaccion.Root.Elements("PT").Select(r => new PedidoInfo()
                {
                    IdDocumento = (string)r.Attribute("IdDocumento"),
                    Fecha = (DateTime)r.Attribute("Fecha"),
                    CodigoCliente = (string)r.Attribute("CodigoCliente"),
                    CondicionesPago = (string)r.Attribute("CondicionesPago"),
                    OrdenCompra = (string)r.Attribute("OrdenCompra"),
                    FechaOrdenCompra = (DateTime)r.Attribute("FechaOrdenCompra"),
                    FechaEntrega = (DateTime)r.Attribute("FechaEntrega"),
                    FechaCobro = r.Attribute("FechaCobro") != null ? (DateTime)r.Attribute("FechaCobro") : new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day),
                    Preventa = (string)r.Attribute("Preventa"),
                    Reparto = (string)r.Attribute("Reparto"),
                    Detalles = r.Elements("PD").Select(d => new PedidoDetInfo()
                    {
                        CodigoItem = (string)d.Attribute("CodigoItem"),
                        DescripcionItem = (string)d.Attribute("DescripcionItem"),
                        CantidadPTA = (decimal)d.Attribute("CantidadPTA"),
                        CantidadCAR = (decimal)d.Attribute("CantidadCAR"),
                        CantidadREC = (decimal)d.Attribute("CantidadREC"),
                        Cantidad = (decimal)d.Attribute("Cantidad"),
                        PrecioUnitario = (decimal)d.Attribute("PrecioUnitario"),
                        PorcDescuento1 = (decimal)d.Attribute("PorcDescuento1"),
                        PorcDescuento2 = (decimal)d.Attribute("PorcDescuento2"),
                        PorcDescuento3 = (decimal)d.Attribute("PorcDescuento3"),
                        PorcDescuento4 = (decimal)d.Attribute("PorcDescuento4"),
                        PorcDescuento5 = (decimal)d.Attribute("PorcDescuento5"),
                        MontoDesc1 = (decimal)d.Attribute("MontoDesc1"),
                        MontoDesc2 = (decimal)d.Attribute("MontoDesc2"),
                        MontoDesc3 = (decimal)d.Attribute("MontoDesc3"),
                        MontoDesc4 = (decimal)d.Attribute("MontoDesc4"),
                        MontoDesc5 = (decimal)d.Attribute("MontoDesc5"),
                        PorcImpV1 = (decimal)d.Attribute("PorcImpV1"),
                        PorcImpV2 = (decimal)d.Attribute("PorcImpV2"),
                        MontoImpV1 = (decimal)d.Attribute("MontoImpV1"),
                        MontoImpV2 = (decimal)d.Attribute("MontoImpV2"),
                        MontoIEPS = (decimal)d.Attribute("MontoIEPS"),
                        PrecioGenerico = (decimal)d.Attribute("PrecioGenerico"),
                        Litros = (decimal)d.Attribute("Litros"),
                        CategoriaFiscal = (string)d.Attribute("CategoriaFiscal"),
                        IdUnidadMedida = (int)d.Attribute("IdUnidadMedida_Onili"),
                        EAN = (string)d.Attribute("EAN")
                    }).ToList(),
                    // Traducir la relación de documentos
                    Comprobantes = xRelacion.Root.Elements("PT")
                        .Where(p => (string)p.Attribute("IdPedidoTit") == (string)r.Attribute("IdDocumento"))
                        .SelectMany(p => p.Elements("DP"), (p, c) => new PedidoDistribuidorInfo()
                        {
                            IdComprobanteOnili = (string)c.Attribute("IdComprobanteOnili"),
                            FechaComprobante = (DateTime)c.Attribute("FechaSys")
                        }).ToList()
                }).ToList();

                // The query is made concrete with ToList inside the try, so XML conversion errors
                // are raised here and wrapped with the generic message instead of escaping later
                // during enumeration.
                pedidos.AddRange(pedidosTmp);

                return pedidos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al generar los pedidos", ex);
            }
        }

        /// <summary>
        /// Actualiza la información del pedido de Dorrivan
        /// </summary>
        /// <param name="PedidoDorrivan">Información del pedido</param>
        public void UpdatePedidoDorrivan(PedidoDorrivanInfo PedidoDorrivan)
        {
            try
            {
                // Writes the Sales tracking row for an order. Dates below the fixed cutoff are
                // sent as NULL, so a default DateTime (year 1) means "not set". Example: an info
                // with no receivable date sends NULL for both IdCuentaPorCobrar and
                // FechaCuentaPorCobrar.
                StoredProcedure update = new StoredProcedure("Sales", "PedidosDorrivanUPD", this.Connection, this.Transaction);
                update.Parameters.Add("@IdPedidoTit", DbType.String).Value = PedidoDorrivan.IdPedidoTit;
                update.Parameters.Add("@FechaPedido", DbType.DateTime).Value = PedidoDorrivan.FechaPedido;
                // The receivable id and date are tied together: when the date is before the cutoff
                // year the id is sent as NULL too, even if IdDocumento holds text.
                // CancelarCuentaPorCobrar uses this by resetting FechaDocumento to its default.
                if (PedidoDorrivan.FechaDocumento.Year < 1970)
                {
                    update.Parameters.Add("@IdCuentaPorCobrar", DbType.String).Value = DBNull.Value;
                    update.Parameters.Add("@FechaCuentaPorCobrar", DbType.DateTime).Value = DBNull.Value;
                }
                else
                {
                    update.Parameters.Add("@IdCuentaPorCobrar", DbType.String).Value = PedidoDorrivan.IdDocumento;
                    update.Parameters.Add("@FechaCuentaPorCobrar", DbType.DateTime).Value = PedidoDorrivan.FechaDocumento;
                }
                // Timbrado, Error, Origen, Preventa and Reparto are assigned to their parameters
                // as they are, with no conversion to DBNull.
                update.Parameters.Add("@Timbrado", DbType.Boolean).Value = PedidoDorrivan.Timbrado;
                update.Parameters.Add("@Error", DbType.String).Value = PedidoDorrivan.Error;
                update.Parameters.Add("@Origen", DbType.String).Value = PedidoDorrivan.Origen;
                update.Parameters.Add("@Preventa", DbType.String).Value = PedidoDorrivan.Preventa;
                update.Parameters.Add("@Reparto", DbType.String).Value = PedidoDorrivan.Reparto;
                // The other dates use a strict greater-than against the first instant of the
                // cutoff year, while FechaDocumento checks only the year; a value exactly at that
                // instant becomes NULL here but would pass the FechaDocumento test.
                if (PedidoDorrivan.CreateDate > new DateTime(1970, 1, 1))
                {
                    update.Parameters.Add("@CreateDate", DbType.DateTime).Value = PedidoDorrivan.CreateDate;
                }
                else
                {
                    update.Parameters.Add("@CreateDate", DbType.DateTime).Value = DBNull.Value;
                }
                if (PedidoDorrivan.HoraTimbrado > new DateTime(1970, 1, 1))
                {
                    update.Parameters.Add("@HoraTimbrado", DbType.DateTime).Value = PedidoDorrivan.HoraTimbrado;
                }
                else
                {
                    update.Parameters.Add("@HoraTimbrado", DbType.DateTime).Value = DBNull.Value;
                }
                // IdComprobante becomes NULL only when the property is null; an empty string is
                // sent as an empty string.
                if (PedidoDorrivan.IdComprobante != null)
                {
                    update.Parameters.Add("@IdComprobante", DbType.String).Value = PedidoDorrivan.IdComprobante;
                }
                else
                {
                    update.Parameters.Add("@IdComprobante", DbType.String).Value = DBNull.Value;
                }
                if (PedidoDorrivan.FechaComprobante > new DateTime(1970, 1, 1))
                {
                    update.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = PedidoDorrivan.FechaComprobante;
                }
                else
                {
                    update.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = DBNull.Value;
                }
                update.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al guardar el regisotr del pedido", ex);
            }
        }

        /// <summary>
        /// Actualiza la información del pedido de Dorrivan
        /// </summary>
        /// <param name="PedidoDorrivan">Información del pedido</param>
        public void UpdatePedidoDorrivanDistribucion(PedidoDorrivanInfo PedidoDorrivan)
        {
            try
            {
                // Same tracking update against the Distribution procedure. The order id goes to
                // @IdPedido and the receivable fields to @IdDocumento and @FechaDocumento, so the
                // two update methods must be changed together.
                StoredProcedure update = new StoredProcedure("Distribution", "PedidosDorrivanUPD", this.Connection, this.Transaction);
                update.Parameters.Add("@IdPedido", DbType.String).Value = PedidoDorrivan.IdPedidoTit;
                update.Parameters.Add("@FechaPedido", DbType.DateTime).Value = PedidoDorrivan.FechaPedido;
                // Same NULL rules as UpdatePedidoDorrivan, but the parameter names match the
                // distribution procedure.
                if (PedidoDorrivan.FechaDocumento.Year < 1970)
                {
                    update.Parameters.Add("@IdDocumento", DbType.String).Value = DBNull.Value;
                    update.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = DBNull.Value;
                }
                else
                {
                    update.Parameters.Add("@IdDocumento", DbType.String).Value = PedidoDorrivan.IdDocumento;
                    update.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = PedidoDorrivan.FechaDocumento;
                }
                update.Parameters.Add("@Timbrado", DbType.Boolean).Value = PedidoDorrivan.Timbrado;
                update.Parameters.Add("@Error", DbType.String).Value = PedidoDorrivan.Error;
                update.Parameters.Add("@Origen", DbType.String).Value = PedidoDorrivan.Origen;
                update.Parameters.Add("@Preventa", DbType.String).Value = PedidoDorrivan.Preventa;
                update.Parameters.Add("@Reparto", DbType.String).Value = PedidoDorrivan.Reparto;
                if (PedidoDorrivan.CreateDate > new DateTime(1970, 1, 1))
                {
                    update.Parameters.Add("@CreateDate", DbType.DateTime).Value = PedidoDorrivan.CreateDate;
                }
                else
                {
                    update.Parameters.Add("@CreateDate", DbType.DateTime).Value = DBNull.Value;
                }
                if (PedidoDorrivan.HoraTimbrado > new DateTime(1970, 1, 1))
                {
                    update.Parameters.Add("@HoraTimbrado", DbType.DateTime).Value = PedidoDorrivan.HoraTimbrado;
                }
                else
                {
                    update.Parameters.Add("@HoraTimbrado", DbType.DateTime).Value = DBNull.Value;
                }
                if (PedidoDorrivan.IdComprobante != null)
                {
                    update.Parameters.Add("@IdComprobante", DbType.String).Value = PedidoDorrivan.IdComprobante;
                }
                else
                {
                    update.Parameters.Add("@IdComprobante", DbType.String).Value = DBNull.Value;
                }
                if (PedidoDorrivan.FechaComprobante > new DateTime(1970, 1, 1))
                {
                    update.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = PedidoDorrivan.FechaComprobante;
                }
                else
                {
                    update.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = DBNull.Value;
                }
                update.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al guardar el regisotr del pedido", ex);
            }
        }

        /// <summary>
        /// Obtiene la cuenta por cobrar del pedido proporcionado
        /// </summary>
        /// <param name="idPedidoTit">Id del pedido</param>
        /// <param name="fechaPedido">Fecha del pedido</param>
        /// <returns>Cuenta por cobrar encontrada, si no existe el pedido devuelve string.empty</returns>
        public string GetCuentaPorCobrarByPedido(string idPedidoTit, DateTime fechaPedido)
        {
            string idCuentaPorCobrar = string.Empty;
            try
            {
                // Buscar la cuenta por cobrar del pedido
                FunctionSQL pedidoSel = new FunctionSQL("Credit", "fxCuentaPorCobrarPedido", this.Connection, this.Transaction);
                pedidoSel.Parameters.Add("@IdPedidoTit", DbType.String).Value = idPedidoTit;
                pedidoSel.Parameters.Add("@Fecha", DbType.DateTime).Value = fechaPedido;
                // ToString gives the id as text; a DBNull result becomes an empty string, which
                // CancelarCuentaPorCobrarRefacturacion reads as "no receivable". A null result
                // would throw on ToString and be wrapped below.
                idCuentaPorCobrar = pedidoSel.GetScalar().ToString();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar el pedido de dorrivan", ex);
            }

            return idCuentaPorCobrar;
        }

        /// <summary>
        /// Obtiene el pedido de Dorrivan después de haber hecho su cancelación y generación de cuenta por cobrar
        /// </summary>
        /// <param name="idPedidoTit">Id del pedido</param>
        /// <param name="fechaPedido">Fecha del pedido</param>
        public PedidoDorrivanInfo GetPedidoDorrivan(string idPedidoTit, DateTime fechaPedido, string origen)
        {
            // The reader is declared outside the try so the finally block can close it whether the
            // read succeeds or throws.
            IDataReader dataReader = null;
            PedidoDorrivanInfo pedidoDorrivan = new PedidoDorrivanInfo();
            try
            {
                // Buscar la cancelación del pedido
                FunctionSQL pedidoSel = new FunctionSQL("Sales", "fxPedidoDorrivanSEL", this.Connection, this.Transaction);
                pedidoSel.Parameters.Add("@IdPedidoTit", DbType.String).Value = idPedidoTit;
                pedidoSel.Parameters.Add("@FechaPedido", DbType.DateTime).Value = fechaPedido;
                pedidoSel.Parameters.Add("@Origen", DbType.String).Value = origen;
                dataReader = pedidoSel.GetReader();
                // Only the first row is read; with no row, the new PedidoDorrivanInfo is returned
                // without any field set by this method.
                if (dataReader.Read())
                {
                    pedidoDorrivan.IdPedidoTit = dataReader["IdPedidoTit"].ToString();
                    pedidoDorrivan.FechaPedido = (DateTime)dataReader["FechaPedido"];
                    // Nullable columns are copied only when they are not DBNull, so the info keeps
                    // its own values for absent receivable, creation, stamping and comprobante
                    // data.
                    if (dataReader["IdCuentaPorCobrar"] != DBNull.Value)
                    {
                        pedidoDorrivan.IdDocumento = dataReader["IdCuentaPorCobrar"].ToString();
                    }
                    if (dataReader["FechaCuentaPorCobrar"] != DBNull.Value)
                    {
                        pedidoDorrivan.FechaDocumento = (DateTime)dataReader["FechaCuentaPorCobrar"];
                    }
                    pedidoDorrivan.Origen = dataReader["Origen"].ToString();
                    // Timbrado is unboxed without a DBNull check, so a NULL in that column throws
                    // and is wrapped as BusinessException.
                    pedidoDorrivan.Timbrado = (Boolean)dataReader["Timbrado"];
                    pedidoDorrivan.Error = dataReader["Error"].ToString();
                    if (dataReader["CreateDate"] != DBNull.Value)
                    {
                        pedidoDorrivan.CreateDate = (DateTime)dataReader["CreateDate"];
                    }
                    if (dataReader["HoraTimbrado"] != DBNull.Value)
                    {
                        pedidoDorrivan.HoraTimbrado = (DateTime)dataReader["HoraTimbrado"];
                    }
                    if (dataReader["IdComprobante"] != DBNull.Value)
                    {
                        pedidoDorrivan.IdComprobante = dataReader["IdComprobante"].ToString();
                    }
                    if (dataReader["FechaComprobante"] != DBNull.Value)
                    {
                        pedidoDorrivan.FechaComprobante = (DateTime)dataReader["FechaComprobante"];
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar el pedido de dorrivan", ex);
            }
            finally
            {
                if (dataReader != null && !dataReader.IsClosed)
                    dataReader.Close();
            }

            return pedidoDorrivan;
        }

        /// <summary>
        /// Obtiene el pedido de Dorrivan después de haber hecho su cancelación y generación de cuenta por cobrar
        /// </summary>
        /// <param name="idPedidoTit">Id del pedido</param>
        /// <param name="fechaPedido">Fecha del pedido</param>
        public PedidoDorrivanInfo GetPedidoDorrivanDistribucion(string idPedidoTit, DateTime fechaPedido, string origen)
        {
            IDataReader dataReader = null;
            PedidoDorrivanInfo pedidoDorrivan = new PedidoDorrivanInfo();
            try
            {
                // Buscar la cancelación del pedido
                FunctionSQL pedidoSel = new FunctionSQL("Distribution", "fxPedidoDorrivanSEL", this.Connection, this.Transaction);
                pedidoSel.Parameters.Add("@IdPedido", DbType.String).Value = idPedidoTit;
                pedidoSel.Parameters.Add("@FechaPedido", DbType.DateTime).Value = fechaPedido;
                pedidoSel.Parameters.Add("@Origen", DbType.String).Value = origen;
                dataReader = pedidoSel.GetReader();
                if (dataReader.Read())
                {
                    pedidoDorrivan.IdPedidoTit = dataReader["IdPedido"].ToString();
                    pedidoDorrivan.FechaPedido = (DateTime)dataReader["FechaPedido"];
                    if (dataReader["IdDocumento"] != DBNull.Value)
                    {
                        pedidoDorrivan.IdDocumento = dataReader["IdDocumento"].ToString();
                    }
                    if (dataReader["FechaDocumento"] != DBNull.Value)
                    {
                        pedidoDorrivan.FechaDocumento = (DateTime)dataReader["FechaDocumento"];
                    }
                    pedidoDorrivan.Origen = dataReader["Origen"].ToString();
                    pedidoDorrivan.Timbrado = (Boolean)dataReader["Timbrado"];
                    pedidoDorrivan.Error = dataReader["Error"].ToString();
                    if (dataReader["CreateDate"] != DBNull.Value)
                    {
                        pedidoDorrivan.CreateDate = (DateTime)dataReader["CreateDate"];
                    }
                    if (dataReader["HoraTimbrado"] != DBNull.Value)
                    {
                        pedidoDorrivan.HoraTimbrado = (DateTime)dataReader["HoraTimbrado"];
                    }
                    if (dataReader["IdComprobante"] != DBNull.Value)
                    {
                        pedidoDorrivan.IdComprobante = dataReader["IdComprobante"].ToString();
                    }
                    if (dataReader["FechaComprobante"] != DBNull.Value)
                    {
                        pedidoDorrivan.FechaComprobante = (DateTime)dataReader["FechaComprobante"];
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar el pedido de dorrivan", ex);
            }
            finally
            {
                if (dataReader != null && !dataReader.IsClosed)
                    dataReader.Close();
            }

            return pedidoDorrivan;
        }

        /// <summary>
        /// Obtiene el pedido de Dorrivan después de haber hecho su cancelación y generación de cuenta por cobrar
        /// </summary>
        /// <param name="idPedidoTit">Id del pedido</param>
        /// <param name="fechaPedido">Fecha del pedido</param>
        public PedidoDorrivanInfo GetPedidoDorrivan(string idPedidoTit, DateTime fechaPedido, string origen, string preventa, string reparto, bool distribucion = false)
        {
            PedidoDorrivanInfo info;
            try
            {
                // The distribucion flag picks the Distribution or Sales lookup; everything after
                // it is shared.
                info = distribucion ? this.GetPedidoDorrivanDistribucion(idPedidoTit, fechaPedido, origen) : this.GetPedidoDorrivan(idPedidoTit, fechaPedido, origen);
                // An empty IdPedidoTit from the lookup is taken as "no stored record". The key
                // fields come from the arguments and CreateDate is set to the current local time,
                // so a later update sends a real creation date instead of NULL.
                if (info.IdPedidoTit == string.Empty)
                {
                    info.IdPedidoTit = idPedidoTit;
                    info.FechaPedido = fechaPedido;
                    info.Origen = origen;
                    info.CreateDate = DateTime.Now;
                }
                // Preventa and Reparto always take the caller's values, replacing what was read;
                // CancelarCuentaPorCobrar passes empty strings here.
                info.Preventa = preventa;
                info.Reparto = reparto;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar el pedido de dorrivan", ex);
            }

            return info;
        }

        /// <summary>
        /// Ontiene información de la sucursal
        /// </summary>
        /// <param name="idSucursal">Id de la sucursal</param>
        /// <returns></returns>
        public VentaDorrivan LoadInfoSucursal(int idSucursal)
        {
            try
            {
                // Builds the invoicing settings for a branch from three services. The security
                // branch supplies the branch code, the credit branch (looked up by id and that
                // code) supplies the default cash register, and the first business unit of the
                // branch supplies the CFD series.
                VentaDorrivan ventaDorrivan = new VentaDorrivan();
                Miratix.Kernel.Security.SucursalService service = new Miratix.Kernel.Security.SucursalService(this.SessionID, this.Connection, this.Transaction);
                Miratix.Kernel.Security.SucursalInfo branch = service.Create();
                service.GetDetail(idSucursal, branch, true);

                Miratix.Business.Credito.SucursalService serviceSucursal = new Miratix.Business.Credito.SucursalService(this.SessionID, this.Connection, this.Transaction);
                Miratix.Business.Credito.SucursalInfo sucursalInfo = serviceSucursal.Create();
                // This lookup needs branch.Code, so the security-branch detail has to be loaded
                // first.
                serviceSucursal.GetDetail(idSucursal, branch.Code, sucursalInfo, true);
                // Consultar unidad de negocio
                UnidadNegocioService unidadNegocioService = new UnidadNegocioService(this.SessionID, this.Connection, this.Transaction);
                UnidadNegocioInfo unidadNegocio = unidadNegocioService.GetFirstUnidad(idSucursal);

                ventaDorrivan.IdCaja = sucursalInfo.IdCajaPredeterminada;
                ventaDorrivan.IdSucursal = idSucursal;
                ventaDorrivan.IdCFDSerie = unidadNegocio.IdCFDSerie;

                return ventaDorrivan;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al cargar la información de la sucursal", ex);
            }
        }

        /// <summary>
        /// Timbra el pedido de Dorrivan, actualiza su mensaje de excepción y de marca el pedido como que se procesó en Admintopn
        /// </summary>
        /// <param name="origen">Es el origen del pedido, éste sirve para conformar su llave</param>
        /// <param name="pedido">Información del pedido</param>
        public void TimbrarPedido(string origen, PedidoInfo pedido)
        {
            PedidoDorrivanInfo pedidoDorrivan = null;
            try
            {
                // Loads or initialises the tracking record with the order's id, date, Preventa and
                // Reparto. Stamping happens only when the record is not yet stamped and has a
                // comprobante id, so calling this again after success only rewrites the record.
                pedidoDorrivan = pedidoDorrivan = this.GetPedidoDorrivan(pedido.IdDocumento, pedido.Fecha, origen, pedido.Preventa, pedido.Reparto);
                if (pedidoDorrivan.Timbrado == false && pedidoDorrivan.IdComprobante != null)
                {
                    // Si fue marcado como False entonces se realizará el timbrado  
                    FacturaService facturaService = new FacturaService(this.SessionID, this.Connection, this.Transaction);
                    // Timbrar el comprobante fiscal
                    facturaService.Timbrar(pedidoDorrivan.IdComprobante, true);
                    // The flags are set only after Timbrar returns, so a failed stamping leaves
                    // Timbrado false and the catch records the error.
                    pedidoDorrivan.Timbrado = true;
                    pedidoDorrivan.HoraTimbrado = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller carries on and the error
                // text is stored in the tracking record. If loading the record failed,
                // pedidoDorrivan is null and only the event log entry remains.
                if (pedidoDorrivan != null)
                {
                    pedidoDorrivan.Timbrado = false;
                    pedidoDorrivan.Error = ex.ToString();
                }
                Miratix.Kernel.Tracing.EventLog.WriteEntry("Pedidos. No se logro timbrar el pedido [" + pedido.IdDocumento + "]:" + ex.ToString(), EventLogType.Error);
            }
            finally
            {
                // The update runs on success and on failure; an exception thrown by
                // UpdatePedidoDorrivan here is not caught and propagates to the caller.
                if (pedidoDorrivan != null)
                {
                    this.UpdatePedidoDorrivan(pedidoDorrivan);
                }
            }
        }

        /// <summary>
        /// Timbra el comprobante fiscal del pedido
        /// </summary>
        /// <param name="idComprobante">Id del comprobante</param>
        public void TimbrarPedido(string idComprobante)
        {
            try
            {
                // Stamps a comprobante by id with the same Timbrar call as the order overload,
                // without touching any tracking record; failures are wrapped and rethrown instead
                // of logged.
                FacturaService facturaService = new FacturaService(this.SessionID, this.Connection, this.Transaction);
                // Timbrar el comprobante fiscal
                facturaService.Timbrar(idComprobante, true);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al timbrar el pedido", ex);
            }
        }

        /// <summary>
        /// Genera las formas de pago de la cuenta por cobrar
        /// </summary>
        /// <param name="idCaja">Id de la caja</param>
        /// <param name="idCuentaPorCobrar">Id de la cuenta por cobrar</param>
        public CuentaPorCobrarInfo GenerarCobranza(int idCaja, int idFormaPago, string idCuentaPorCobrar)
        {
            try
            {
                CuentaPorCobrarService cxcService = new CuentaPorCobrarService(this.SessionID, this.Connection, this.Transaction);
                // Loads the receivable by id and passes it to the object overload without a new
                // statement date, so a draft is applied with no step arguments.
                CuentaPorCobrarInfo cxc = cxcService.GetDetail(idCuentaPorCobrar);

                return this.GenerarCobranza(idCaja, idFormaPago, cxc);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la cobranza de la cuenta por cobrar [" + idCuentaPorCobrar + "]", ex);
            }
        }

        /// <summary>
        /// Genera las formas de pago de la cuenta por cobrar
        /// </summary>
        /// <param name="idCaja">Id de la caja</param>
        /// <param name="CxC">Cuenta por cobrar</param>
        public CuentaPorCobrarInfo GenerarCobranza(int idCaja, int idFormaPago, CuentaPorCobrarInfo CxC, DateTimeOffset? nuevaFechaEdoCuenta = null)
        {
            try
            {
                // Servicios
                CuentaPorCobrarService cxcService = new CuentaPorCobrarService(this.SessionID, this.Connection, this.Transaction);

                // Aplicar la cuenta por cobrar si está en captura
                if (CxC.Status == DocumentStatus.BORRADOR)
                {
                    // A draft receivable is first advanced with the APPLY step. Step arguments are
                    // built only when a new statement date is given, as a JSON object under
                    // STEP_ARGS holding FechaMovimiento; otherwise null is passed.
                    Dictionary<string, object> args = null;
                    if (nuevaFechaEdoCuenta.HasValue)
                    {
                        args = new Dictionary<string, object>();
                        Newtonsoft.Json.Linq.JObject stepArgs = new Newtonsoft.Json.Linq.JObject();
                        stepArgs.Add("FechaMovimiento", nuevaFechaEdoCuenta);
                        args.Add("STEP_ARGS", stepArgs);
                    }
                    cxcService.NextStep(CxC.Identity, "APPLY", args);
                }
                // Revisar si es de contado y no se ha creado la cobranza
                if (CxC.IdCobranzaTit.Trim() == string.Empty && CxC.CondicionesPago == "E")
                {
                    // For cash terms ("E") with no collection yet, the receivable is reloaded so
                    // the applied state and current balance are used, then passed through
                    // RedondeoPorDiferenciaFiscal before Saldo is taken as the payment amount.
                    CxC = cxcService.GetDetail(CxC.Identity);
                    CxC = cxcService.RedondeoPorDiferenciaFiscal(CxC, null);
                    // Objetos 
                    CobranzaFormaPagoDetail autoCobranza = new CobranzaFormaPagoDetail();

                    // Cargar la información de la forma de pago
                    autoCobranza.IdCaja = idCaja;
                    autoCobranza.FormaPagoDetail = new List<FormaPagoDetail>();
                    FormaPagoDetail formaPagoDetail = new FormaPagoDetail();
                    formaPagoDetail.FormaPago = new FormaPagoInfo();
                    // The whole balance is paid by one payment line in the given cash register,
                    // dated by the receivable's FechaAfectacion in the GenerarAutoCobranza call
                    // below.
                    formaPagoDetail.Monto = CxC.Saldo;

                    // Cargar información para la forma de pago de contado
                    FormaPagoService formaPagoService = new FormaPagoService(this.SessionID, this.Connection, this.Transaction);
                    // An idFormaPago of 0 means the branch's payment method with code "01"; any
                    // other value is read from the payment method cache.
                    if (idFormaPago == 0)
                    {
                        formaPagoService.GetDetail(CxC.IdSucursal, "01", formaPagoDetail.FormaPago, true);
                    }
                    else
                    {
                        formaPagoDetail.FormaPago = formaPagoService.GetDetailFromCache(idFormaPago);
                    }
                    formaPagoDetail.IdFormaPago = formaPagoDetail.FormaPago.Identity;
                    autoCobranza.FormaPagoDetail.Add(formaPagoDetail);

                    cxcService.GenerarAutoCobranza(CxC, autoCobranza, CxC.FechaAfectacion);
                }

                // Revisar si es de de crédito
                if (CxC.IdCobranzaTit.Trim() == string.Empty && CxC.CondicionesPago == "C")
                {
                    // Credit terms ("C") with no collection compute an amount from the debtor
                    // profile. Only a non-zero amount adjusts the debtor's loan balance and
                    // records the loan against this receivable's id and balance. This block uses
                    // the CxC object without reloading it after APPLY. Because "E" and "C" differ,
                    // at most one of the two blocks runs per call.
                    ImporteCalculado base2 = new ImporteCalculado();
                    base2 = cxcService.CalculaImportePerfil(CxC);

                    if (base2.importeCalculado != 0)
                    { 
                        //servicio que invoca los métodos
                        DeudorService deudorService = new DeudorService(this.SessionID, this.Connection, this.Transaction);
                        //llama al método que realiza la actualización
                        deudorService.AfectaAdeudoPrestamo(base2);
                        //registro de prestamo y afectacion
                        cxcService.PrestamosAfectacionesSet(CxC.Identity, CxC.Saldo, base2);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al generar la cobranza de la cuenta por cobrar [" + CxC.Identity + "]", ex);
            }

            // The returned object is the reloaded receivable in the cash case and the argument
            // itself otherwise.
            return CxC;
        }

        /// <summary>
        /// Genera una cuenta por cobrar a partir de la información de un pedido (DorrivanInfo)
        /// </summary>
        /// <param name="idSucursal">Id de la sucursal</param>
        /// <param name="pedido">Información del pedido</param>
        /// <returns></returns>
        public CuentaPorCobrarInfo GenerarCuentaPorCobrar(int idCFDSerie, int idSucursal, PedidoInfo pedido, DateTimeOffset? nuevaFechaAfectacion = null)
        {
            try
            {
                // Builds an unsaved receivable from a translated order; nothing is written to the
                // database here. The order's Cliente must be a Ventas ClienteInfo with its Deudor
                // loaded, since the casts below throw otherwise. Concept, origin and currency ids
                // are fixed values.
                CuentaPorCobrarInfo cxc = new CuentaPorCobrarInfo();

                cxc.CondicionesPago = pedido.CondicionesPago;
                cxc.IdDeudor = ((Miratix.Business.Ventas.ClienteInfo)pedido.Cliente).Deudor.Identity;
                cxc.IdConcepto = 1;
                cxc.IdOrigen = 1;
                cxc.IdDivisa = 100; // Peso Mexicano
                cxc.IdCFDSerie = idCFDSerie;
                cxc.IdDocumentoRef = pedido.IdDocumento;
                cxc.FechaDocumentoRef = pedido.Fecha;
                // The due date is the reference date plus the debtor's credit days. Example: an
                // order on day D with DiasCredito 30 is due on D + 30 days.
                cxc.Vencimiento = cxc.FechaDocumentoRef.AddDays(((Miratix.Business.Ventas.ClienteInfo)pedido.Cliente).Deudor.DiasCredito);
                cxc.IdSucursal = idSucursal;
                cxc.Observaciones = string.Empty;
                // Asignar el nuevo formato de la referencia
                cxc.ReferenciaAlf = pedido.Reparto;
                // Asignar nuevo campos para CFDí
                cxc.OrdenCompra = pedido.OrdenCompra;
                cxc.FechaOrdenCompra = pedido.FechaOrdenCompra;
                // NumRemision takes 10 characters starting at index 4 of the order id, so a
                // non-empty id must be at least 14 characters long or Substring throws. Example:
                // "ABCD0123456789Z" gives "0123456789".
                cxc.NumRemision = pedido.IdDocumento != string.Empty ? pedido.IdDocumento.Substring(4, 10) : pedido.IdDocumento;
                cxc.FechaRemision = pedido.Fecha;
                cxc.FechaEntrega = pedido.FechaEntrega;
                // The next step builds FechaAfectacion from FechaCobro, or from the clock time of
                // nuevaFechaAfectacion when given (its own offset is dropped). The offset used is
                // only the whole hours of the current local offset, so +05:30 would become +05:00.
                cxc.IdSucursal = idSucursal;
                // Fecha de afectación
                if (!nuevaFechaAfectacion.HasValue)
                    cxc.FechaAfectacion = new DateTimeOffset(pedido.FechaCobro, TimeSpan.FromHours(DateTimeOffset.Now.Offset.Hours));
                else
                    cxc.FechaAfectacion = new DateTimeOffset(nuevaFechaAfectacion.Value.DateTime, TimeSpan.FromHours(DateTimeOffset.Now.Offset.Hours));
                // pedidoDesc is reset for each line from the order-level discount loaded below,
                // and may be cleared for a single line.
                PedidoDescuentoInfo pedidoDesc;
                // Validación de contado y listas
                if (cxc.CondicionesPago == "E")
                {
                    // For cash terms the receivable's FormaPago is the code of the debtor's
                    // payment method, or of the branch method with code "01" when the debtor has
                    // none (IdFormaPago 0).
                    FormaPagoService formaPagoService = new FormaPagoService(this.SessionID, this.Connection, this.Transaction);
                    FormaPagoInfo formaPagoInfo = formaPagoService.Create();
                    if (((Miratix.Business.Ventas.ClienteInfo)pedido.Cliente).Deudor.IdFormaPago == 0)
                    {
                        formaPagoService.GetDetail(idSucursal, "01", formaPagoInfo, true);
                    }
                    else
                    {
                        formaPagoService.GetDetail(((Miratix.Business.Ventas.ClienteInfo)pedido.Cliente).Deudor.IdFormaPago, formaPagoInfo, true);
                    }
                    cxc.FormaPago = formaPagoInfo.FormaPagoBase.Code;
                }
                // Each comprobante from the relation XML is copied onto the receivable as a
                // related comprobante with its id and date.
                if (pedido.Comprobantes.Count > 0)
                {
                    foreach (var factura in pedido.Comprobantes)
                    {
                        CuentaPorCobrarComprobanteRel compRelacionados = new CuentaPorCobrarComprobanteRel();
                        compRelacionados.IdComprobante = factura.IdComprobanteOnili;
                        compRelacionados.FechaComprobante = factura.FechaComprobante;
                        cxc.ComprobantesRelacionados.Add(compRelacionados);
                    }
                }
                // The discount lookup needs pedido.PedidoDorrivan to be loaded before this call,
                // because its Origen is part of the key.
                PedidoDescuentoInfo pedidoDescPedido = this.GetPedidoImpDescPorc(pedido.IdDocumento, pedido.Fecha, pedido.PedidoDorrivan.Origen);
                // Each order line becomes one receivable line with price, discounts and up to
                // three taxes; lines with zero quantity are built and then skipped.
                foreach (PedidoDetInfo detPedido in pedido.Detalles)
                {
                    pedidoDesc = pedidoDescPedido;
                    CuentaPorCobrarDetail cxcDetail = new CuentaPorCobrarDetail();
                    cxcDetail.SetAdded();
                    Miratix.Business.Contabilidad.SucursalService sucursalService = new Miratix.Business.Contabilidad.SucursalService(this.SessionID, this.Connection, this.Transaction);
                    // The branch's company is read for each line, from cache, because the IEPS
                    // rate depends on it.
                    Miratix.Business.Contabilidad.SucursalInfo sucursalInfo = sucursalService.GetDetailFromCache(idSucursal);

                    cxcDetail.CodigoConcepto = detPedido.CodigoItem;
                    cxcDetail.DescripcionConcepto = detPedido.DescripcionItem;
                    cxcDetail.Cantidad = detPedido.Cantidad;
                    // Zero-price lines use PrecioGenerico as price and also as Descuento1 and IVA
                    // base, so their net is zero and their tax rates are 0. Otherwise, unless the
                    // debtor itemises IEPS (DesgloseIEPS), the IEPS amount is rescaled from the
                    // collection-date rate to the affectation-date rate and taken out of the
                    // price. Example: price 10, MontoIEPS 1, rates 0.10 and 0.12 give 10 - 1 /
                    // 0.10 * 0.12 = 8.8.
                    if (detPedido.PrecioUnitario == 0)
                        cxcDetail.PrecioUnitario = detPedido.PrecioGenerico;
                    else
                        cxcDetail.PrecioUnitario = detPedido.PrecioUnitario - ((pedido.Cliente as Miratix.Business.Ventas.ClienteInfo).Deudor.DesgloseIEPS ? 0 : detPedido.MontoIEPS / this.GetIepsByCompany(sucursalInfo.IdCompany, pedido.FechaCobro.Date) * this.GetIepsByCompany(sucursalInfo.IdCompany, cxc.FechaAfectacion.Date));

                    cxcDetail.ClaveProductoServicio = detPedido.CategoriaFiscal;
                    cxcDetail.IdUnidadMedida = detPedido.IdUnidadMedida;
                    cxcDetail.GTIN = detPedido.EAN;
                    cxcDetail.Descuentos.PorcentajeDescuento1 = detPedido.PorcDescuento1;
                    cxcDetail.Descuentos.PorcentajeDescuento2 = detPedido.PorcDescuento2;
                    cxcDetail.Descuentos.PorcentajeDescuento3 = detPedido.PorcDescuento3;
                    cxcDetail.Descuentos.PorcentajeDescuento4 = detPedido.PorcDescuento4;
                    cxcDetail.Descuentos.PorcentajeDescuento5 = detPedido.PorcDescuento5;

                    // Sólo si trae precio de descuentos dejar que vengan los montos, de lo contrario asignar el o los descuentos especiales
                    if (detPedido.PrecioUnitario == 0)
                    {
                        cxcDetail.Descuentos.Descuento1 = detPedido.PrecioGenerico;
                    }
                    else
                    {
                        // Line-level discount amounts come straight from the order; the
                        // order-level discount is used only when their Total is zero.
                        cxcDetail.Descuentos.Descuento1 = detPedido.MontoDesc1;
                        cxcDetail.Descuentos.Descuento2 = detPedido.MontoDesc2;
                        cxcDetail.Descuentos.Descuento3 = detPedido.MontoDesc3;
                        cxcDetail.Descuentos.Descuento4 = detPedido.MontoDesc4;
                        cxcDetail.Descuentos.Descuento5 = detPedido.MontoDesc5;

                        // For the order-level discount, Porcentaje true means Cantidad is a
                        // percentage of the adjusted unit price, and otherwise it is a fixed
                        // amount. Example: price 20 and Cantidad 5 give Descuento1 = 1 as a
                        // percentage, or 5 as a fixed amount.
                        if (cxcDetail.Descuentos.Total == 0 && pedidoDesc != null)
                        {
                            if (pedidoDesc.Porcentaje == true)
                            {
                                cxcDetail.Descuentos.Descuento1 = cxcDetail.PrecioUnitario * (pedidoDesc.Cantidad / 100);
                            }
                            else
                            {
                                cxcDetail.Descuentos.Descuento1 = pedidoDesc.Cantidad;
                            }
                        }
                        else
                        {
                            // Once a line has its own discounts, pedidoDesc is cleared for
                            // this line only, so it is treated as having no order-level
                            // discount.
                            pedidoDesc = null;
                        }
                    }

                    //  IVA
                    ImpuestoService impuestoService = new ImpuestoService(this.SessionID, this.Connection, this.Transaction);
                    // IVA uses tax id 2 from the cache. Its base is the adjusted price less all
                    // five discounts (for example 8.8 with discounts summing to 1 gives 7.8) and
                    // its rate is PorcImpV1. Zero-price lines get PrecioGenerico as base and a
                    // rate of 0.
                    ImpuestoDetailInfo impuesto = new ImpuestoDetailInfo();
                    impuesto.Impuesto = impuestoService.GetDetailFromCache(2);
                    if (detPedido.PrecioUnitario == 0)
                    {
                        impuesto.Base = detPedido.PrecioGenerico;
                    }
                    else
                    {
                        impuesto.Base = cxcDetail.PrecioUnitario - cxcDetail.Descuentos.Descuento1 - cxcDetail.Descuentos.Descuento2 - cxcDetail.Descuentos.Descuento3 - cxcDetail.Descuentos.Descuento4 - cxcDetail.Descuentos.Descuento5;
                    }
                    impuesto.TipoAplicacion = "T";
                    impuesto.TipoFactor = "T";
                    impuesto.TasaOCuota = detPedido.PrecioUnitario == 0 ? 0 : detPedido.PorcImpV1;
                    impuesto.Clasificacion = "IVA";
                    cxcDetail.Impuestos.Add(impuesto);

                    // IEPS entries are added only when the line carries an IEPS amount: an
                    // IVA_IEPS entry (tax 21) on the rescaled IEPS amount and an IEPS entry (tax
                    // 17, factor "C") on litres at the affectation-date rate.
                    if (detPedido.MontoIEPS != 0)
                    {
                        impuesto = new ImpuestoDetailInfo();
                        impuesto.Impuesto = impuestoService.GetDetailFromCache(21);

                        // La tasa del IEPS según la empresa
                        decimal iepsFecha = this.GetIepsByCompany(sucursalInfo.IdCompany, cxc.FechaAfectacion.Date);
                        decimal iepsFechaCobro = this.GetIepsByCompany(sucursalInfo.IdCompany, pedido.FechaCobro.Date);
                        // pedidoDesc is non-null here only when the order-level discount was
                        // applied to this line or the line has zero price. A percentage discount
                        // reduces the IVA_IEPS base by the same percentage and a fixed one leaves
                        // it unchanged. Example: MontoIEPS 1.2, equal rates and 10 percent give
                        // 1.2 - 0.12 = 1.08.
                        if (pedidoDesc != null)
                        {
                            if (pedidoDesc.Porcentaje == true)
                            {
                                impuesto.Base = detPedido.MontoIEPS * iepsFecha / iepsFechaCobro - detPedido.MontoIEPS * iepsFecha / iepsFechaCobro * (pedidoDesc.Cantidad / 100);
                            }
                            else
                            {
                                // In these two paths a zero collection-date rate is replaced by 1
                                // as the divisor, so the base becomes MontoIEPS times the
                                // affectation-date rate.
                                impuesto.Base = detPedido.MontoIEPS * iepsFecha / (iepsFechaCobro == 0 ? 1 : iepsFechaCobro);
                            }
                        }
                        else
                        {
                            impuesto.Base = detPedido.MontoIEPS * iepsFecha / (iepsFechaCobro == 0 ? 1 : iepsFechaCobro);
                        }
                        impuesto.TipoAplicacion = "T";
                        impuesto.TipoFactor = "T";
                        impuesto.TasaOCuota = detPedido.PrecioUnitario == 0 ? 0 : detPedido.PorcImpV1;
                        impuesto.Clasificacion = "IVA_IEPS";
                        cxcDetail.Impuestos.Add(impuesto);

                        impuesto = new ImpuestoDetailInfo();
                        impuesto.Impuesto = impuestoService.GetDetailFromCache(17);
                        // Litres are reduced by a percentage discount the same way, so 3 litres
                        // with 10 percent give 2.7; a fixed discount leaves litres unchanged.
                        if (pedidoDesc != null)
                        {
                            if (pedidoDesc.Porcentaje == true)
                            {
                                impuesto.Base = detPedido.Litros - detPedido.Litros * (pedidoDesc.Cantidad / 100);
                            }
                            else
                            {
                                impuesto.Base = detPedido.Litros;
                            }
                        }
                        else
                        {
                            impuesto.Base = detPedido.Litros;
                        }
                        impuesto.TipoAplicacion = "T";
                        impuesto.TipoFactor = "C";
                        // The IEPS entry is a quota per litre at the affectation-date rate, or 0
                        // for zero-price lines.
                        impuesto.TasaOCuota = detPedido.PrecioUnitario == 0 ? 0 : iepsFecha;
                        impuesto.Clasificacion = "IEPS";
                        cxcDetail.Impuestos.Add(impuesto);
                    }

                    // Zero-quantity lines are dropped only after all their lookups and
                    // computations, so those still run and can still throw.
                    if (cxcDetail.Cantidad == 0)
                        continue;

                    cxc.Details.Add(cxcDetail);
                }

                return cxc;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al generar la cuenta por cobrar", ex);
            }
        }

        /// <summary>
        /// Recupara el valor del IEPS
        /// </summary>
        /// <param name="idCompany">Id de la empresa</param>
        /// <param name="fecha">Fecha actual</param>
        /// <returns></returns>
        public decimal GetIepsByCompany(int idCompany, DateTime fecha)
        {
            try
            {
                // Dates inside the fixed range of this test get the constant rate without reading
                // configuration or looking at the company.
                if (fecha >= new DateTime(2019, 4, 1) && fecha < new DateTime(2020, 1, 1))
                {
                    return 0.117m;
                }
                string ieps = string.Empty;
                // Companies 1, 8 and 21 each read their own configuration key, passing the year of
                // the date as text; any other company leaves the value empty.
                if (idCompany == 1)
                    ieps = Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Ventas/Embotelladora/IEPS", fecha.Year.ToString());
                else if (idCompany == 8)
                    ieps = Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Ventas/Refresquera/IEPS", fecha.Year.ToString());
                else if (idCompany == 21)
                    ieps = Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Ventas/Tijuana/IEPS", fecha.Year.ToString());

                decimal iepsDec;
                // The text is parsed with the current culture. An empty or unparsable value falls
                // back to the constant rate, so a rate is returned even for companies with no key.
                if (!decimal.TryParse(ieps, out iepsDec))
                    iepsDec = 0.12616m;
                return iepsDec;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el IEPS correspondiente de la empresa", ex);
            }
        }

        /// <summary>
        /// Obtiene el ID del comprobante generado (idCuentaPorCobrar)
        /// </summary>
        /// <param name="idPedido">Id del pedido</param>
        /// <param name="fechaPedido">Fecha del pedido</param>
        /// <param name="origen">Origen del pedido</param>
        public string GetPedidoComprobante(string idPedido, DateTime fechaPedido, string origen)
        {
            try
            {
                // Returns the comprobante id for an order key as text, using the parameter names
                // @IdPeditoTit, @FechaPedido and @Origen; a DBNull scalar comes back as an empty
                // string.
                FunctionSQL comprobante = new FunctionSQL("Sales", "fxPedidoDorrivanComprobante", this.Connection, this.Transaction);
                comprobante.Parameters.Add("@IdPeditoTit", DbType.String).Value = idPedido;
                comprobante.Parameters.Add("@FechaPedido", DbType.DateTime).Value = fechaPedido;
                comprobante.Parameters.Add("@Origen", DbType.String).Value = origen;
                return comprobante.GetScalar().ToString();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar el comprobante", ex);
            }
        }

        /// <summary>
        /// Cancela la cuenta por cobrar en Perú, la devuelve a captura y la marca como cancelada
        /// </summary>
        /// <param name="idPedidoTit">Id del pedido</param>
        /// <param name="fechaPedido">Fecha del pedido</param>
        /// <param name="origen">Origen del pedido</param>
        public void CancelarCuentaPorCobrar(string idPedidoTit, DateTime fechaPedido, string origen)
        {
            try
            {
                // Buscar el comprobante de la relación
                PedidoDorrivanInfo pedidoDorrivan = this.GetPedidoDorrivan(idPedidoTit, fechaPedido, origen, string.Empty, string.Empty);
                // The tracking record was loaded with empty Preventa and Reparto, and the finally
                // block below writes it back, so those two fields are stored empty after any
                // cancellation attempt made through this method.
                try
                {
                    // Si existe una cuenta por cobrar en Perú cancelarla de forma tradicional
                    if (pedidoDorrivan.IdDocumento != string.Empty)
                    {
                        // Servicios
                        CuentaPorCobrarService cxcService = new CuentaPorCobrarService(this.SessionID, this.Connection, this.Transaction);

                        // Recuperar la cuenta por cobrar asociada
                        CuentaPorCobrarInfo cxc = cxcService.GetDetail(pedidoDorrivan.IdDocumento);
                        //Cancelar la factura asociada en caso de que tenga
                        cxcService.FacturaCancelar(cxc);
                        //Hacer cancelacion de la cobranza
                        cxcService.CancelarAplicado(cxc);
                        //Desactivar el comprobante
                        cxcService.Deactivate(cxc.Identity);

                        //Obtener datos del deudor de la cobranza para cancelar el prestamo
                        DataTable dt = new DataTable();
                        // Loan bookings made by GenerarCobranza for credit terms are reversed
                        // here; only the first returned row is used.
                        dt = cxcService.PrestamosAfectacionesGet(cxc.Identity);
                        if (dt.Rows.Count > 0)
                        {
                            //Cancelar nota y revertir adeudo
                            NotaService notaService = new NotaService(this.SessionID, this.Connection, this.Transaction);
                            NotaInfo info = new NotaInfo();

                            //validar si existe nota de crédito
                            string IdNotaCredito = dt.Rows[0]["IdNotaCredito"].ToString();
                            // A credit note is cancelled only when the row carries its id.
                            if (IdNotaCredito != string.Empty)
                            {
                                info = notaService.GetDetail(IdNotaCredito);
                                notaService.CancelarComprobante(info);
                            }
                            //instancia la entidad ImporteCalulado
                            ImporteCalculado calculo = new ImporteCalculado();
                            // The recorded Abono is negated so AfectaAdeudoPrestamo adjusts the
                            // same debtor and debtor group in the opposite direction; for example
                            // an Abono of 150 becomes -150.
                            calculo.importeCalculado = (decimal)dt.Rows[0]["Abono"] * -1;
                            calculo.idDeudor = (int)dt.Rows[0]["IdDeudor"];
                            calculo.idGrupoDeudor = (int)dt.Rows[0]["IdGrupoDeudor"];

                            //Servicios
                            DeudorService deudorService = new DeudorService(this.SessionID, this.Connection, this.Transaction);
                            //metodo que realiza la actualizacion
                            deudorService.AfectaAdeudoPrestamo(calculo);

                        }
                        // After a successful cancel, the receivable link and stamped flag are
                        // cleared. FechaDocumento is set to its default, which is below 1970, so
                        // UpdatePedidoDorrivan writes NULL.
                        pedidoDorrivan.Timbrado = false;
                        pedidoDorrivan.IdDocumento = string.Empty;
                        pedidoDorrivan.FechaDocumento = new DateTime();
                        pedidoDorrivan.Error = "CUENTA POR COBRAR CANCELADA";
                    }
                }
                catch (Exception ex)
                {
                    // On failure the exception text is stored in Error and the exception is
                    // rethrown. The finally block still saves the record, so the error reaches the
                    // tracking row before the caller sees it.
                    pedidoDorrivan.Error = ex.ToString();
                    throw ex;
                }
                finally
                {
                    // Marcar la cancelación
                    this.UpdatePedidoDorrivan(pedidoDorrivan);
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al cancelar el pedido [" + idPedidoTit + "]", ex);
            }
        }


        /// <summary>
        /// Cancela la cuenta por cobrar en Perú, la devuelve a captura y la marca como cancelada (sólo cancela, no marca en los registros de marcación)
        /// </summary>
        /// <param name="idPedidoTit">Id del pedido</param>
        /// <param name="fechaPedido">Fecha del pedido</param>
        public void CancelarCuentaPorCobrarRefacturacion(string idPedidoTit, DateTime fechaPedido)
        {
            try
            {
                // Buscar el comprobante de la relación
                string operIdCuentaPorCobrar = this.GetCuentaPorCobrarByPedido(idPedidoTit,fechaPedido);
                // Unlike CancelarCuentaPorCobrar, this variant finds the receivable through
                // GetCuentaPorCobrarByPedido, does not reverse loan bookings and never writes the
                // tracking record, so that record stays as it was.
                try
                {
                    // Si existe una cuenta por cobrar en Perú cancelarla de forma tradicional
                    if (operIdCuentaPorCobrar != string.Empty)
                    {
                        // Servicios
                        CuentaPorCobrarService cxcService = new CuentaPorCobrarService(this.SessionID, this.Connection, this.Transaction);

                        // Recuperar la cuenta por cobrar asociada
                        CuentaPorCobrarInfo cxc = cxcService.GetDetail(operIdCuentaPorCobrar);
                        //Cancelar la factura asociada en caso de que tenga
                        cxcService.FacturaCancelar(cxc);
                        //Hacer cancelacion de la cobranza
                        cxcService.CancelarAplicado(cxc);
                        //Desactivar el comprobante
                        cxcService.Deactivate(cxc.Identity);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al cancelar el pedido [" + idPedidoTit + "]", ex);
            }
        }

        /// <summary>
        /// Consulta la referencia de CxC con el IdPedidoTit
        /// </summary>
        /// <param name="idPedidoTit"></param>
        /// <returns></returns>
        public string GetReferencia(string idPedidoTit)
        {
            // This call gets the connection without the transaction and has no try/catch, so
            // errors propagate unwrapped; a DBNull result becomes an empty string.
            FunctionSQL refe = new FunctionSQL("Credit", "fxGetReferencia", this.Connection);
            refe.Parameters.Add("@IdPedidoTit", DbType.String).Value = idPedidoTit;
            return refe.GetScalar().ToString();
        }

        /// <summary>
        /// Cancela la cuenta por cobrar en Perú, la devuelve a captura y la marca como cancelada
        /// </summary>
        /// <param name="idCuentaPorCobrar">Id de la cuenta por cobrar</param>
        public void CancelarCuentaPorCobrar(string idCuentaPorCobrar)
        {
            try
            {
                // Servicios
                CuentaPorCobrarService cxcService = new CuentaPorCobrarService (this.SessionID,this.Connection, this.Transaction);
                CuentaPorCobrarInfo cxcInfo = cxcService.GetDetail(idCuentaPorCobrar);
                // The cancellation steps run only when the status compares greater than CANCELADO
                // in DocumentStatus order; otherwise the call changes nothing.
                if (cxcInfo.Status > DocumentStatus.CANCELADO)
                {
                    // The invoice is cancelled only when the receivable has one, while the
                    // order-based cancellations call FacturaCancelar without that check.
                    if (cxcInfo.IdFactura != string.Empty)
                    {
                        // Cancelar la factura de en caso de existir con los datos de: IdSucursal, IdMoneda y IdCondicionesPago
                        cxcService.FacturaCancelar(cxcInfo);
                    }
                    // Pagar con método de cancelación
                    cxcService.CancelarAplicado(cxcInfo);
                    // Eliminar la cuenta por cobrar
                    cxcService.Deactivate(cxcInfo.Identity);
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al cancelar la cuenta por cobrar [" + idCuentaPorCobrar + "]", ex);
            }
        }

        /// <summary>
        /// Genera el abono de un crédito
        /// </summary>
        /// <param name="idSucursal">Id de la sucursal</param>
        /// <param name="codigoSucursal">Código de la sucursal</param>
        /// <param name="idPedidoTit">Id del pedido (opcional)</param>
        /// <param name="fechaPedido">Fecha del pedido (opcional)</param>
        /// <param name="origen">Origen del pedido</param>
        /// <param name="abono">Monto del abono</param>
        /// <param name="fechaAbono">Fecha con la que se generará el abono</param>
        /// <param name="idCuentaPorCobrarTit">Id de la cuenta por cobrar (opcional)</param>
        public void GenerarAbono(int idSucursal, string codigoSucursal, string idPedidoTit, DateTime fechaPedido, string origen, decimal abono, DateTime fechaAbono, string idCuentaPorCobrarTit)
        {
            try
            {
                // Localizar la CxC
                if (idCuentaPorCobrarTit == string.Empty)
                {
                    // Reached only for an empty receivable id, which is resolved through the Sales
                    // tracking record; a null id skips this lookup and goes to GetDetail as it is.
                    PedidoDorrivanInfo pedidoDorrivan = this.GetPedidoDorrivan(idPedidoTit, fechaPedido, origen);
                    idCuentaPorCobrarTit = pedidoDorrivan.IdDocumento;
                }
                // Servicios
                CuentaPorCobrarService cxcService = new CuentaPorCobrarService(this.SessionID, this.Connection, this.Transaction);
                CuentaPorCobrarInfo cxc = cxcService.GetDetail(idCuentaPorCobrarTit);

                // Cargar información de la sucursal
                Miratix.Business.Credito.SucursalService sucursalService = new Miratix.Business.Credito.SucursalService(this.SessionID, this.Connection, this.Transaction);
                Miratix.Business.Credito.SucursalInfo sucursalInfo = sucursalService.Create();
                // The credit branch is loaded for its default cash register, which receives the
                // payment.
                sucursalService.GetDetail(idSucursal, codigoSucursal, sucursalInfo, true);
                // Cargar la información de la forma de pago
                CobranzaFormaPagoDetail tipoPagoCobranza = new CobranzaFormaPagoDetail();
                tipoPagoCobranza.IdCaja = sucursalInfo.IdCajaPredeterminada;
                tipoPagoCobranza.FormaPagoDetail = new List<FormaPagoDetail>();
                FormaPagoDetail formaPagoDetail = new FormaPagoDetail();
                formaPagoDetail.FormaPago = new FormaPagoInfo();
                // One payment line carries the requested amount and date, and GenerarAutoCobranza
                // receives the same amount and fechaAbono.
                formaPagoDetail.Monto = abono;
                formaPagoDetail.Fecha = fechaAbono;

                // Cargar información para la forma de pago de contado
                FormaPagoService formaPagoService = new FormaPagoService(this.SessionID, this.Connection, this.Transaction);

                DeudorService deudorService = new DeudorService(this.SessionID,this.Connection,this.Transaction);
                DeudorInfo deudorInfo = deudorService.Create();
                deudorService.GetDetail(cxc.IdDeudor, deudorInfo, false);
                // The payment method is the debtor's own, or the branch method with code "01" when
                // the debtor has none.
                if (deudorInfo.IdFormaPago == 0)
                {
                    formaPagoService.GetDetail(idSucursal, "01", formaPagoDetail.FormaPago, true);
                }
                else
                {
                    formaPagoService.GetDetail(deudorInfo.IdFormaPago, formaPagoDetail.FormaPago, true);
                }
                formaPagoDetail.IdFormaPago = formaPagoDetail.FormaPago.Identity;
                tipoPagoCobranza.FormaPagoDetail.Add(formaPagoDetail);
                cxcService.GenerarAutoCobranza(cxc, tipoPagoCobranza, abono, fechaAbono);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al generar el abono de crédito", ex);
            }
        }

        /// <summary>
        /// Regenera la adenda de la factura de la batería de Dorrivan (Cuenta Por Cobrar), sólo tomando el IdPedidoTit
        /// </summary>
        /// <param name="idPedidoTit">Id del pedido</param>
        /// <param name="fechaPedido">Fecha del pedido</param>
        /// <param name="origen">Origen del pedido</param>
        public void RegenerarAdenda(string idPedidoTit, DateTime fechaPedido, string origen)
        {
            try
            {
                PedidoDorrivanInfo pedidoDorrivan = this.GetPedidoDorrivan(idPedidoTit, fechaPedido, origen);
                // Nothing happens when the tracking record has no receivable id or only
                // whitespace.
                if (pedidoDorrivan.IdDocumento != null && pedidoDorrivan.IdDocumento.Trim() != string.Empty)
                {
                    this.RegenerarAdenda(pedidoDorrivan.IdDocumento);
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al generar la adenda", ex);
            }
        }

        /// <summary>
        /// Regenera la adenda de la factura de la batería de Dorrivan (Cuenta Por Cobrar), tomando el IdCuentaPorCobrar correspondiente
        /// </summary>
        /// <param name="idCuentaPorCobrar">Id del comprobate</param>
        public void RegenerarAdenda(string idCuentaPorCobrar)
        {
            try
            {
                // Servicios
                CuentaPorCobrarService cxcService = new CuentaPorCobrarService(this.SessionID, this.Connection, this.Transaction);
                // The receivable must have an invoice; the invoice's fiscal lines are refreshed
                // before the addendum is rebuilt.
                CuentaPorCobrarInfo cxc = cxcService.GetDetail(idCuentaPorCobrar);
                FacturaInfo factura = cxcService.CargarFactura(cxc.IdFactura);

                // Recorrer los productos para volver a afectar el EAN
                foreach (var detFactura in factura.ComprobanteFiscal.Details)
                {
                    // Obtener el artículo de Perú
                    Miratix.Business.Ventas.ArticuloService artService = new Miratix.Business.Ventas.ArticuloService(this.SessionID, this.Connection, this.Transaction);
                    Miratix.Business.Ventas.ArticuloInfo artInfo = artService.Create();
                    // Each invoice line gets the article's current GTIN and the factor of the
                    // article's unit of measure, looked up by branch and line code; only the
                    // invoice object is changed.
                    artService.GetDetail(cxc.IdSucursal, detFactura.Codigo, artInfo, true);
                    detFactura.GTIN = artInfo.ArticuloStock.GTIN;
                    Miratix.Business.Inventario.UnidadMedidaService umService = new Miratix.Business.Inventario.UnidadMedidaService(this.SessionID, this.Connection, this.Transaction);
                    Miratix.Business.Inventario.UnidadMedidaInfo umInfo = umService.Create();
                    umService.GetDetail(artInfo.IdUnidadMedida, umInfo, true);
                    detFactura.FactorUnidad = umInfo.Factor;
                }

                // Regenerar la adenda en el Xml
                FacturaService facturaService = new FacturaService(this.SessionID, this.Connection, this.Transaction);
                // The addendum is rebuilt from the refreshed invoice object.
                facturaService.RegenerarAdenda(factura);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al regenerar la adenda", ex);
            }
        }

        /// <summary>
        /// Obtiene los IdPedidoTit que se eliminarán de las firmas del despachador
        /// </summary> 
        /// <returns></returns>
        public DataTable GetFirmasEliminar()
        {
            // Runs on the connection without the transaction and without exception wrapping.
            FunctionSQL function = new FunctionSQL("Distribution", "fxGetFirmasBorrar", this.Connection);
            return function.GetTable();
        }

        /// <summary>
        /// Borra el IdPedidoTit y fecha de firmas de despachador que se obtiene por medio de Dorrivan
        /// </summary>
        /// <param name="IdPedidoTit"></param>
        public void DeleteFirma(string IdPedidoTit, string fecha)
        {
            StoredProcedure sp = new StoredProcedure("Distribution", "FirmasPedidosDEL", this.Connection, this.Transaction);
            sp.Parameters.Add("@IdPedidoTit", DbType.String).Value = IdPedidoTit;
            // The date text is converted with the current culture and sent as a date without time;
            // a null text converts to DateTime.MinValue.
            sp.Parameters.Add("@FechaPedido", DbType.Date).Value = Convert.ToDateTime(fecha);
            sp.Execute();
        }

        /// <summary>
        /// Genera el Pedido de Distribución
        /// </summary>
        /// <param name="idSucursal">Id de la sucursal</param>
        /// <param name="pedido">Información del pedido</param>
        /// <returns></returns>
        public Miratix.Business.Distribucion.PedidoInfo GenerarPedidoDistribucion(int idCFDSerie, int idSucursal, PedidoInfo pedido, DateTimeOffset? nuevaFechaAfectacion = null)
        {
            try
            {
                // Builds an unsaved distribution order. Cliente must be a Distribucion ClienteInfo
                // with ClienteVentas and its Deudor loaded, unlike GenerarCuentaPorCobrar which
                // casts to the Ventas type. The branch is loaded for its company, which picks the
                // IEPS rate.
                Miratix.Kernel.Security.SucursalService sucursalPService = new Miratix.Kernel.Security.SucursalService(this.SessionID, this.Connection, this.Transaction);
                Miratix.Kernel.Security.SucursalInfo sucursalP = sucursalPService.Create();
                sucursalPService.GetDetail(idSucursal, sucursalP, true);
                // Buscar la ruta de preventa y reparto
                RutasPreventaService rutaPService = new RutasPreventaService(this.SessionID, this.Connection, this.Transaction);
                RutasPreventaInfo rutaPInfo = rutaPService.Create();
                // Preventa and Reparto are route codes, resolved here to route ids for this
                // branch.
                rutaPService.GetDetail(idSucursal, pedido.Preventa, rutaPInfo, true);
                RutasRepartoService rutaRService = new RutasRepartoService(this.SessionID, this.Connection, this.Transaction);
                RutasRepartoInfo rutaRInfo = rutaRService.Create();
                rutaRService.GetDetail(idSucursal, pedido.Reparto, rutaRInfo, true);
                // Generar el pedido de distribución
                Miratix.Business.Distribucion.PedidoInfo pedidoD = new Miratix.Business.Distribucion.PedidoInfo();

                pedidoD.IdRutaPreventa = rutaPInfo.Identity;
                pedidoD.IdRutaReparto = rutaRInfo.Identity;
                pedidoD.IdCliente = pedido.Cliente.Identity;
                pedidoD.FechaAfectacion = pedido.Fecha;
                // The affectation date follows the same offset rule as in GenerarCuentaPorCobrar
                // but starts from the order date, not FechaCobro.
                if (!nuevaFechaAfectacion.HasValue)
                    pedidoD.FechaAfectacion = new DateTimeOffset(pedido.Fecha, TimeSpan.FromHours(DateTimeOffset.Now.Offset.Hours));
                else
                    pedidoD.FechaAfectacion = new DateTimeOffset(nuevaFechaAfectacion.Value.DateTime, TimeSpan.FromHours(DateTimeOffset.Now.Offset.Hours));
                pedidoD.Referencia = pedido.IdDocumento;
                pedidoD.FechaReferencia = pedido.Fecha;
                pedidoD.FechaCobro = pedido.FechaCobro;
                pedidoD.IdSucursal = idSucursal;
                pedidoD.IdListaPrecios = ((Miratix.Business.Distribucion.ClienteInfo)pedido.Cliente).ClienteVentas.IdListaPrecios;
                foreach (PedidoDetInfo detPedido in pedido.Detalles)
                {
                    // Each line's product is looked up by item code, and the unit of measure comes
                    // from the product's article rather than from the XML's IdUnidadMedida.
                    Miratix.Business.Distribucion.ProductosService prodService = new Miratix.Business.Distribucion.ProductosService(this.SessionID, this.Connection, this.Transaction);
                    Miratix.Business.Distribucion.ProductosInfo productoD = prodService.Create();
                    prodService.GetDetail(idSucursal, detPedido.CodigoItem, productoD, true);

                    Miratix.Business.Distribucion.PedidoDetail pedidoDDetail = new Miratix.Business.Distribucion.PedidoDetail();
                    pedidoDDetail.SetAdded();
                    pedidoDDetail.IdProducto = productoD.Identity;
                    pedidoDDetail.IdUnidadMedida = productoD.Articulo.IdUnidadMedida;
                    pedidoDDetail.CantidadPTA = detPedido.CantidadPTA;
                    pedidoDDetail.CantidadREC = detPedido.CantidadREC;
                    pedidoDDetail.CantidadCAR = detPedido.CantidadCAR;
                    pedidoDDetail.CantidadVTA = detPedido.Cantidad;
                    // The zero-price rule is the same as for receivables. Otherwise the IEPS
                    // deduction depends on the collection year: before the cutoff year in the
                    // expression the IEPS amount is multiplied by the affectation-date rate, and
                    // from that year on the full MontoIEPS is subtracted. Example: a recent order
                    // with price 10 and MontoIEPS 1 gets 9.
                    if (detPedido.PrecioUnitario == 0)
                        pedidoDDetail.PrecioUnitario = detPedido.PrecioGenerico;
                    else
                        pedidoDDetail.PrecioUnitario = detPedido.PrecioUnitario - (((Miratix.Business.Distribucion.ClienteInfo)pedido.Cliente).ClienteVentas.Deudor.DesgloseIEPS ? 0 : (pedido.FechaCobro.Year < 2018 ? detPedido.MontoIEPS * this.GetIepsByCompany(sucursalP.IdCompany, pedidoD.FechaAfectacion.Date) : detPedido.MontoIEPS));
                    // Discounts are copied as given; no order-level discount is applied here, and
                    // zero-price lines keep their MontoDesc amounts.
                    pedidoDDetail.Descuentos.Descuento1 = detPedido.MontoDesc1;
                    pedidoDDetail.Descuentos.Descuento2 = detPedido.MontoDesc2;
                    pedidoDDetail.Descuentos.Descuento3 = detPedido.MontoDesc3;
                    pedidoDDetail.Descuentos.Descuento4 = detPedido.MontoDesc4;
                    pedidoDDetail.Descuentos.Descuento5 = detPedido.MontoDesc5;
                    pedidoDDetail.Descuentos.PorcentajeDescuento1 = detPedido.PorcDescuento1;
                    pedidoDDetail.Descuentos.PorcentajeDescuento2 = detPedido.PorcDescuento2;
                    pedidoDDetail.Descuentos.PorcentajeDescuento3 = detPedido.PorcDescuento3;
                    pedidoDDetail.Descuentos.PorcentajeDescuento4 = detPedido.PorcDescuento4;
                    pedidoDDetail.Descuentos.PorcentajeDescuento5 = detPedido.PorcDescuento5;

                    //  IVA
                    ImpuestoService impuestoService = new ImpuestoService(this.SessionID, this.Connection, this.Transaction);
                    ImpuestoDetailInfo impuesto = new ImpuestoDetailInfo();
                    impuesto.Impuesto = impuestoService.GetDetailFromCache(2);
                    if (detPedido.PrecioUnitario == 0)
                    {
                        impuesto.Base = detPedido.PrecioGenerico;
                    }
                    else
                    {
                        // The IVA base is the adjusted price less all five discount amounts, as in
                        // the receivable path.
                        impuesto.Base = pedidoDDetail.PrecioUnitario - pedidoDDetail.Descuentos.Descuento1 - pedidoDDetail.Descuentos.Descuento2 - pedidoDDetail.Descuentos.Descuento3 - pedidoDDetail.Descuentos.Descuento4 - pedidoDDetail.Descuentos.Descuento5;
                    }
                    impuesto.TipoAplicacion = "T";
                    impuesto.TipoFactor = "T";
                    impuesto.TasaOCuota = detPedido.PrecioUnitario == 0 ? 0 : detPedido.PorcImpV1;
                    impuesto.Clasificacion = "IVA";
                    pedidoDDetail.Impuestos.Add(impuesto);

                    if (detPedido.MontoIEPS != 0)
                    {
                        impuesto = new ImpuestoDetailInfo();
                        impuesto.Impuesto = impuestoService.GetDetailFromCache(21);
                        // La tasa del IEPS según la empresa
                        decimal iepsFecha = this.GetIepsByCompany(sucursalP.IdCompany, pedidoD.FechaAfectacion.Date);
                        decimal iepsFechaCobro = this.GetIepsByCompany(sucursalP.IdCompany, pedido.FechaCobro.Date);

                        // The IVA_IEPS base is rescaled between the two rates as in
                        // GenerarCuentaPorCobrar but with no discount reduction, and the IEPS base
                        // below is the full litres.
                        impuesto.Base = detPedido.MontoIEPS * iepsFecha / iepsFechaCobro;
                        impuesto.TipoAplicacion = "T";
                        impuesto.TipoFactor = "T";
                        impuesto.TasaOCuota = detPedido.PrecioUnitario == 0 ? 0 : detPedido.PorcImpV1;
                        impuesto.Clasificacion = "IVA_IEPS";
                        pedidoDDetail.Impuestos.Add(impuesto);

                        impuesto = new ImpuestoDetailInfo();
                        impuesto.Impuesto = impuestoService.GetDetailFromCache(17);
                        impuesto.Base = detPedido.Litros;
                        impuesto.TipoAplicacion = "T";
                        impuesto.TipoFactor = "C";
                        impuesto.TasaOCuota = detPedido.PrecioUnitario == 0 ? 0 : iepsFecha;
                        impuesto.Clasificacion = "IEPS";
                        pedidoDDetail.Impuestos.Add(impuesto);
                    }

                    // Every line is added, including lines with zero quantity.
                    pedidoD.Details.Add(pedidoDDetail);
                }

                return pedidoD;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al generar el pedido", ex);
            }
        }

        /// <summary>
        /// Actualiza si hay ticket de Kiosko
        /// </summary>
        public void ActualizarTicketKiosko()
        {
            try
            {
                // Runs the procedure with no parameters; what it updates is decided inside the
                // procedure.
                StoredProcedure pedidoUpd = new StoredProcedure("Credit", "TicketKioskoUPD", this.Connection, this.Transaction);
                pedidoUpd.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al actualizar el ticket de los pedidos de Kiosko", ex);
            }
        }

        /// <summary>
        /// Obtiene el pedido de descuento del pedido seleccionado
        /// </summary>
        /// <param name="idPedido"></param>
        /// <param name="fechaPedido"></param>
        /// <param name="origen"></param>
        public PedidoDescuentoInfo GetPedidoImpDescPorc(string idPedido, DateTime fechaPedido, string origen)
        {
            try
            {
                FunctionSQL pedido = new FunctionSQL("Sales", "fxPedidosDorrivanDescuentos", this.Connection, this.Transaction);
                pedido.Parameters.Add("@IdPedidoTit", DbType.String).Value = idPedido;
                pedido.Parameters.Add("@FechaPedido", DbType.DateTime).Value = fechaPedido;
                pedido.Parameters.Add("@Origen", DbType.String).Value = origen;
                DataTable table = pedido.GetTable();

                // Rows are mapped onto PedidoDescuentoInfo and only the first is used. No rows
                // give null, which GenerarCuentaPorCobrar treats as no order-level discount.
                return Miratix.Kernel.Common.DataTableUtils.ToList<PedidoDescuentoInfo>(table).FirstOrDefault();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el pedido de descuento", ex);
            }
        }
    }
}
