/*
 * Catalog service for ValeTipo records that adds six child collections on top of the base read and
 * write: Celulas, Clientes, Productos, EstVen, Rutas and Prorrogas. GetDetail copies the base row
 * from ItemInfo into the info object, loads TipoConteo through a TipoConteoService that shares
 * this connection and transaction, and fills each child list from a "Distribution" SQL function.
 * Update adds every scalar field to SPUpdate, lets the base save, and then syncs each child list
 * by State using the returned Identity. DELETED items go to a DEL procedure first, then ADDED and
 * MODIFIED items go to an UPD procedure, and any other state is skipped. Every call here runs on
 * the Connection and Transaction given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;
using System.Data;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Connection, Transaction, Session, SessionID, ItemInfo and SPUpdate come from CatalogService.
    /// </summary>
    public class ValeTipoService : CatalogService<ValeTipoInfo>
    {
        /// <summary>
        /// Syncs the Celulas links for one ValeTipo. Every DELETED item runs ValesTiposCelulasDEL,
        /// then every ADDED or MODIFIED item runs ValesTiposCelulasUPD, each as its own call on the
        /// shared connection and transaction. Because deletes run first, an IdCelula listed once as
        /// DELETED and once as ADDED is removed and then written again. Any failure, including a
        /// null list, is wrapped in BusinessException, and calls that already ran stay in effect
        /// unless the caller's transaction rolls back.
        /// </summary>
        public void CelulasUpdate(int idValeTipo, List<CelulaValeTipo> celulas)
        {
            try
            {
                // FindAll builds a new list, so ForEach walks that copy. State is compared
                // exactly, so "Deleted" or any other spelling matches neither pass.
                celulas.FindAll(delegate (CelulaValeTipo i) { return i.State == "DELETED"; }).ForEach(delegate (CelulaValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesTiposCelulasDEL", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                    sp.Parameters.Add("@IdCelula", DbType.Int32).Value = i.IdCelula;
                    sp.Execute();
                });
                // MODIFIED goes through the same UPD call as ADDED. Only the two ids are sent, so
                // nothing else on the item reaches the procedure.
                celulas.FindAll(delegate (CelulaValeTipo i) { return i.State == "ADDED" || i.State == "MODIFIED"; }).ForEach(delegate (CelulaValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesTiposCelulasUPD", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                    sp.Parameters.Add("@IdCelula", DbType.Int32).Value = i.IdCelula;
                    sp.Execute();
                });   
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al actualizar celulas.", exception);
            }
        }

        /// <summary>
        /// Fills a DataTable from fxValesTiposCelulas for the given ValeTipo and maps it with
        /// ToList. On error a BusinessException is thrown, so the empty list created here is
        /// returned only if no exception occurs.
        /// </summary>
        public List<CelulaValeTipo> getCelulas(int idValeTipo)
        {
            List<CelulaValeTipo> celulas = new List<CelulaValeTipo>();
            try
            {
                Miratix.Data.FunctionSQL fx = new FunctionSQL("Distribution", "fxValesTiposCelulas", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                DataTable dt = new DataTable();
                fx.Fill(dt);
                celulas = dt.ToList<CelulaValeTipo>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al listar celulas.", exception);
            }
            return celulas;
        }

        /// <summary>
        /// Runs the same delete-then-upsert pass as CelulasUpdate for Clientes, keyed by IdCliente,
        /// through ValesTiposClientesDEL and ValesTiposClientesUPD.
        /// </summary>
        public void ClientesUpdate(int idValeTipo, List<ClienteValeTipo> clientes)
        {
            try
            {
                clientes.FindAll(delegate (ClienteValeTipo i) { return i.State == "DELETED"; }).ForEach(delegate (ClienteValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesTiposClientesDEL", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                    sp.Parameters.Add("@IdCliente", DbType.Int32).Value = i.IdCliente;
                    sp.Execute();
                });
                // As with the other child lists, items whose State is neither ADDED nor MODIFIED
                // (and not DELETED) are sent to no procedure.
                clientes.FindAll(delegate (ClienteValeTipo i) { return i.State == "ADDED" || i.State == "MODIFIED"; }).ForEach(delegate (ClienteValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesTiposClientesUPD", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                    sp.Parameters.Add("@IdCliente", DbType.Int32).Value = i.IdCliente;
                    sp.Execute();
                });
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al actualizar clientes.", exception);
            }
        }

        /// <summary>
        /// Reads the Clientes for the given ValeTipo from fxValesTiposClientes. Failures are
        /// wrapped in BusinessException with a client-specific message.
        /// </summary>
        public List<ClienteValeTipo> getClientes(int idValeTipo)
        {
            List<ClienteValeTipo> clientes = new List<ClienteValeTipo>();
            try
            {
                Miratix.Data.FunctionSQL fx = new FunctionSQL("Distribution", "fxValesTiposClientes", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                DataTable dt = new DataTable();
                fx.Fill(dt);
                clientes = dt.ToList<ClienteValeTipo>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al listar clientes.", exception);
            }
            return clientes;
        }

        /// <summary>
        /// Product links carry quantities. The DEL call sends only the two ids, while the UPD call
        /// also sends CantMinima and CantMaxima as decimals, passed as given without any range
        /// check here.
        /// </summary>
        public void ProductosUpdate(int idValeTipo, List<ProductoValeTipo> productos)
        {
            try
            {
                productos.FindAll(delegate (ProductoValeTipo i) { return i.State == "DELETED"; }).ForEach(delegate (ProductoValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesTiposProductosDEL", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                    sp.Parameters.Add("@IdProducto", DbType.Int32).Value = i.IdProducto;
                    sp.Execute();
                });
                // An item marked MODIFIED rewrites both limits through the same UPD procedure that
                // adds new links.
                productos.FindAll(delegate (ProductoValeTipo i) { return i.State == "ADDED" || i.State == "MODIFIED"; }).ForEach(delegate (ProductoValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesTiposProductosUPD", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                    sp.Parameters.Add("@IdProducto", DbType.Int32).Value = i.IdProducto;
                    sp.Parameters.Add("@CantMinima", DbType.Decimal).Value = i.CantMinima;
                    sp.Parameters.Add("@CantMaxima", DbType.Decimal).Value = i.CantMaxima;
                    sp.Execute();
                });
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al actualizar productos.", exception);
            }
        }

        /// <summary>
        /// Reads the Productos for the given ValeTipo from fxValesTiposProductos, with both
        /// quantity limits mapped by ToList.
        /// </summary>
        public List<ProductoValeTipo> getProductos(int idValeTipo)
        {
            List<ProductoValeTipo> productos = new List<ProductoValeTipo>();
            try
            {
                Miratix.Data.FunctionSQL fx = new FunctionSQL("Distribution", "fxValesTiposProductos", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                DataTable dt = new DataTable();
                fx.Fill(dt);
                productos = dt.ToList<ProductoValeTipo>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al listar productos.", exception);
            }
            return productos;
        }

        /// <summary>
        /// Runs the delete-then-upsert pass for EstVen links, keyed by IdEstVen, through
        /// ValesTiposEstVenDEL and ValesTiposEstVenUPD.
        /// </summary>
        public void EstVenUpdate(int idValeTipo, List<EstVenValeTipo> estVens)
        {
            try
            {
                estVens.FindAll(delegate (EstVenValeTipo i) { return i.State == "DELETED"; }).ForEach(delegate (EstVenValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesTiposEstVenDEL", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                    sp.Parameters.Add("@IdEstVen", DbType.Int32).Value = i.IdEstVen;
                    sp.Execute();
                });
                estVens.FindAll(delegate (EstVenValeTipo i) { return i.State == "ADDED" || i.State == "MODIFIED"; }).ForEach(delegate (EstVenValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesTiposEstVenUPD", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                    sp.Parameters.Add("@IdEstVen", DbType.Int32).Value = i.IdEstVen;
                    sp.Execute();
                });
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al actualizar estructura de ventas.", exception);
            }
        }

        /// <summary>
        /// Reads the EstVen list from fxValesTiposEstVen. It is assigned to
        /// valeTipo.EstructurasDeVenta in GetDetail.
        /// </summary>
        public List<EstVenValeTipo> getEstVen(int idValeTipo)
        {
            List<EstVenValeTipo> estVenes = new List<EstVenValeTipo>();
            try
            {
                Miratix.Data.FunctionSQL fx = new FunctionSQL("Distribution", "fxValesTiposEstVen", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                DataTable dt = new DataTable();
                fx.Fill(dt);
                estVenes = dt.ToList<EstVenValeTipo>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al listar estructuras de venta.", exception);
            }
            return estVenes;
        }

        /// <summary>
        /// Route links send IdRuta and TipoRuta, a string, to both the DEL and the UPD call,
        /// together with the ValeTipo id.
        /// </summary>
        public void RutasUpdate(int idValeTipo, List<RutaValeTipo> rutas)
        {
            try
            {
                rutas.FindAll(delegate (RutaValeTipo i) { return i.State == "DELETED"; }).ForEach(delegate (RutaValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesTiposRutasDEL", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                    sp.Parameters.Add("@IdRuta", DbType.Int32).Value = i.IdRuta;
                    sp.Parameters.Add("@TipoRuta", DbType.String).Value = i.TipoRuta;
                    sp.Execute();
                });
                rutas.FindAll(delegate (RutaValeTipo i) { return i.State == "ADDED" || i.State == "MODIFIED"; }).ForEach(delegate (RutaValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesTiposRutasUPD", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                    sp.Parameters.Add("@IdRuta", DbType.Int32).Value = i.IdRuta;
                    sp.Parameters.Add("@TipoRuta", DbType.String).Value = i.TipoRuta;
                    sp.Execute();
                });
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al actualizar rutas.", exception);
            }
        }

        /// <summary>
        /// Reads the Rutas for the given ValeTipo from fxValesTiposRutas.
        /// </summary>
        public List<RutaValeTipo> getRutas(int idValeTipo)
        {
            List<RutaValeTipo> rutas = new List<RutaValeTipo>();
            try
            {
                Miratix.Data.FunctionSQL fx = new FunctionSQL("Distribution", "fxValesTiposRutas", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                DataTable dt = new DataTable();
                fx.Fill(dt);
                rutas = dt.ToList<RutaValeTipo>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al listar rutas.", exception);
            }
            return rutas;
        }

        /// <summary>
        /// Prorrogas differ from the other children. The delete calls ValesProrrogasDEL with
        /// IdValeProrroga alone, without the ValeTipo id. The upsert calls ValesTiposProrrogasUPD
        /// with IdValeProrroga, the ValeTipo id, DiasProrroga, Autorizacion and Orden, where
        /// DiasProrroga and Orden are sent as Decimal.
        /// </summary>
        public void ProrrogasUpdate(int idValeTipo, List<ProrrogaValeTipo> prorrogas)
        {
            try
            {
                prorrogas.FindAll(delegate (ProrrogaValeTipo i) { return i.State == "DELETED"; }).ForEach(delegate (ProrrogaValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesProrrogasDEL", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeProrroga", DbType.Int32).Value = i.IdValeProrroga;
                    sp.Execute();
                });
                prorrogas.FindAll(delegate (ProrrogaValeTipo i) { return i.State == "ADDED" || i.State == "MODIFIED"; }).ForEach(delegate (ProrrogaValeTipo i)
                {
                    Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure("Distribution", "ValesTiposProrrogasUPD", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdValeProrroga", DbType.Int32).Value = i.IdValeProrroga;
                    sp.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                    sp.Parameters.Add("@DiasProrroga", DbType.Decimal).Value = i.DiasProrroga;
                    sp.Parameters.Add("@Autorizacion", DbType.Boolean).Value = i.Autorizacion;
                    sp.Parameters.Add("@Orden", DbType.Decimal).Value = i.Orden;
                    sp.Execute();
                });
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al actualizar prorrogas.", exception);
            }
        }

        /// <summary>
        /// Reads the Prorrogas for the given ValeTipo from fxValesTiposProrrogas. ProrrogasUpdate
        /// later uses each item's IdValeProrroga to delete or update it.
        /// </summary>
        public List<ProrrogaValeTipo> getProrrogas(int idValeTipo)
        {
            List<ProrrogaValeTipo> prorrogas = new List<ProrrogaValeTipo>();
            try
            {
                Miratix.Data.FunctionSQL fx = new FunctionSQL("Distribution", "fxValesTiposProrrogas", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdValeTipo", DbType.Int32).Value = idValeTipo;
                DataTable dt = new DataTable();
                fx.Fill(dt);
                prorrogas = dt.ToList<ProrrogaValeTipo>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al listar prorrogas.", exception);
            }
            return prorrogas;
        }
        /// <summary>
        /// Returns the rows of fxValesTiposCBO for the session user and idSucursal as a DataTable.
        /// A BusinessException is rethrown unchanged so its message is kept, while any other
        /// exception is wrapped with a message about loading the ValeTipo list.
        /// </summary>
        public DataTable LoadValeTipoCBO(int idSucursal)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL("Distribution", "fxValesTiposCBO", this.Connection, this.Transaction);
                // The user id is taken from Session rather than from a parameter, so the rows
                // depend on which sessionID this service was built with.
                fx.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return fx.GetTable();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los tipos de vale", ex);
            }
        }

    #region Constructores
    /// <summary>
    /// Main constructor. It gives the base the "Distribution" and "ValesTipos" names plus the
    /// session, and stores the connection and transaction that every procedure and function call in
    /// this class reuses.
    /// </summary>
    public ValeTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Distribution", "ValesTipos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Chains to the main constructor with a null transaction.
        /// </summary>
        public ValeTipoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        /// <summary>
        /// Chains with a null connection and a null transaction.
        /// </summary>
        public ValeTipoService(Guid sessionID)
            : this(sessionID, null)
        { }

        /// <summary>
        /// Internal, so only code in the same assembly can create an instance this way. It passes
        /// Guid.Empty as the sessionID.
        /// </summary>
        internal ValeTipoService()
            : this(Guid.Empty)
        { }
        #endregion

        #region Métodos Públicos
        /// <summary>
        /// ItemInfo is read only after base.GetDetail has run for idValeTipo. Every column uses a
        /// direct cast, so a DBNull value or a column of another type throws InvalidCastException
        /// instead of leaving a default.
        /// </summary>
        public override void GetDetail(int idValeTipo, ValeTipoInfo valeTipo, bool checkStatus)
        {
            base.GetDetail(idValeTipo, valeTipo, checkStatus);
            valeTipo.Nombre = ItemInfo["Nombre"].ToString();
            valeTipo.TipoVigencia = ItemInfo["TipoVigencia"].ToString();
            valeTipo.ProrrogasPermitidas = (int)ItemInfo["ProrrogasPermitidas"];
            valeTipo.DiasVigencia = (int)ItemInfo["DiasVigencia"];
            valeTipo.RespetarCredito = (bool)ItemInfo["RespetarCredito"];
            valeTipo.RespetarDescuento = (bool)ItemInfo["RespetarDescuento"];
            valeTipo.CapturaRuta = (bool)ItemInfo["CapturaRuta"];
            valeTipo.PagosParcial = (bool)ItemInfo["PagosParcial"];
            valeTipo.CajasMinimo = (decimal)ItemInfo["CajasMinimo"];
            valeTipo.CajasMaximo = (decimal)ItemInfo["CajasMaximo"];
            valeTipo.FechaInicio = (DateTime)ItemInfo["FechaInicio"];
            valeTipo.FechaFin = (DateTime)ItemInfo["FechaFin"];
            valeTipo.FechaVigencia = (DateTime)ItemInfo["FechaVigencia"];
            valeTipo.RestriccionDia = (bool)ItemInfo["RestriccionDia"];
            valeTipo.Lunes = (bool)ItemInfo["Lunes"];
            valeTipo.Martes = (bool)ItemInfo["Martes"];
            valeTipo.Miercoles = (bool)ItemInfo["Miercoles"];
            valeTipo.Jueves = (bool)ItemInfo["Jueves"];
            valeTipo.Viernes = (bool)ItemInfo["Viernes"];
            valeTipo.Sabado = (bool)ItemInfo["Sabado"];
            valeTipo.Domingo = (bool)ItemInfo["Domingo"];
            valeTipo.RestriccionRuta = (bool)ItemInfo["RestriccionRuta"];
            valeTipo.RestriccionCliente = (bool)ItemInfo["RestriccionCliente"];
            valeTipo.RestriccionProducto = (bool)ItemInfo["RestriccionProducto"];
            valeTipo.RestriccionEstVen = (bool)ItemInfo["RestriccionEstVen"];
            // IdTipoConteo must be copied before the next step, which uses it to load the
            // TipoConteo.
            valeTipo.IdTipoConteo = (int)ItemInfo["IdTipoConteo"];

            // A second service shares this session, connection and transaction. It fills
            // valeTipo.TipoConteo in place and always passes checkStatus false, whatever the
            // caller gave.
            TipoConteoService tipoConteoBR = new TipoConteoService(SessionID, Connection, Transaction);
            tipoConteoBR.GetDetail(valeTipo.IdTipoConteo, valeTipo.TipoConteo, false);

            // The child lists are then read one at a time, adding six function calls after the
            // header load. Each list is replaced with a fresh one, so any unsaved child edits on
            // valeTipo are lost.
            valeTipo.Celulas = getCelulas(idValeTipo);
            valeTipo.Clientes = getClientes(idValeTipo);
            valeTipo.Productos = getProductos(idValeTipo);
            valeTipo.EstructurasDeVenta = getEstVen(idValeTipo);
            valeTipo.Rutas = getRutas(idValeTipo);
            valeTipo.Prorrogas = getProrrogas(idValeTipo);
        }

        /// <summary>
        /// Header fields are added to SPUpdate before base.Update is called, so the base's save
        /// receives them. The children are then synced using vt.Identity from the record
        /// base.Update returns, not valeTipo's own.
        /// </summary>
        public override ValeTipoInfo Update(ValeTipoInfo valeTipo)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value= valeTipo.Nombre;
            SPUpdate.Parameters.Add("@TipoVigencia", DbType.String).Value= valeTipo.TipoVigencia;
            SPUpdate.Parameters.Add("@ProrrogasPermitidas", DbType.Int32).Value= valeTipo.ProrrogasPermitidas;
            SPUpdate.Parameters.Add("@DiasVigencia", DbType.Int32).Value= valeTipo.DiasVigencia;
            SPUpdate.Parameters.Add("@RespetarCredito", DbType.Boolean).Value= valeTipo.RespetarCredito;
            SPUpdate.Parameters.Add("@RespetarDescuento", DbType.Boolean).Value= valeTipo.RespetarDescuento;
            SPUpdate.Parameters.Add("@CapturaRuta", DbType.Boolean).Value= valeTipo.CapturaRuta;
            SPUpdate.Parameters.Add("@PagosParcial", DbType.Boolean).Value= valeTipo.PagosParcial;
            SPUpdate.Parameters.Add("@CajasMinimo", DbType.Decimal).Value= valeTipo.CajasMinimo;
            SPUpdate.Parameters.Add("@CajasMaximo", DbType.Decimal).Value = valeTipo.CajasMaximo;
            SPUpdate.Parameters.Add("@FechaInicio", DbType.DateTime).Value= valeTipo.FechaInicio;
            SPUpdate.Parameters.Add("@FechaFin", DbType.DateTime).Value= valeTipo.FechaFin;
            SPUpdate.Parameters.Add("@FechaVigencia", DbType.DateTime).Value = valeTipo.FechaVigencia;
            SPUpdate.Parameters.Add("@RestriccionDia", DbType.Boolean).Value= valeTipo.RestriccionDia;
            SPUpdate.Parameters.Add("@Lunes", DbType.Boolean).Value= valeTipo.Lunes;
            SPUpdate.Parameters.Add("@Martes", DbType.Boolean).Value= valeTipo.Martes;
            SPUpdate.Parameters.Add("@Miercoles", DbType.Boolean).Value= valeTipo.Miercoles;
            SPUpdate.Parameters.Add("@Jueves", DbType.Boolean).Value= valeTipo.Jueves;
            SPUpdate.Parameters.Add("@Viernes", DbType.Boolean).Value= valeTipo.Viernes;
            SPUpdate.Parameters.Add("@Sabado", DbType.Boolean).Value= valeTipo.Sabado;
            SPUpdate.Parameters.Add("@Domingo", DbType.Boolean).Value= valeTipo.Domingo;
            SPUpdate.Parameters.Add("@RestriccionRuta", DbType.Boolean).Value= valeTipo.RestriccionRuta;
            SPUpdate.Parameters.Add("@RestriccionCliente", DbType.Boolean).Value= valeTipo.RestriccionCliente;
            SPUpdate.Parameters.Add("@RestriccionProducto", DbType.Boolean).Value= valeTipo.RestriccionProducto;
            SPUpdate.Parameters.Add("@RestriccionEstVen", DbType.Boolean).Value= valeTipo.RestriccionEstVen;
            SPUpdate.Parameters.Add("@IdTipoConteo", DbType.Int32).Value = valeTipo.IdTipoConteo;

            ValeTipoInfo vt = new ValeTipoInfo();
            // Replaces the freshly created vt with the saved record, whose Identity keys every
            // child sync below.
            vt=base.Update(valeTipo);
            // Sync order is fixed: Celulas, Clientes, Productos, EstVen, Rutas, then Prorrogas. A
            // BusinessException from one stops the rest, and earlier writes remain unless the
            // caller's transaction rolls back.
            CelulasUpdate(vt.Identity, valeTipo.Celulas);
            ClientesUpdate(vt.Identity, valeTipo.Clientes);
            ProductosUpdate(vt.Identity, valeTipo.Productos);
            EstVenUpdate(vt.Identity, valeTipo.EstructurasDeVenta);
            RutasUpdate(vt.Identity, valeTipo.Rutas);
            ProrrogasUpdate(vt.Identity, valeTipo.Prorrogas);
            
            return vt;
        }

        /// <summary>
        /// Adds no checks of its own, so validation is exactly the base's.
        /// </summary>
        protected override bool ValidateInfo(ValeTipoInfo valeTipo)
        {
            return base.ValidateInfo(valeTipo);
        }

        /// <summary>
        /// Returns a new ValeTipoInfo from its parameterless constructor.
        /// </summary>
        public override ValeTipoInfo Create()
        {
            return new ValeTipoInfo();
        }
        #endregion
    }
}
