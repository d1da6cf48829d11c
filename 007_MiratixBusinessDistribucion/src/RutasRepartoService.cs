/*
 * Manages delivery routes. Besides reading and writing the route header through CatalogService, it
 * keeps each route paired with an inventory warehouse and with a list of supply items (dotaciones)
 * tied to article stock. Update first creates or refreshes the warehouse through AlmacenService
 * and puts that warehouse's identity into the route's @IdAlmacen. It then saves the route, applies
 * each dotacion's ADDED, MODIFIED or DELETED state, and reloads the list. GetDetail loads the
 * header and then the dotaciones with their ArticuloStock. Cell links and the list of routes
 * pending a count go directly to Distribution functions and procedures.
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
    public class RutasRepartoService : Miratix.Kernel.Business.CatalogService<RutasRepartoInfo>
    {
        /// <summary>
        /// Obtiene listado de Rutas de Reparto/celulas
        /// </summary>
        /// <param name="idRutaReparto">Identidad de Rutas de Reparto</param>
        /// <returns>DataTable</returns>
        public DataTable LoadCelulasList(int idRutaReparto)
        {
            // Created before the try, so an empty result still returns a non-null table. The
            // Transaction is not passed to this query.
            DataTable members = new DataTable();
            try
            {
                FunctionSQL fx = new FunctionSQL("Distribution", "fxRutasRepartoCelulas", this.Connection);
                fx.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = idRutaReparto;
                fx.Fill(members);
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener datos de Rutas de reparto/Celulas.", e);
            }
            return members;
        }

        /// <summary>
        /// Links one cell to the delivery route through RutasRepartoCelulasINS.
        /// </summary>
        public void AddMembers(int idRutaReparto, int idCelula)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Distribution", "RutasRepartoCelulasINS", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = idRutaReparto;
                sp.Parameters.Add("@IdCelula", DbType.Int32).Value = idCelula;
                sp.Execute();
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al agregar la celula a la ruta de reparto.", e);
            }
        }

        /// <summary>
        /// Unlinks the route and cell pair through RutasRepartoCelulasDEL.
        /// </summary>
        public void RemoveMember(int idRutaReparto, int idCelula)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Distribution", "RutasRepartoCelulasDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = idRutaReparto;
                sp.Parameters.Add("@IdCelula", DbType.Int32).Value = idCelula;
                sp.Execute();
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al eliminar la celula a la ruta de reparto.", e);
            }
        }

        /// <summary>
        /// Returns the routes of a branch that fxRutasConteo lists as pending a count for the given
        /// day. The list starts empty, and the mapped rows replace it when the query succeeds.
        /// </summary>
        public List<RutaConteoItem> RutasPendientesConteo(int idSucursal, DateTime fecha)
        {
            List<RutaConteoItem> rutasPendientes = new List<RutaConteoItem>();
            try
            {
                FunctionSQL fx = new FunctionSQL("Distribution", "fxRutasConteo", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                // Only the short date string is sent, so the time of day is dropped and any time
                // on the same day gives the same result.
                fx.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.ToShortDateString();
                DataTable Pendientes = new DataTable();
                fx.Fill(Pendientes);
                rutasPendientes= Pendientes.ToList<RutaConteoItem>();
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener rutas pendientes de conteo.", e);
            }
            return rutasPendientes;
        }

        #region Constructors

        /// <summary>
        /// Binds the base class to "Distribution" and "RutasReparto". The shorter constructors
        /// chain here with null connection or transaction, and the internal one uses Guid.Empty.
        /// </summary>
        public RutasRepartoService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Distribution", "RutasReparto", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public RutasRepartoService(Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public RutasRepartoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal RutasRepartoService()
            : this(Guid.Empty)
        {

        }

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// ItemInfo is filled by the base GetDetail. Dotacion must hold a bool and Capacidad a
        /// decimal, or the unboxing casts throw. The dotaciones are loaded last, after the header
        /// fields.
        /// </summary>
        public override void GetDetail(int idRutasReparto, RutasRepartoInfo rutasReparto, bool checkStatus)
        {
            base.GetDetail(idRutasReparto, rutasReparto, checkStatus);
            rutasReparto.Nombre = this.ItemInfo["Nombre"].ToString();
            rutasReparto.IdEstVen = (int)this.ItemInfo["IdEstVen"];
            rutasReparto.IdClienteGenerico = (int)this.ItemInfo["IdClienteGenerico"];
            rutasReparto.IdDispositivoCaptura = (int)this.ItemInfo["IdDispositivoCaptura"];
            rutasReparto.IdAlmacen = (int)this.ItemInfo["IdAlmacen"];
            rutasReparto.IdAlmacenCarga = (int)this.ItemInfo["IdAlmacenCarga"];
            rutasReparto.TipoRuta = this.ItemInfo["TipoRuta"].ToString();
            rutasReparto.Dotacion = (bool)this.ItemInfo["Dotacion"];
            rutasReparto.IdVehiculo = (int)this.ItemInfo["IdVehiculo"];
            rutasReparto.Capacidad = (decimal)this.ItemInfo["Capacidad"];
            rutasReparto.IdCuenta = (int)this.ItemInfo["IdCuenta"];
            LoadDotaciones(idRutasReparto, rutasReparto);
        }

        public override RutasRepartoInfo Update(RutasRepartoInfo rutasReparto)
        {
            var serSucursal = new SucursalService(this.Session.SessionID, this.Connection, this.Transaction);
            var Sucursal = serSucursal.GetDetailFromCache(rutasReparto.IdBranch);
            var Almacen = new Business.Inventario.AlmacenService(this.Session.SessionID, this.Connection, this.Transaction);
            var modAlm = new Business.Inventario.AlmacenInfo();
            // An IdAlmacen above 0 means the route already has a warehouse, which is taken from
            // the cache and edited. A value of 0 or less starts a new warehouse with access and
            // article restrictions turned off.
            if (rutasReparto.IdAlmacen > 0)
            {
                modAlm = Almacen.GetDetailFromCache(rutasReparto.IdAlmacen);
            }
            else
            {
                modAlm.RestriccionAccesos = false;
                modAlm.RestriccionArticulos = false;
                // El almacén nuevo de la ruta toma su código, empresa y sucursal
                modAlm.Code = rutasReparto.Code;
                modAlm.IdCompany = rutasReparto.IdCompany;
                modAlm.IdBranch = rutasReparto.IdBranch;
            }

            // The name and area are overwritten in both cases. Renaming the route therefore
            // renames its warehouse, and the area always follows the branch's IdAreaInventario.
            modAlm.Nombre = rutasReparto.Nombre;
            modAlm.IdArea = Sucursal.IdAreaInventario;
            var resAlm = Almacen.Update(modAlm);

            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = rutasReparto.Nombre;
            this.SPUpdate.Parameters.Add("@IdEstVen", DbType.Int32).Value = rutasReparto.IdEstVen;
            this.SPUpdate.Parameters.Add("@IdClienteGenerico", DbType.Int32).Value = rutasReparto.IdClienteGenerico;
            this.SPUpdate.Parameters.Add("@IdDispositivoCaptura", DbType.Int32).Value = rutasReparto.IdDispositivoCaptura;
            // The warehouse id comes from the Almacen.Update result rather than from the input, so
            // a warehouse created just above gets linked to the route.
            this.SPUpdate.Parameters.Add("@IdAlmacen", DbType.Int32).Value = resAlm.Identity;
            this.SPUpdate.Parameters.Add("@IdAlmacenCarga", DbType.Int32).Value = rutasReparto.IdAlmacenCarga;
            this.SPUpdate.Parameters.Add("@TipoRuta", DbType.String).Value = rutasReparto.TipoRuta;
            this.SPUpdate.Parameters.Add("@Dotacion", DbType.Boolean).Value = rutasReparto.Dotacion;
            this.SPUpdate.Parameters.Add("@IdVehiculo", DbType.String).Value = rutasReparto.IdVehiculo;
            this.SPUpdate.Parameters.Add("@Capacidad", DbType.String).Value = rutasReparto.Capacidad;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = rutasReparto.IdCuenta;
            // The route is saved only after its warehouse. When a transaction was given, both
            // writes share it.
            RutasRepartoInfo ret = base.Update(rutasReparto);
             
            // Dotaciones are written with ret.Identity and then reread into ret, so the returned
            // object shows what the database holds instead of the caller's change states.
            UpdateDotaciones(ret.Identity, rutasReparto);
            LoadDotaciones(ret.Identity, ret);

            return ret;
        }

        protected override bool ValidateInfo(RutasRepartoInfo rutasReparto)
        {
            return base.ValidateInfo(rutasReparto);
        }

        public override RutasRepartoInfo Create()
        {
            return new RutasRepartoInfo();
        }

        /// <summary>
        /// Replaces the route's Dotaciones with the rows from fxRutasDotaciones. It then fills each
        /// item's ArticuloStock from the stock service's cache by IdArticuloStock. Any error,
        /// including a failed lookup for one item, becomes a BusinessException.
        /// </summary>
        private void LoadDotaciones(int IdRutaReparto, RutasRepartoInfo RutaReparto)
        {
            DataTable dotaciones = new DataTable();
            try
            {
                FunctionSQL fx = new FunctionSQL("Distribution", "fxRutasDotaciones", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdRuta", DbType.Int32).Value = IdRutaReparto;
                dotaciones = fx.GetTable();

                RutaReparto.Dotaciones = dotaciones.ToList<DotacionInfo>();
                RutaReparto.Dotaciones.ForEach(i =>
                {
                    var serArtStock = new Business.Inventario.ArticuloStockService(this.SessionID, this.Connection, this.Transaction);
                    i.ArticuloStock = serArtStock.GetDetailFromCache(i.IdArticuloStock);
                });

            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener las dotaciones de la ruta.", e);
            }
        }

        /// <summary>
        /// Applies pending changes in two passes: deletes first, then inserts and edits. Both
        /// passes are keyed by the route id and ArticuloStock.Identity, so every affected item must
        /// have ArticuloStock set.
        /// </summary>
        public void UpdateDotaciones(int IdRutaReparto, RutasRepartoInfo RutaReparto)
        {
            try
            {
                // Only DELETED items with an ID above 0 are removed, because an item that was
                // never saved has no row. For example, a DELETED item with ID 0 is skipped.
                RutaReparto.Dotaciones.FindAll(i => i.State == "DELETED" && i.ID > 0).ForEach(i =>
                {
                    StoredProcedure sp = new StoredProcedure("Distribution", "RutasDotacionesDEL", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdRuta", DbType.Int32).Value = IdRutaReparto;
                    sp.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = i.ArticuloStock.Identity;
                    sp.Execute();
                });
                // ADDED and MODIFIED items both go through RutasDotacionesUPD with their Cantidad.
                // Items in any other state are not sent.
                RutaReparto.Dotaciones.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED").ForEach(i =>
                {

                    StoredProcedure sp = new StoredProcedure("Distribution", "RutasDotacionesUPD", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdRuta", DbType.Int32).Value = IdRutaReparto;
                    sp.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = i.ArticuloStock.Identity;
                    sp.Parameters.Add("@Cantidad", DbType.Decimal).Value = i.Cantidad;
                    sp.Execute();
                });
            }

            catch (Exception e)
            {
                // The route id is appended to the message so the failing route can be identified.
                throw new BusinessException("Error al guardar las dotaciones de la ruta: " + IdRutaReparto.ToString(), e);
            }
        }
        #endregion
    }
}
