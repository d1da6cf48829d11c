/*
 * Extends the generic catalog service for warehouses with the data calls around them: per-user
 * access flags on each warehouse, per-article stock settings and balances, allowed article
 * classifications, and provision warehouses. Each method builds one Miratix.Data stored procedure
 * or table function in the Inventory schema, binds typed parameters and runs it on the Connection
 * given to the constructor. Writes also pass the Transaction, so a caller can group several of
 * them and commit once, while most reads use the connection alone. Failures come back as
 * BusinessException, mostly with the caught error kept as the inner exception. The overrides fit
 * the warehouse columns into the catalog's detail, update and validation steps.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Ties the catalog base to AlmacenInfo; Connection, Transaction, Session, SPUpdate and
    /// ItemInfo used throughout are inherited from CatalogService rather than declared here.
    /// </summary>
    public class AlmacenService : CatalogService<AlmacenInfo>
    {
        #region Attributes
        #endregion

        #region Methods

        /// <summary>
        /// Links a user to a warehouse and passes the Entrada and Salida flags through unchanged;
        /// it joins the caller's transaction when the service was built with one.
        /// </summary>
        public void AddUser(int idAlmacen, int idUsuario, bool entrada, bool salida)
        {
            try 
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "AlmacenUsuarioINS", Connection, Transaction);
                sp.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
				sp.Parameters.Add("@Entrada", DbType.Boolean).Value = entrada;
				sp.Parameters.Add("@Salida", DbType.Boolean).Value = salida;
				sp.Execute();
			}
			catch (Exception exc)
			{
				throw new BusinessException("Error al agregar el usuario al Almacén.", exc);
			}
		}

		/// <summary>
		/// Rewrites both flags for an existing warehouse and user pair through a separate update
		/// procedure; the parameter set is the same as in AddUser.
		/// </summary>
		public void UpdateUser(int idAlmacen, int idUsuario, bool entrada, bool salida)
		{
			try 
			{
				StoredProcedure sp = new StoredProcedure("Inventory", "AlmacenesUsuariosUPD", Connection, Transaction);
				sp.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
				sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
				sp.Parameters.Add("@Entrada", DbType.Boolean).Value = entrada;
				sp.Parameters.Add("@Salida", DbType.Boolean).Value = salida;
                sp.Execute();
			}
			catch (Exception exc)
			{
				throw new BusinessException("Error al actualizar el usuario al Almacén.", exc);
			}
		}

		/// <summary>
		/// Only the warehouse and user pair identifies the link to delete; no flags are needed.
		/// </summary>
		public void RemoveUser(int idAlmacen, int idUsuario)
		{
			try 
			{
                StoredProcedure sp = new StoredProcedure("Inventory", "AlmacenUsuarioDEL", Connection, Transaction);
				sp.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
				sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
			}
			catch (Exception exc)
			{
				throw new BusinessException("Error al eliminar el usuario del Almacén.", exc);
			}
		}			

		/// <summary>
		/// Returns one table of user links for a warehouse; it runs on the connection without the
		/// transaction, and the table is returned only when Fill succeeds, since any failure is
		/// rethrown.
		/// </summary>
		public DataTable LoadAlmacenAccess(int idAlmacen)
        {
			DataTable dt = new DataTable();
			try
			{
				FunctionSQL fx = new FunctionSQL("Inventory", "fxAlmacenUsuarios", Connection);
                fx.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
      			fx.Fill(dt);
			}
			catch (Exception exc)
			{
				throw new BusinessException("Error al obtener datos de AlmacenUsuarios.", exc);
			}
			return dt;			
		}

		/// <summary>
		/// Reports one user's two flags on one warehouse through the ref parameters instead of a
		/// return value.
		/// </summary>
		public void LoadAlmacenAccessUser(int idUsuario, int idAlmacen, ref bool Entrada, ref bool Salida)
        {
            DataTable dt = new DataTable();
			bool entradaEntrada = false;
			bool entradaSalida = false;
			try
			{
				FunctionSQL fx = new FunctionSQL("Inventory", "fxAlamcenUsuario", Connection, Transaction);
                fx.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
				fx.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
				fx.Fill(dt);
				// When the user has no row for this warehouse, both flags stay false, so an
				// unlinked user comes back with Entrada and Salida both false.
				if (dt.Rows.Count > 0)
				{
					// The view has no filter or sort, so index 0 is the first current row of the
					// table; a DBNull in either column fails the bool cast and surfaces as
					// BusinessException.
					DataView dataView = new DataView(dt, "", "", DataViewRowState.CurrentRows);
					entradaEntrada = (bool)dataView[0]["Entrada"];
					entradaSalida = (bool)dataView[0]["Salida"];
				}
				// The ref outputs are written only after the query and casts succeed; on failure
				// the caller's variables keep whatever they held before the call.
				Entrada = entradaEntrada;
				Salida = entradaSalida;
			}
			catch (Exception exc)
			{
				throw new BusinessException("Error al obtener datos de AlmacenUsuarios.", exc);
			}
		}

		/// <summary>
		/// Filters warehouses by both area and user; unlike the other methods, its error message
		/// embeds the caught exception's text instead of attaching it as the inner exception.
		/// </summary>
		public DataTable LoadAlmacenesByUsuario(int idArea, int idUsuario)
		{
			DataTable dt = new DataTable();
			try
			{
                FunctionSQL fx = new FunctionSQL("Inventory", "fxAlmacenesByUsuario", Connection);
                fx.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
				fx.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
				fx.Fill(dt);
			}
			catch (Exception e)
			{
				throw new BusinessException("Error al cargar los almacenes : " + e);
			}
			return (dt);
		}

        /// <summary>
        /// Obtiene la lista de Almacenes para que un Administrador de Inventarios de acceso a los permisos de cada uno
        /// de los Almacenes para cada Usuario
        /// </summary>
        /// <param name="idSucursal">Sucursal del Administrador de Inventarios</param>
        /// <param name="idUsuario">Usuario que se esta configurando</param>
        /// <returns>DataTable con la lista de Almacenes de la Sucursal</returns>
        public DataTable LoadAdminAccessByUser(int idSucursal, int idUsuario)
        {
            DataTable dt = new DataTable();

            try
            {
                // Read-only query on the connection alone, without the transaction.
                FunctionSQL fxAlmacen = new FunctionSQL("Inventory", "fxAlmacenAdminAccessByUser",
                        Connection);
                fxAlmacen.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                fxAlmacen.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                fxAlmacen.Fill(dt);
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al cargar la lista de almacen.", exc);
            }

            return dt;
        }

        /// <summary>
        /// Guarda los Accesos a los Almacenes de Acceso a Inventarios
        /// </summary>
        /// <param name="idUsuario">Id del Usuario</param>
        /// <param name="accesosTable">Table con los Datos del Acceso a Inventarios</param>
        /// <returns>Indica si se completo la accion con exito</returns>
        public bool SaveAdminAccess(int idUsuario, DataTable accesosTable)
        {
            try
            {
                // Uses a plain command instead of the StoredProcedure wrapper, so the
                // schema-qualified name is given in full and CommandType must be set to
                // StoredProcedure below.
                DbCommand managerCommand = new DbCommand("Inventory.AlmacenAdminAccessUPD", this.Connection, this.Transaction);
                managerCommand.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                // These two parameters are bound to source columns, so each row in accesosTable
                // supplies its own IdAlmacen and Acceso, while @IdUsuario is the same fixed value
                // for every row.
                managerCommand.Parameters.Add("@IdAlmacen", DbType.Int32, "IdAlmacen");
                managerCommand.Parameters.Add("@Acceso", DbType.Boolean, "Acceso");
                managerCommand.CommandType = CommandType.StoredProcedure;
                DataAdapter adapter = new DataAdapter();
                adapter.UpdateCommand = managerCommand;
                // The adapter has only an UpdateCommand, and each row it sends is written through
                // the update procedure for this user.
                adapter.Update(accesosTable);
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al guardar los accesos a las almacen.", exc);
            }

            // The method returns true whenever it returns at all; a failure always arrives as
            // BusinessException, never as false.
            return true;
        }

        /// <summary>
        /// Builds one StockItem for a warehouse and article pair, either from the stored stock row
        /// or, when none exists, from the article's own settings.
        /// </summary>
        public StockItem LoadStock(int idAlmacen, int idArticuloStock)
        {
            StockItem stock = new StockItem();            
            DataTable dt = null;

            try
            {
                FunctionSQL fx = new FunctionSQL("Inventory", "fxStock", this.Connection, this.Transaction);                
                fx.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                fx.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;

                // GetTable runs the function with the transaction, so rows written earlier in the
                // same transaction are visible here.
                dt = fx.GetTable();

                if (dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];
                    // Every field is cast directly, so each column must be non-null and of the
                    // exact type; a DBNull anywhere fails the cast and is rethrown as
                    // BusinessException.
                    stock.Disponible = (decimal)row["Disponible"];
                    stock.Apartado = (decimal)row["Apartado"];
                    stock.Transito = (decimal)row["Transito"];
                    stock.UltimoCosto = (decimal)row["CostoUltimo"];
                    stock.CostoPromedio  = (decimal)row["CostoPromedio"];
                    stock.CostoEstandar = (decimal)row["CostoEstandar"];
                    stock.StockMaximo = (decimal)row["StockMax"];
                    stock.StockMinimo = (decimal)row["StockMin"];
                    stock.PuntoReorden = (decimal)row["PuntoReorden"];
                    stock.Reserva = (decimal)row["Reserva"];
                    stock.ManejaLotes = (bool)row["ManejaLotes"];
                    stock.ManejaSeries = (bool)row["ManejaSeries"];
                    stock.ManejaCaducidad = (bool)row["ManejaCaducidad"];
                    // The valuation method text is trimmed, so a padded value such as "PEPS  "
                    // arrives as "PEPS".
                    stock.MetodoValuacion = row["MetodoValuacion"].ToString().Trim();
                    stock.IdUbicacion = (int)row["IdUbicacion"];
                    stock.Ubicacion = row["Ubicacion"].ToString();
                    stock.IdTipoInventario = (int)row["IdTipoInventario"];
                }
                else
                {
                    // Fallback when the article has no stock row in this warehouse: the limits,
                    // tracking flags and valuation method come from the cached article detail,
                    // while the balances and costs keep the values the new StockItem started with.
                    ArticuloStockService articuloStockService = new ArticuloStockService(this.SessionID, this.Connection, this.Transaction);
                    ArticuloStockInfo articuloStockInfo = articuloStockService.GetDetailFromCache(idArticuloStock);
                    stock.StockMaximo = articuloStockInfo.StockMax;
                    stock.StockMinimo = articuloStockInfo.StockMin;
                    stock.PuntoReorden = articuloStockInfo.PuntoReorden;
                    stock.ManejaLotes = articuloStockInfo.ManejaLotes;
                    stock.ManejaSeries = articuloStockInfo.ManejaSeries;
                    stock.ManejaCaducidad = articuloStockInfo.ManejaCaducidad;
                    stock.MetodoValuacion = articuloStockInfo.MetodoValuacion;
                }
                    
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al cargar la información de stock del almacén y artículo especificados", exc);
            }

            return stock;
        }

        /// <summary>
        /// Maps every stock row of one warehouse to a StockItem via DataTableUtils.ToList, which
        /// matches columns to properties; the list is returned only if the query and mapping
        /// succeed.
        /// </summary>
        public List<StockItem> LoadStockAlmacen(int idAlmacen)
        {
            List<StockItem> stockItems = null;                        

            try
            {
                FunctionSQL fx = new FunctionSQL("Inventory", "fxStockAlmacen", this.Connection);
                fx.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                
                DataTable dtStockItems = fx.GetTable();
                stockItems = DataTableUtils.ToList<StockItem>(dtStockItems);
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al obtener las configuraciones de stock del almacén: " + idAlmacen.ToString(), exc);
            }
            return stockItems;
        }

        /// <summary>
        /// Same mapping as LoadStockAlmacen, but across the warehouses that the function selects
        /// for one article and one branch id.
        /// </summary>
        public List<StockItem> LoadStockArticulo(int idArticuloStock, int idSucursal)
        {                        
            List<StockItem> stockItems = null;

            try
            {
                FunctionSQL fx = new FunctionSQL("Inventory", "fxStockArticulo", this.Connection);
                fx.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

                DataTable dtStockItems = fx.GetTable();
                stockItems = DataTableUtils.ToList<StockItem>(dtStockItems);
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al obtener la configuración de stock del artículo: " + idArticuloStock.ToString(), exc);
            }            

            return stockItems;
        }

        /// <summary>
        /// Writes the stock settings for one article in one warehouse; balances are not among the
        /// parameters, so it only changes limits, flags, valuation, location and inventory type.
        /// </summary>
        public void UpdateStock(int idArticuloStock, int idAlmacen, decimal stockMax, decimal stockMin, decimal puntoReorden, decimal reserva, bool manejaSeries, bool manejaCaducidad, bool manejaLotes, string metodoValuacion, int idUbicacion, int idTipoInventario)        
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "InventarioStockUPD", this.Connection, this.Transaction);

                sp.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                sp.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                sp.Parameters.Add ("@StockMax", DbType.Decimal).Value = stockMax;
                sp.Parameters.Add("@StockMin", DbType.Decimal).Value = stockMin;
                sp.Parameters.Add("@PuntoReorden", DbType.Decimal).Value = puntoReorden;
                sp.Parameters.Add("@Reserva", DbType.Decimal).Value = reserva;
                // The three flags are sent as Byte-typed parameters holding bool values, matching
                // how the Update override sends its flags.
                sp.Parameters.Add("@ManejaSeries", DbType.Byte).Value = manejaSeries;
                sp.Parameters.Add("@ManejaCaducidad", DbType.Byte).Value = manejaCaducidad;
                sp.Parameters.Add("@ManejaLotes", DbType.Byte).Value = manejaLotes;
                sp.Parameters.Add("@MetodoValuacion", DbType.String).Value = metodoValuacion;
                sp.Parameters.Add("@IdUbicacion", DbType.String).Value = idUbicacion;
                sp.Parameters.Add("@IdTipoInventario", DbType.Int32).Value = idTipoInventario;
                // The audit user and workstation come from the current session, so the service
                // must have been created with a session that resolves to a user.
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                sp.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
                sp.Execute();
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al actualizar el Stock.", exc);
            }
        }

        /// <summary>
        /// Returns the stock balances of one warehouse as a raw table for display, without mapping
        /// to StockItem.
        /// </summary>
        public DataTable Existencia(int idAlmacen)
        {
            DataTable dt = new DataTable();
            try 
            { 
                Miratix.Data.FunctionSQL fx = new Miratix.Data.FunctionSQL("Inventory", "fxExistencias", Connection);
                fx.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                fx.Fill(dt);
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al obtener datos del Existencias.", exc);
            }
            return dt;
        }

        /// <summary>
        /// Returns one article's balances per warehouse, limited by branch id, as a raw table.
        /// </summary>
        public DataTable ExistenciaArticulo(int idArticuloStock, int idSucursal)
        {
            DataTable dt = new DataTable();
            try
            {
                Miratix.Data.FunctionSQL fx = new Miratix.Data.FunctionSQL("Inventory", "fxExistenciasAlmacenes", Connection);
                fx.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                fx.Fill(dt);
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al obtener datos del Existencias.", exc);
            }
            return dt;
        }

        /// <summary>
        /// Takes no parameters; the function returns the full list of inventory types.
        /// </summary>
        public DataTable InventarioTipos()
        {
            DataTable dt = new DataTable();
            try
            {
                Miratix.Data.FunctionSQL fx = new Miratix.Data.FunctionSQL("Inventory", "fxTiposInventarioCBO", Connection);
                fx.Fill(dt);
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al obtener los tipos de inventario.", exc);
            }
            return dt;
        }


        /// <summary>
        /// Deletes the stock row for the article and warehouse pair inside the caller's
        /// transaction; the same pair is the key used by UpdateStock.
        /// </summary>
        public void DeleteInventario(int idArticuloStock, int idAlmacen)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "InventarioDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                sp.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                sp.Execute();
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al eliminar el Stock.", exc);
            }
        }

        /// <summary>
        /// Lists classification rows with no filter, on the connection alone.
        /// </summary>
        public DataTable ClasificacionesList()
        {
            DataTable dt = new DataTable();
            try
            {
                Miratix.Data.FunctionSQL fx = new Miratix.Data.FunctionSQL("Inventory", "fxAlmacenesArticulosLST", Connection);
                fx.Fill(dt);
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al obtener datos de las clasificaciones.", exc);
            }
            return dt;
        }

        /// <summary>
        /// Maps the classifications allowed in one warehouse to ClasificacionValor objects; it
        /// passes the transaction so it sees pending additions or removals made in the same unit of
        /// work.
        /// </summary>
        public List<ClasificacionValor> LoadClasificacionesPermitidas(int idAlmacen)
        {
            List<ClasificacionValor> clasificacionesPermitidas = null;
            try
            {
                FunctionSQL fx = new FunctionSQL("Inventory", "fxAlmacenesArticulosPermitidos", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                DataTable dtClasificaciones = fx.GetTable();
                clasificacionesPermitidas = DataTableUtils.ToList<ClasificacionValor>(dtClasificaciones);

            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al obtener datos de las clasificaciones permitidas.", exc);
            }
            return clasificacionesPermitidas;
        }

        /// <summary>
        /// Adds one classification to a warehouse's allowed set; paired with
        /// QuitarClasificacionPermitida, which takes the same two keys.
        /// </summary>
        public void AgregarClasificacionPermitida(int idAlmacen, int idClasificacion)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "AlmacenesArticulosINS", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                sp.Parameters.Add("@IdClasificacion", DbType.Int32).Value = idClasificacion;
                sp.Execute();
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al agregar clasificación permitida.", exc);
            }
        }

        /// <summary>
        /// Removes one classification from a warehouse's allowed set using the same key pair as the
        /// insert.
        /// </summary>
        public void QuitarClasificacionPermitida(int idAlmacen, int idClasificacion)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "AlmacenesArticulosDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                sp.Parameters.Add("@IdClasificacion", DbType.Int32).Value = idClasificacion;
                sp.Execute();
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al quitar clasificación permitida.", exc);
            }
        }        

        /// <summary>
        /// Lists the warehouses of one area, ordered by name.
        /// </summary>
        public DataTable LoadList(int idArea)
        {           
            try
            {
                FunctionSQL fx = new FunctionSQL("Inventory", "fxAlmacenesList", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
                // The sort must be set before GetTable runs, otherwise rows come back in whatever
                // order the function returns them.
                fx.SortExpression = "Nombre";
                DataTable dtList = fx.GetTable();
                return dtList;
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al obtener la lista de unidades de medida.", exc);
            }
        }

        /// <summary>
        /// Records idAlmacenProvision as a provision warehouse for idAlmacen; the order of the two
        /// ids matters, since they bind to different parameters.
        /// </summary>
        public void AddAlmacenProvision(int idAlmacen, int idAlmacenProvision)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "AlmacenesProvisionesINS", Connection, Transaction);
                sp.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                sp.Parameters.Add("@IdAlmacenProvision", DbType.Int32).Value = idAlmacenProvision;
                sp.Execute();
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al agregar el almacén de provisión.", exc);
            }
        }

        /// <summary>
        /// Sends the same two ids to the update procedure; neither parameter names an old value to
        /// replace.
        /// </summary>
        public void UpdateAlmacenProvision(int idAlmacen, int idAlmacenProvision)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "AlmacenesProvisionesUPD", Connection, Transaction);
                sp.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                sp.Parameters.Add("@IdAlmacenProvision", DbType.Int32).Value = idAlmacenProvision;
                sp.Execute();
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al actualizar el almacen de provision.", exc);
            }
        }

        /// <summary>
        /// Deletes the provision link identified by both ids.
        /// </summary>
        public void RemoveAlmacenProvision(int idAlmacen, int idAlmacenProvision)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "AlmacenesProvisionesDEL", Connection, Transaction);
                sp.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                sp.Parameters.Add("@IdAlmacenProvision", DbType.Int32).Value = idAlmacenProvision;
                sp.Execute();
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al eliminar el almacen de provision.", exc);
            }
        }

        /// <summary>
        /// Returns the provision warehouses configured for one warehouse, on the connection alone.
        /// </summary>
        public DataTable LoadAlmacenesProvisiones(int idAlmacen)
        {
            DataTable dt = new DataTable();
            try
            {
                FunctionSQL fx = new FunctionSQL("Inventory", "fxAlmacenesProvisionesList", Connection);
                fx.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                fx.Fill(dt);
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al obtener datos de AlmacenUsuarios.", exc);
            }
            return dt;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// All other constructors chain to this one; the base receives the schema, table name and
        /// session, and the connection and transaction stored here are used by every method.
        /// </summary>
        public AlmacenService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Inventory", "Almacenes", sessionID)
		{
			this.Connection = connection;
			this.Transaction = transaction;
		}
		
		/// <summary>
		/// Without a transaction, writes still pass Transaction, which is then null.
		/// </summary>
		public AlmacenService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null) {}

		/// <summary>
		/// Leaves Connection null, so Connection must be assigned before any data method runs.
		/// </summary>
		public AlmacenService(Guid sessionID)
			: this(sessionID, null) {}

		/// <summary>
		/// Internal parameterless form, using Guid.Empty as the session.
		/// </summary>
		internal AlmacenService()
			: this(Guid.Empty) {}

		#endregion

        #region Overridable Methods

        /// <summary>
        /// The base call loads the catalog row into ItemInfo first, so it must run before the
        /// column reads; RestAcceso and RestArticulos map to differently named properties, and a
        /// DBNull in any cast column throws.
        /// </summary>
        public override void GetDetail(int IdAlmacen, AlmacenInfo almacen, bool checkStatus)
		{
			base.GetDetail(IdAlmacen, almacen, checkStatus);
            almacen.Nombre = this.ItemInfo[ "Nombre"].ToString();
			almacen.PermiteNegativos = (bool)this.ItemInfo["PermiteNegativos"];
			almacen.ReqCapturaFisico = (bool)this.ItemInfo["ReqCapturaFisico"];
			almacen.RestriccionAccesos = (bool)this.ItemInfo["RestAcceso"];
			almacen.RestriccionArticulos = (bool)this.ItemInfo["RestArticulos"];
            almacen.IdArea = (int)this.ItemInfo["IdArea"];
        }

		/// <summary>
		/// The extra parameters must be added to SPUpdate before base.Update, which is where the
		/// procedure is executed.
		/// </summary>
		public override AlmacenInfo Update(AlmacenInfo almacen)
		{
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = almacen.Nombre;
			this.SPUpdate.Parameters.Add("@PermiteNegativos", DbType.Byte).Value = almacen.PermiteNegativos;
			this.SPUpdate.Parameters.Add("@ReqCapturaFisico", DbType.Byte).Value = almacen.ReqCapturaFisico;
			this.SPUpdate.Parameters.Add("@RestAcceso", DbType.Byte).Value = almacen.RestriccionAccesos;
			this.SPUpdate.Parameters.Add("@RestArticulos", DbType.Byte).Value = almacen.RestriccionArticulos;
            this.SPUpdate.Parameters.Add("@IdArea", DbType.Byte).Value = almacen.IdArea;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = almacen.IdCuenta;
            return base.Update(almacen);
		}

		/// <summary>
		/// Rejects an empty name or an area of 0 with a BusinessException before the base
		/// validation runs.
		/// </summary>
		protected override bool ValidateInfo(AlmacenInfo info)
		{
            if (info.Nombre == string.Empty) throw new BusinessException("El nombre del Almacen es un campo requerido.");
            if (info.IdArea == 0) throw new BusinessException("Debe pertenecer a un area (campo requerido).");
            return base.ValidateInfo(info);
		}

        /// <summary>
        /// Gives the base a fresh AlmacenInfo for it to fill.
        /// </summary>
        public override AlmacenInfo Create()
        {
            return new AlmacenInfo();
        }

		#endregion
    }
}
