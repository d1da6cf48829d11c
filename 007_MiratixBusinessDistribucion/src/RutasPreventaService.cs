/*
 * Manages presale routes as a catalog on top of CatalogService. It reads and saves the route
 * header through the base class, links cells to a route and unlinks them, keeps a per-day table of
 * delivery routes, and builds the catalog strings sent to a capture device. GetDetail and Update
 * extend the base read and write, and when TipoReparto is "D" they also call getRepartoDiario and
 * SaveRepartoDiario. Database calls run on the Connection set in the constructor, and most also
 * run on its Transaction, so a caller that supplies one can commit or roll back the route, its
 * daily rows and its cell links together. Query and procedure errors are rethrown as
 * BusinessException with a Spanish message and the original as inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;

namespace Miratix.Business.Distribucion
{
    public class RutasPreventaService : Miratix.Kernel.Business.CatalogService<RutasPreventaInfo>
    {
        /// <summary>
        /// Obtiene listado de Rutas de Preventa/celulas
        /// </summary>
        /// <param name="idRutaPreventa">Identidad de Rutas de Preventa</param>
        /// <returns>DataTable</returns>
        public DataTable LoadCelulasList(int idRutaPreventa)
        {
            // The table is created before the try, so a query that returns no rows still gives an
            // empty, non-null DataTable. This query gets the Connection but not the Transaction.
            DataTable members = new DataTable();
            try
            {
                FunctionSQL fx = new FunctionSQL("Distribution", "fxRutasPreventaCelulas", this.Connection);
                fx.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = idRutaPreventa;
                fx.Fill(members);
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener datos de Rutas de preventa/Celulas.", e);
            }
            return members;
        }

        /// <summary>
        /// Links one cell to the route through RutasPreventaCelulasINS, inside the service's
        /// transaction when one was given.
        /// </summary>
        public void AddMembers(int idRutaPreventa, int idCelula)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Distribution", "RutasPreventaCelulasINS", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = idRutaPreventa;
                sp.Parameters.Add("@IdCelula", DbType.Int32).Value = idCelula;
                sp.Execute();
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al agregar la celula a la ruta de preventa.", e);
            }
        }

        /// <summary>
        /// Does the reverse of AddMembers: it unlinks the same route and cell pair through
        /// RutasPreventaCelulasDEL.
        /// </summary>
        public void RemoveMember(int idRutaPreventa, int idCelula)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Distribution", "RutasPreventaCelulasDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = idRutaPreventa;
                sp.Parameters.Add("@IdCelula", DbType.Int32).Value = idCelula;
                sp.Execute();
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al eliminar la celula a la ruta de preventa.", e);
            }
        }

        /// <summary>
        /// Builds one string per catalog for the given device type and returns them keyed by
        /// catalog name. A failure in any generator discards what was already built and raises a
        /// single BusinessException, so callers never get a partial collection.
        /// </summary>
        public CatalogosCargaCollection GenerarCatalogos(int idRutaPreventa, DateTime fecha, TipoPDA tipo)
        {
            CatalogosCargaCollection res = new CatalogosCargaCollection();
            try
            {
                // The cached route detail supplies IdBranch, which scopes products, signatures,
                // voucher types, promotions and loans. The route-scoped catalogs take
                // idRutaPreventa directly.
                var RutaPreventa = this.GetDetailFromCache(idRutaPreventa);
                DeviceTraslator Translator = GetTranslator(tipo);


                string Clientes = Translator.GenerarClientes(idRutaPreventa, fecha);
                string Productos = String.Empty;
                Productos = Translator.GenerarProductos(idRutaPreventa, RutaPreventa.IdBranch);
                string Eventos = Translator.GenerarEventos();
                string Firmas = Translator.GenerarFirmas(RutaPreventa.IdBranch);
                string Rutas = Translator.GenerarRutas(idRutaPreventa);
                string TiposPedido = Translator.GenerarTiposPedidos();
                string TiposVale = Translator.GenerarTiposVales(RutaPreventa.IdBranch, fecha);
                // Both promotion catalogs use the same "P" flag, branch and date.
                string Promociones = Translator.GenerarPromociones(RutaPreventa.IdBranch, fecha, "P");
                string Prestamos = Translator.GenerarPrestamos(RutaPreventa.IdBranch);
                string PromocionesArticulos = Translator.GenerarPromocionesArticulos(RutaPreventa.IdBranch, fecha, "P");
                string ListaPrecios = Translator.GenerarListaPrecios(idRutaPreventa, fecha);
                string ListaComodatos = Translator.GenerarListaComodatos(idRutaPreventa, fecha);

                // Consumers look entries up by these keys. Twelve entries are added, and the
                // comodato list is stored under "Comodatos" rather than under its variable's name.
                res.Add("Clientes", Clientes);
                res.Add("Productos", Productos);
                res.Add("Eventos", Eventos);
                res.Add("Firmas", Firmas);
                res.Add("Rutas", Rutas);
                res.Add("TiposPedido", TiposPedido);
                res.Add("TiposVale", TiposVale);
                res.Add("Promociones", Promociones);
                res.Add("Prestamos", Prestamos);
                res.Add("PromocionesArticulos", PromocionesArticulos);
                res.Add("ListaPrecios", ListaPrecios);
                res.Add("Comodatos", ListaComodatos);

            }
            catch (Exception e)
            {
                throw new BusinessException("Error al cargar los catalogos de la ruta de preventa.", e);
            }
            return res;
        }

        /// <summary>
        /// Maps the device kind to a translator. AndroidDevice and Miratix share AndroidTraslator,
        /// WorkAboutPro gets WorkaboutProTraslator, and any other value returns null. Each
        /// translator is given this service's session, connection and transaction.
        /// </summary>
        private DeviceTraslator GetTranslator(TipoPDA tipoPDA)
        {
            switch (tipoPDA)
            {
                case TipoPDA.AndroidDevice:
                case TipoPDA.Miratix:
                    return new AndroidTraslator(this.Session, this.Connection, this.Transaction);
                case TipoPDA.WorkAboutPro:
                    return new WorkaboutProTraslator(this.Session, this.Connection, this.Transaction);
            }
            return null;
        }

        /// <summary>
        /// Returns the presale routes of branch idSucursal as read by fxRutasPreventaCBO. The table
        /// is returned from inside the try, so any query error comes out as a BusinessException.
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL("Distribution", "fxRutasPreventaCBO", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

                DataTable list = fx.GetTable();
                return list;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al cargar la lista de rutas de preventa.", e);
            }
        }
        /// <summary>
        /// Makes one RutasRepartosDiarioUPD call per entry, pairing a day number with a delivery
        /// route for this presale route. The first failing entry stops the loop, and the earlier
        /// calls stay written unless the caller's transaction is rolled back. A null list throws
        /// before any try is reached.
        /// </summary>
        public void SaveRepartoDiario(int idRutaPreventa, List<RepartoDiarioItem> RepartoDiario)
        {
            RepartoDiario.ForEach(dia =>
            {
                try
                {
                    StoredProcedure sp = new StoredProcedure("Distribution", "RutasRepartosDiarioUPD", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = idRutaPreventa;
                    sp.Parameters.Add("@Dia", DbType.Int32).Value = dia.Dia;
                    sp.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = dia.IdRutaReparto;
                    sp.Execute();


                }
                catch (Exception e)
                {
                    throw new BusinessException("Error al agregar el reparto diario a la ruta de preventa.", e);
                }
            }
            );
        }
        /// <summary>
        /// Reads the daily delivery rows for a route through fxRutasRepartosDiarioList and maps
        /// each row to a RepartoDiarioItem with ToList. RepartoDias starts as null but is returned
        /// only after a successful read.
        /// </summary>
        public List<RepartoDiarioItem> getRepartoDiario(int idRutaPreventa)
        {
            List<RepartoDiarioItem> RepartoDias = null;
            try
            {
                FunctionSQL fx = new FunctionSQL("Distribution", "fxRutasRepartosDiarioList", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idRutaPreventa;

                DataTable list = fx.GetTable();
                RepartoDias = list.ToList<RepartoDiarioItem>();
                return RepartoDias;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al cargar la lista de reparto diario de la ruta de preventa.", e);
            }
        }
        #region Constructors

        /// <summary>
        /// Main constructor. It binds the base class to schema "Distribution" and entity
        /// "RutasPreventa" and stores the connection and transaction that every query here uses.
        /// The other constructors chain to this one with null for whatever is missing, and the
        /// internal one uses Guid.Empty as the session.
        /// </summary>
        public RutasPreventaService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Distribution", "RutasPreventa", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public RutasPreventaService(Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public RutasPreventaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal RutasPreventaService()
            : this(Guid.Empty)
        {

        }

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// The base GetDetail fills ItemInfo first, and the reads below depend on that. Each (int)
        /// cast unboxes the column, so it throws if the value is DBNull or is stored as another
        /// numeric type.
        /// </summary>
        public override void GetDetail(int idRutasPreventa, RutasPreventaInfo rutasPreventa, bool checkStatus)
        {
            base.GetDetail(idRutasPreventa, rutasPreventa, checkStatus);
            rutasPreventa.Nombre = this.ItemInfo["Nombre"].ToString();
            rutasPreventa.IdEstVen = (int)this.ItemInfo["IdEstVen"];
            rutasPreventa.IdGama = (int)this.ItemInfo["IdGama"];
            rutasPreventa.IdSegmento = (int)this.ItemInfo["IdSegmento"];
            rutasPreventa.IdClienteGenerico = (int)this.ItemInfo["IdClienteGenerico"];
            rutasPreventa.TipoReparto = this.ItemInfo["TipoReparto"].ToString();
            rutasPreventa.IdRutaReparto = (int)this.ItemInfo["IdRutaReparto"];
            rutasPreventa.IdVehiculo = (int)this.ItemInfo["IdVehiculo"];
            rutasPreventa.IdDispositivoCaptura = (int)this.ItemInfo["IdDispositivoCaptura"];
            rutasPreventa.IdCuenta = (int)this.ItemInfo["IdCuenta"];
            // Daily rows are loaded only for TipoReparto "D". For any other value, RepartoDiario
            // keeps whatever the info object already held.
            if (rutasPreventa.TipoReparto == "D")
                rutasPreventa.RepartoDiario = getRepartoDiario(idRutasPreventa);

        }

        /// <summary>
        /// The route's own parameters are added to SPUpdate before base.Update is called, so they
        /// are on that command when the base class uses it.
        /// </summary>
        public override RutasPreventaInfo Update(RutasPreventaInfo rutasPreventa)
        {
            this.SPUpdate.Parameters.Add("@IdEstVen", DbType.Int32).Value = rutasPreventa.IdEstVen;
            this.SPUpdate.Parameters.Add("@IdGama", DbType.Int32).Value = rutasPreventa.IdGama;
            this.SPUpdate.Parameters.Add("@IdSegmento", DbType.Int32).Value = rutasPreventa.IdSegmento;
            this.SPUpdate.Parameters.Add("@IdClienteGenerico", DbType.Int32).Value = rutasPreventa.IdClienteGenerico;
            this.SPUpdate.Parameters.Add("@TipoReparto", DbType.String).Value = rutasPreventa.TipoReparto;
            this.SPUpdate.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = rutasPreventa.IdRutaReparto;
            this.SPUpdate.Parameters.Add("@IdVehiculo", DbType.Int32).Value = rutasPreventa.IdVehiculo;
            this.SPUpdate.Parameters.Add("@IdDispositivoCaptura", DbType.Int32).Value = rutasPreventa.IdDispositivoCaptura;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = rutasPreventa.IdCuenta;
            RutasPreventaInfo ret = base.Update(rutasPreventa);

            // The daily rows are saved and reread with the identity returned by base.Update, not
            // with the input's. For example, with Identity 15 and two items, this makes two
            // RutasRepartosDiarioUPD calls with @IdRutaPreventa 15 and then reloads the list into
            // ret.
            if (rutasPreventa.TipoReparto == "D")
            {
                SaveRepartoDiario(ret.Identity, rutasPreventa.RepartoDiario);
                ret.RepartoDiario = getRepartoDiario(ret.Identity);

            }
            return ret;
        }

        /// <summary>
        /// Adds no checks beyond those of the base class.
        /// </summary>
        protected override bool ValidateInfo(RutasPreventaInfo rutasPreventa)
        {
            return base.ValidateInfo(rutasPreventa);
        }

        public override RutasPreventaInfo Create()
        {
            return new RutasPreventaInfo();
        }

        #endregion
    }
}
