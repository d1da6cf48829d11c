/*
 * Defines the shared base for translators that build per-device data, leaving each Generar member
 * for a subclass to implement. The protected Cargar helpers all follow one pattern. Each runs one
 * Distribution-schema SQL function on the connection and transaction passed to the constructor and
 * returns the result as a named DataTable. Each helper wraps any failure in a BusinessException
 * whose message names that list. Session, Connection and Transaction are fixed at construction and
 * exposed read-only, so every helper call in one instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Security;
using Miratix.Kernel.Business;
using Miratix.Data;
 

namespace Miratix.Business.Distribucion
{
    public abstract partial class DeviceTraslator : IDeviceTraslator
    {
        #region Servicios

        /// <summary>
        /// Built in the constructor from the session id and the same connection and transaction
        /// that the Cargar helpers use.
        /// </summary>
        private RutasPreventaService RutaPrevSvc ;

        #endregion
        #region Propiedades

        /// <summary>
        /// These three are assigned only in the constructor, and the properties below expose them
        /// without setters.
        /// </summary>
        private SessionInfo _Session;
        private IDbConnection  _Connection;
        private IDbTransaction _Transaction;

        public SessionInfo Session
        {
            get { return _Session; }
        }

        public IDbConnection Connection
        {
            get { return _Connection; }
        }


        public IDbTransaction Transaction
        {
            get { return _Transaction; }
        }


        #endregion
        #region Constructores

        /// <summary>
        /// The arguments are stored as given and handed on unchanged to RutasPreventaService and,
        /// through the properties, to every SQL function. Session must not be null, because the
        /// last line reads its SessionID.
        /// </summary>
        public DeviceTraslator(SessionInfo Session, IDbConnection connection, IDbTransaction transaction)
        {
            this._Session = Session;
            this._Connection = connection;
            this._Transaction = transaction;
            RutaPrevSvc = new RutasPreventaService(Session.SessionID, connection, transaction);
        }


        #endregion
        #region Metodos Publicos

        /// <summary>
        /// Each of these returns a String built by the subclass. Most take a route id
        /// (idRutaPreventa) with a date, or a branch id (idSucursal). These are the same inputs the
        /// Cargar helpers below accept.
        /// </summary>
        public abstract String GenerarClientes(Int32 idRutaPreventa,DateTime fecha);
        public abstract String GenerarClientesAutorizados( int idRutaPreventa, DateTime fecha);
        public abstract String GenerarProductos(Int32 idRutaPreventa, Int32 idSucursal);
        public abstract String GenerarProductosExistencia(int idRutaPreventa, int idSucursal);
        public abstract String GenerarFirmas(Int32 idSucursal);
        public abstract String GenerarRutas(Int32 idRutaPreventa);
        public abstract String GenerarTiposVales(Int32 idSucursal, DateTime fecha);
        public abstract String GenerarEventos();
        public abstract String GenerarTiposPedidos();

        /// <summary>
        /// Unlike the String-returning members, these two take a branch id plus an info string and
        /// return typed lists of PedidoPDA and RepartoPDA.
        /// </summary>
        public abstract List<PedidoPDA> GenerarPedidos(Int32 idSucursal, String info);
        public abstract List<RepartoPDA> GenerarRepartos(Int32 idSucursal, String info);

        // Promociones
        public abstract String GenerarPromociones(Int32 idSucursal, DateTime fecha, String periodo);
        /// <summary>
        /// The controlled variant takes a whole RutasPreventaInfo instead of a branch id, so a
        /// subclass can use any field of the route.
        /// </summary>
        public abstract String GenerarPromocionesControladas(RutasPreventaInfo RutaInf, DateTime fecha, String periodo);

        public abstract String GenerarPrestamos(Int32 idSucursal);

        // PromocionesArticulos
        public abstract String GenerarPromocionesArticulos(Int32 idSucursal, DateTime fecha, String periodo);
        /// <summary>
        /// As with promotions, the controlled article variant takes the route object, while the
        /// plain one takes a branch id.
        /// </summary>
        public abstract String GenerarPromocionesArticulosControlados(RutasPreventaInfo RutaInf, DateTime fecha, String periodo);

        //ListaPrecios
        public abstract String GenerarListaPrecios(Int32 idRutaPreventa,DateTime fecha);

        // Lista Comodatos
        public abstract String GenerarListaComodatos(int idRutaPreventa, DateTime fecha);

        // Lista Autorizados
        public abstract String GenerarAutorizados(int idRutaPreventa, DateTime fecha);

        // Cuotas preventa
        public abstract String GenerarCuotasPreventa(int idRutaPreventa, DateTime fecha);

        #endregion
        #region Métodos Privados

        /// <summary>
        /// Build a FunctionSQL in the Distribution schema on the shared Connection and Transaction,
        /// and add typed parameters whose names must match the SQL function. Then read the result
        /// into a DataTable with a fixed name. Any exception, including one raised by the database,
        /// is rethrown as a BusinessException that keeps the original as its inner exception.
        /// </summary>
        protected DataTable CargarClientes(Int32 idRuta,DateTime fecha)
        {
            try
            {
                FunctionSQL fxClientesPeventa = new FunctionSQL(SchemaName.Distribution, "fxDeviceClientesPreventaSEL", Connection, Transaction);
                fxClientesPeventa.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = idRuta;
                // The date is sent as DbType.DateTime, so any time-of-day part of fecha goes along
                // with it.
                fxClientesPeventa.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;

                DataTable tablaClientes = fxClientesPeventa.GetTable("Clientes");
                return tablaClientes;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de clientes.", ex);
            }
        }

        

        /// <summary>
        /// Products pair the route id with a branch id rather than a date, read into a table named
        /// Productos.
        /// </summary>
        protected DataTable CargarProductos(Int32 idRuta,Int32 idSucursal)
        {
            try
            {
                FunctionSQL fxProductos = new FunctionSQL(SchemaName.Distribution, "fxDeviceProductosSEL", Connection, Transaction);
                fxProductos.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = idRuta;
                fxProductos.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

                DataTable tablaProductos = fxProductos.GetTable("Productos");
                return tablaProductos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de productos.", ex);
            }
        }

        protected DataTable CargarEventos()
        {
            try
            {
                // No parameters are added, so the result depends only on the function and the
                // current connection and transaction.
                FunctionSQL fxEventos = new FunctionSQL(SchemaName.Distribution, "fxDeviceEventosSEL", Connection, Transaction);
                DataTable tablaEventos = fxEventos.GetTable("Eventos");
                return tablaEventos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de eventos.", ex);
            }
        }

        protected DataTable CargarFirmas(Int32 idSucursal)
        {
            try
            {
                // Signatures are selected by branch only, into a table named Firmas.
                FunctionSQL fxFirmas = new FunctionSQL(SchemaName.Distribution, "fxDeviceFirmasSEL", Connection, Transaction);
                fxFirmas.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                DataTable tablaFirmas = fxFirmas.GetTable("Firmas");
                return tablaFirmas;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de firmas.", ex);
            }
        }

        /// <summary>
        /// Also parameterless; the result table is named TiposPedido.
        /// </summary>
        protected DataTable CargarTiposPedidos()
        {
            try
            {
                FunctionSQL fxTiposPedidos = new FunctionSQL(SchemaName.Distribution, "fxDevicePedidosTiposSEL", Connection, Transaction);
                DataTable tablaTiposPedidos = fxTiposPedidos.GetTable("TiposPedido");
                return tablaTiposPedidos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de tipos de pedido", ex);
            }
        }

        protected DataTable CargarTiposVales(Int32 idSucursal, DateTime fecha)
        {
            try
            {
                // Voucher types are selected by branch and date, into a table named TiposVale.
                FunctionSQL fxTiposVales = new FunctionSQL(SchemaName.Distribution, "fxDeviceValesTiposSEL", Connection, Transaction);
                fxTiposVales.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                fxTiposVales.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                DataTable tablaTiposVales = fxTiposVales.GetTable("TiposVale");
                return tablaTiposVales;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los tipos de vale.", ex);
            }
        }

        protected DataTable CargarPromociones(Int32 idSucursal,DateTime fecha, String periodo)
        {
            try
            {
                // The period is passed as DbType.String, so the caller must supply it in whatever
                // form the SQL function expects. CargarArticulosPromociones uses the same three
                // inputs.
                FunctionSQL fxPromociones = new FunctionSQL(SchemaName.Distribution, "fxPromocionesVigentesCBO", Connection, Transaction);
                fxPromociones.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                fxPromociones.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                fxPromociones.Parameters.Add("@Periodo", DbType.String).Value = periodo;
                DataTable tablaPromociones = fxPromociones.GetTable("Promociones");
                return tablaPromociones;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de Promociones.", ex);
            }
        }

        // Prestamos 
        protected DataTable CargarPrestamos(Int32 idSucursal)
        {
            // Loans take only the branch id, with no date or period, and land in a table named
            // Prestamos.
            try
            {
                FunctionSQL fxPrestamos = new FunctionSQL(SchemaName.Distribution, "fxPrestamosVigentesCBO", Connection, Transaction);
                fxPrestamos.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                DataTable tablaPrestamos = fxPrestamos.GetTable("Prestamos");
                return tablaPrestamos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de Prestamos.", ex);
            }
        }

        // PromocionesArticulos
        protected DataTable CargarArticulosPromociones(Int32 idSucursal, DateTime fecha, String periodo)
        {
            try
            {
                // These are the same branch, date and period inputs as CargarPromociones, but read
                // from the article-level function into a table named PromocionesArticulos.
                FunctionSQL fxArticulosPromociones = new FunctionSQL(SchemaName.Distribution, "fxPromocionesVigentesArtCBO", Connection, Transaction);
                fxArticulosPromociones.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                fxArticulosPromociones.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                fxArticulosPromociones.Parameters.Add("@Periodo", DbType.String).Value = periodo;
                DataTable tablaPromocionesArticulos = fxArticulosPromociones.GetTable("PromocionesArticulos");
                return tablaPromocionesArticulos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de artículos de las Promociones.", ex);
            }
        }

        // Precios
        protected DataTable CargarListraPrecios(Int32 idRuta, DateTime fecha)
        {
            try
            {
                FunctionSQL fxArticulosPromociones = new FunctionSQL(SchemaName.Distribution, "fxDevicePreciosClientesSEL", Connection, Transaction);
                // This function's route parameter is named @IdRuta, not @IdRutaPreventa as in the
                // client, product and comodato queries. The name must match the SQL function, so a
                // parameter line copied between helpers needs checking.
                fxArticulosPromociones.Parameters.Add("@IdRuta", DbType.Int32).Value = idRuta;
                fxArticulosPromociones.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                DataTable tablaListaPrecios = fxArticulosPromociones.GetTable("ListaPrecios");
                return tablaListaPrecios;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de precios de los clientes", ex);
            }
        }

        protected DataTable CargarComodatos(int idRutaPreventa, DateTime fecha)
        {
           
            try
            {
                // Selected per route and date, the same inputs as CargarClientes, into a table
                // named Comodatos.
                FunctionSQL fxArticulosPromociones = new FunctionSQL(SchemaName.Distribution, "fxDeviceComodatosPreventaSEL", Connection, Transaction);
                fxArticulosPromociones.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = idRutaPreventa;
                fxArticulosPromociones.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                DataTable tblComodatos = fxArticulosPromociones.GetTable("Comodatos");
                return tblComodatos;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de comodatos", ex);
            }
        }

        #endregion
    }
}
