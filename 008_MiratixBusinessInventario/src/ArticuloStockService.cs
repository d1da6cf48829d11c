/*
 * Provides the stock-article (SKU) catalog logic and its data access: lot and serial stock
 * queries, per-warehouse stock tables, photo links, standard-cost reads and updates, lookup by
 * code and keyword search. Most methods build a FunctionSQL, SentenceSQL or StoredProcedure on
 * this.Connection and this.Transaction, run it into a DataTable and, for typed results, map it
 * with DataTableUtils.ToList. Any exception is rethrown as a BusinessException with the original
 * as inner exception. The CatalogService overrides map columns and JSON keys onto
 * ArticuloStockInfo and add the type-specific parameters to SPUpdate before the base update runs.
 * The constructor sets the connection and transaction once, and every call on the instance uses
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Miratix.Kernel.Serialization;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Catalog service for ArticuloStockInfo, bound by the base constructor to schema Inventory and
    /// table ArticulosStock; besides the catalog overrides it exposes stock, photo and cost queries
    /// that share the instance's Connection and Transaction.
    /// </summary>
    public class ArticuloStockService : CatalogService<ArticuloStockInfo>
    {
        /// <summary>
        /// Regresa una lista de Existencias de un SKU/ArticuloStock en un determinado Almacen
        /// </summary>
        /// <param name="idArticuloStock">Id del ArticuloStock</param>
        /// <param name="idAlmacen">Id del Almacen</param>
        /// <returns></returns>
        public List<LoteInfo> ExistenciasPorLote(int idArticuloStock, int idAlmacen)
        {
            // Stays null only if an exception occurs, and then the method throws instead of
            // returning, so a caller always receives what ToList produced.
            List<LoteInfo> list = null;
            try
            {
                // The ORDER BY picks a sort key per row from MetodoValuacion: 'F' sorts by ID
                // ascending, 'L' by the negated ID so higher IDs come first, anything else by
                // Disponible ascending. For lots with IDs 3, 7 and 9, 'F' returns 3, 7, 9, while
                // 'L' sorts keys -9, -7, -3 and returns 9, 7, 3.
                SentenceSQL sentence = new SentenceSQL("select * from Inventory.fxExistenciasPorLote(@IdArticuloStock, @IdAlmacen) order by case when MetodoValuacion = 'F' then ID when MetodoValuacion = 'L' then -ID else Disponible end ", this.Connection, this.Transaction);
                sentence.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                sentence.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                DataTable table = sentence.GetTable();
                list = DataTableUtils.ToList<LoteInfo>(table);

            }
            catch (Exception ex)
            {
                // Wraps any database or mapping failure, keeping the original as inner exception
                // and putting the article id in the message.
                throw new BusinessException("Error cargar los lotes con existencia del artículo: " + idArticuloStock.ToString(), ex);
            }
            return list;
        }

        /// <summary>
        /// Regresa una lista de Existencias de un SKU/ArticuloStock en un determinado Almacen
        /// </summary>
        /// <param name="idArticuloStock">Id del ArticuloStock</param>
        /// <param name="idAlmacen">Id del Almacen</param>
        /// <returns></returns>
        public List<SerieInfo> ExistenciasPorSerie(int idArticuloStock, int idAlmacen)
        {
            List<SerieInfo> list = null;
            try
            {
                // Same idea as ExistenciasPorLote but keyed on Lote: 'F' ascending, 'L' descending
                // through -Lote. The CASE has no ELSE, so for any other MetodoValuacion the key is
                // NULL for every row and this clause puts no order among them.
                SentenceSQL sentence = new SentenceSQL("select * from Inventory.fxExistenciasPorSerie(@IdArticuloStock, @IdAlmacen) order by case when MetodoValuacion = 'F' then Lote when MetodoValuacion = 'L' then -Lote  end ", this.Connection, this.Transaction);
                sentence.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                sentence.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                DataTable table = sentence.GetTable();
                list = DataTableUtils.ToList<SerieInfo>(table);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la existencia de artículos controlados por número de serie", ex);
            }
            return list;
        }

        /// <summary>
        /// Looks up one serial number of an article in a warehouse and returns the first row mapped
        /// to SerieInfo, or null when the function returns no rows; any further rows are ignored.
        /// </summary>
        public SerieInfo GetSerieInfo(int idArticuloStock, int idAlmacen, string numeroSerie)
        {
            SerieInfo serie = null;
            try
            {
                FunctionSQL sentence = new FunctionSQL("Inventory", "fxArticuloStockSerie", this.Connection, this.Transaction);
                sentence.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                sentence.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                // The serial number travels as a string parameter and is never concatenated into
                // the SQL text.
                sentence.Parameters.Add("@NumeroSerie", DbType.String).Value = numeroSerie;
                DataTable table = sentence.GetTable();
                List<SerieInfo> list = DataTableUtils.ToList<SerieInfo>(table);
                if (list.Count > 0)
                {
                    serie = list[0];
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información del artículo con número de serie: " + numeroSerie, ex);
            }
            return serie;
        }

        /// <summary>
        /// Obtiene la existencia de un artículo stock en almacenes de una misma sucursal
        /// </summary>
        /// <param name="idArticuloStock"></param>
        /// <param name="idSucursal"></param>
        /// <returns></returns>
        public DataTable LoadExistencias(int idArticuloStock, int idSucursal)
        {
            // The table is created before the try so Fill writes into an existing, initially empty
            // table; on failure the method throws rather than returning it.
            DataTable table = new DataTable();
            try
            {

                // This query runs on the connection and the transaction, so it sees
                // uncommitted changes made in the caller's transaction.
                FunctionSQL function = new FunctionSQL("Inventory", "fxExistenciasAlmacenes", this.Connection, this.Transaction);
                function.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                function.Fill(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la existencia.", ex);
            }
            return table;
        }

        /// <summary>
        /// Returns the fxStockAlmacenesLST rows for the article and the given IdSucursal as a raw
        /// DataTable, without mapping to a typed list.
        /// </summary>
        public DataTable LoadStockInfo(int idArticuloStock, int idSucursal)
        {
            DataTable table = new DataTable();
            try
            {

                // This also runs within the transaction, as LoadExistencias does.
                FunctionSQL function = new FunctionSQL("Inventory", "fxStockAlmacenesLST", this.Connection, this.Transaction);
                function.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                function.Fill(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener datos del Stock.", ex);
            }
            return table;
        }

        /// <summary>
        /// Obtiene lista de artículos Stock de una clasificación
        /// </summary>
        /// <param name="idClasificacion"></param>
        /// <returns></returns>
        public DataTable LoadListByClasificacion(int idClasificacion)
        {
            DataTable table = new DataTable();
            try
            {
                // Raw DataTable from fxArticulosStockCBO for one classification; callers read its
                // columns by name.
                FunctionSQL function = new FunctionSQL("Inventory", "fxArticulosStockCBO", this.Connection, this.Transaction);
                function.Parameters.Add("@IdClasificacion", DbType.Int32).Value = idClasificacion;
                function.Fill(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el listado de artículos.", ex);
            }
            return table;
        }

        /// <summary>
        /// Loads the photo rows linked to an article, mapped to ArticuloFotografia;
        /// AgregarFotografia and EliminarFotografia write and remove those links.
        /// </summary>
        public List<ArticuloFotografia> CargarFotografias(int idArticuloStock)
        {
            List<ArticuloFotografia> list = null;
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxArticulosStockFotografias", this.Connection, this.Transaction);
                function.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                DataTable table = new DataTable();
                function.Fill(table);
                list = DataTableUtils.ToList<ArticuloFotografia>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las fotografías del Artículo.", ex);
            }
            return list;
        }

        /// <summary>
        /// Regresa una lista de costos estandar por articulo stock de una sucursal
        /// </summary>
        /// <param name="idSucursal"></param>
        /// <returns></returns>
        public List<ArticuloCostoEstandar> CostoEstandarList(int idSucursal)
        {
            List<ArticuloCostoEstandar> list = null;
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxArticulosCostoEstandar", this.Connection, this.Transaction);
                // These two parameters are added without a DbType, so the type comes from the
                // assigned value; the session user's identity is sent along with the branch.
                function.Parameters.Add("@IdSucursal").Value = idSucursal;
                function.Parameters.Add("@IdUsuario").Value = this.Session.User.Identity;
                DataTable table = new DataTable();
                function.Fill(table);
                list = DataTableUtils.ToList<ArticuloCostoEstandar>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar listado de costos estandar", ex);
            }
            return list;
        }


        /// <summary>
        /// Writes back only items whose State equals exactly "MODIFIED" (case-sensitive
        /// comparison); every other item is skipped.
        /// </summary>
        public void UpdateCostoEstandar(List<ArticuloCostoEstandar> articulosCostoEstandar)
        {
            try
            {
                // One ArticulosCostoEstandarUPD call per modified item, in list order, all on the
                // same connection and transaction. If one call fails, the loop stops and later
                // items are not sent, while calls already executed remain in this.Transaction, so
                // whether they persist depends on how the caller ends it. A null list also fails
                // here and surfaces as the same BusinessException.
                articulosCostoEstandar.FindAll(i => i.State == "MODIFIED").ForEach(i =>
                {
                    StoredProcedure spArtCostoEstandar = new StoredProcedure("Inventory", "ArticulosCostoEstandarUPD", this.Connection, this.Transaction);
                    spArtCostoEstandar.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = i.IdArticuloStock;
                    spArtCostoEstandar.Parameters.Add("@CostoEstandar", DbType.Decimal).Value = i.CostoEstandar;
                    // The user id comes from the session, not from the item, so every updated row
                    // is stamped with the caller's user.
                    spArtCostoEstandar.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
                    spArtCostoEstandar.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el costos estandar", ex);
            }
        }

        /// <summary>
        /// Crea y llena la información de una Fotografía desde el JSON
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public FotografiaArticuloStock CrearFotografia(string json)
        {
            FotografiaArticuloStock fotografiaArticulo = new FotografiaArticuloStock();
            try
            {
                // Deserializes the whole JSON into the typed object, with a
                // JavascriptDateConverter built from the session id for date values. Fecha is then
                // overwritten with DateTime.Today, so any date in the JSON is discarded and the
                // stored time is midnight.
                fotografiaArticulo = JsonConvert.DeserializeObject<FotografiaArticuloStock>(json, new JavascriptDateConverter(this.SessionID));
                fotografiaArticulo.Fecha = DateTime.Today;

                // The JSON is parsed a second time as a JObject so the raw "Archivo" token can be
                // handed to FileService.Create as text. If that key is missing, data["Archivo"] is
                // null and ToString throws, which surfaces as the BusinessException below.
                JObject data = JObject.Parse(json);

                FileService fileService = new FileService(this.SessionID, this.Connection, this.Transaction);
                fotografiaArticulo._Archivo = fileService.Create(data["Archivo"].ToString());
                fotografiaArticulo.Archivo.Owner = "Inventory-ArticulosStock";

            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al crear la fotografía de ArticuloStock desde JSON", ex);
            }

            return fotografiaArticulo;
        }

        /// <summary>
        /// Saves the photo's file first and inserts the link row afterwards, because the insert
        /// needs the ID of the saved file; both steps share the instance's connection and
        /// transaction.
        /// </summary>
        public void AgregarFotografia(int idArticuloStock, ArticuloFotografia foto)
        {
            try
            {
                FileService fileService = new FileService(this.SessionID, this.Connection, this.Transaction);
                foto.Archivo.Owner = "inventario-articulosStock";
                // foto.Archivo is replaced by Save's return value, so the caller's object ends up
                // holding the saved file, and that object's ID is what gets linked below.
                foto.Archivo = fileService.Save(foto.Archivo);

                StoredProcedure sp = new StoredProcedure("Inventory", "ArticuloStockFotografiaINS", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdArchivo", DbType.Guid).Value = foto.Archivo.ID;
                sp.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                sp.Parameters.Add("@Fecha", DbType.DateTime).Value = foto.Fecha;
                sp.Parameters.Add("@Descripcion", DbType.String).Value = foto.Descripcion;
                // Audit columns: the workstation and the user id both come from the current
                // session.
                sp.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                sp.Execute();
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al guardar la fotografía", ex);
            }
        }

        /// <summary>
        /// Deletes the link row before deleting the file, both on the same connection and
        /// transaction; if the file delete fails after the link is gone, the caller's transaction
        /// decides whether the link deletion is kept.
        /// </summary>
        public void EliminarFotografia(int idArticuloStock, Guid idArchivo)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "ArticuloStockFotografiaDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticuloStock;
                sp.Parameters.Add("@IdArchivo", DbType.Guid).Value = idArchivo;
                sp.Execute();
                
                FileService fileService = new FileService(this.SessionID, this.Connection, this.Transaction);
                fileService.Delete(idArchivo);
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al eliminar la fotografía del Artículo.", ex);
            }
        }

        public List<FotografiaArticuloStock> LoadFotografias(int idArticuloStock)
        {
            return null;
        }

        /// <summary>
        /// Finds one article by code within the company that owns the given branch. It returns a
        /// StockItem even when nothing matches; in that case it is a new instance with default
        /// values rather than null.
        /// </summary>
        public StockItem GetArticuloStock(int idSucursal, string codigo)
        {
            DataTable table = new DataTable();
            StockItem stock = new StockItem();
            try
            {
                // The company is resolved by a subquery on Sucursales from @IdSucursal. @Codigo is
                // used as a LIKE pattern, so a % or _ in the code acts as a wildcard and several
                // articles can match. ISNULL turns a NULL code into the empty pattern, which
                // matches only empty codes.
                SentenceSQL sentence = new SentenceSQL("SELECT AX.IdArticuloStock, AX.Codigo, AX.Nombre, UM.Nombre AS UnidadMedida FROM Inventory.ArticulosStock AX JOIN Inventory.UnidadesMedida UM ON UM.IdUnidadMedida = AX.IdUnidadMedida WHERE AX.Codigo LIKE ISNULL(@Codigo,'') AND AX.IdEmpresa = (SELECT IdEmpresa FROM Sucursales WHERE IdSucursal = @IdSucursal)", this.Connection, this.Transaction);
                sentence.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                sentence.Parameters.Add("@Codigo", DbType.String).Value = codigo;
                sentence.Execute();
                sentence.Fill(table);

                DataView view = new DataView(table);
                // Only the first row is used; with several matches the row taken is whichever
                // comes first, since the query has no ORDER BY.
                if (view.Count > 0)
                {
                    DataRowView row = view[0];
                    // IdArticuloStock goes through Convert.ToInt32 and the other three columns
                    // through ToString, all read by column name.
                    stock.ID = Convert.ToInt32(row["IdArticuloStock"]);
                    stock.Codigo = row["Codigo"].ToString();
                    stock.Nombre = row["Nombre"].ToString();
                    stock.UnidadMedida = row["UnidadMedida"].ToString();
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener información del artículo.", ex);
            }
            return stock;
        }

        /// <summary>
        /// Regresa los resultados de Articulos Stock de acuerdo a criterio de Busqueda 
        /// </summary>
        /// <param name="idUsuario"></param>
        /// <param name="keyWord"></param>
        /// <param name="idBranch"></param>
        /// <returns></returns>
        public List<ArticuloStockItem> BuscarArticuloStock(int idUsuario, string keyWord, int idBranch)
        {
            List<ArticuloStockItem> list = null;
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxArticulosStockSearch", this.Connection, this.Transaction);
                // A null keyword becomes the empty string so the search function receives a string
                // value rather than NULL.
                if (keyWord == null) keyWord = "";                
                function.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                function.Parameters.Add("@Keyword", DbType.String).Value = keyWord;
                function.Parameters.Add("@IdUsuario", DbType.String).Value = idUsuario;
                DataTable table = new DataTable();
                table = function.GetTable();
                list = DataTableUtils.ToList<ArticuloStockItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar Tipos de Descuentos", ex);
            }
            return list;
        }

        /// <summary>
        /// Creates a new instance 
        /// </summary>        
        /// <param name="sessionID">Identifier of the session</param>        
        /// <param name="connection">DB Connection</param>
        /// <param name="transaction">Active transaction</param>
        public ArticuloStockService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Inventory", "ArticulosStock", sessionID)
        {
            // Connection and transaction are stored once here and reused by every query and stored
            // procedure the instance builds.
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// The shorter overloads chain down to the full constructor, passing null for the
        /// transaction, and in the session-only form also for the connection.
        /// </summary>
        public ArticuloStockService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public ArticuloStockService(Guid sessionID) : this(sessionID, null) { }
        internal ArticuloStockService() : this(Guid.Empty) { }

        #region CatalogService overrides

        /// <summary>
        /// Completes the current instance with type-specific information
        /// </summary>
        /// <param name="IdArticuloStock">Identifier of the item</param>
        /// <param name="articulo">Instance to be completed</param>
        /// <param name="checkStatus">True for checking the status of the information</param> 
        public override void GetDetail(int IdArticuloStock, ArticuloStockInfo articulo, bool checkStatus)
        {
            // The unit-of-measure service is created on the same connection and transaction so the
            // nested detail load below shares them.
            UnidadMedidaService unidadMedidaService = new UnidadMedidaService(this.Session.SessionID, this.Connection, this.Transaction);

            // The base call runs first, and every field below is read from this.ItemInfo after it.
            // Direct casts such as (string), (int) and (decimal) throw InvalidCastException if the
            // column holds DBNull, while Nombre goes through ToString and becomes an empty string
            // instead.
            base.GetDetail(IdArticuloStock, articulo, checkStatus);
            articulo.Nombre = this.ItemInfo["Nombre"].ToString();
            articulo.Descripcion = (string)this.ItemInfo["Descripcion"];
            articulo.IdUnidadMedida = (int)this.ItemInfo["IdUnidadMedida"];
            articulo.IdCategoriaFiscal = (int)this.ItemInfo["IdCategoriaFiscal"];
            // Fills the UnidadMedida object already on articulo in place, passing false for
            // checkStatus regardless of the caller's value.
            unidadMedidaService.GetDetail(articulo.IdUnidadMedida, articulo.UnidadMedida, false);
            articulo.StockMax = (decimal)this.ItemInfo["StockMax"];
            articulo.StockMin = (decimal)this.ItemInfo["StockMin"];
            articulo.PuntoReorden = (decimal)this.ItemInfo["PuntoReorden"];
            articulo.Orden = (int)this.ItemInfo["Orden"];
            articulo.GTIN = (string)this.ItemInfo["GTIN"];
            articulo.ManejaSeries = (bool)this.ItemInfo["ManejaSeries"];
            articulo.ManejaCaducidad = (bool)this.ItemInfo["ManejaCaducidad"];
            articulo.MetodoValuacion = (string)this.ItemInfo["MetodoValuacion"];
            articulo.ManejaLotes = (bool)this.ItemInfo["ManejaLotes"];
            articulo.Origen = (string)this.ItemInfo["Origen"];
            articulo.IdCuenta = (int)this.ItemInfo["IdCuenta"];

            CategoriaArticulosService categoriaFiscalService = new CategoriaArticulosService(this.SessionID, this.Connection, this.Transaction);
            // The fiscal category is loaded, from the service's cache, only when IdCategoriaFiscal
            // is positive; with 0 or less CategoriaFiscal keeps whatever it held.
            if(articulo.IdCategoriaFiscal > 0) articulo.CategoriaFiscal = categoriaFiscalService.GetDetailFromCache(articulo.IdCategoriaFiscal);

        }

        /// <summary>
        /// Updates the information of an item
        /// </summary>        
        /// <param name="articulo">Instance with info to update</param>
        public override ArticuloStockInfo Update(ArticuloStockInfo articulo)
        {
            // Articles with serial control are forced to unit of measure 1 before the parameters
            // are built, and this also changes the caller's object.
            if (articulo.ManejaSeries == true) articulo.IdUnidadMedida = 1;
            // Adds the type-specific parameters to SPUpdate; base.Update is called last, once all
            // of them are in place. The boolean flags are sent with DbType.Byte.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = articulo.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = articulo.Descripcion;
            SPUpdate.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = articulo.IdUnidadMedida;
            SPUpdate.Parameters.Add("@IdCategoriaFiscal", DbType.Int32).Value = articulo.IdCategoriaFiscal;
            SPUpdate.Parameters.Add("@StockMax", DbType.Decimal).Value = articulo.StockMax;
            SPUpdate.Parameters.Add("@StockMin", DbType.Decimal).Value = articulo.StockMin;
            SPUpdate.Parameters.Add("@PuntoReorden", DbType.Decimal).Value = articulo.PuntoReorden;
            SPUpdate.Parameters.Add("@UltimoCosto", DbType.Decimal).Value = articulo.UltimoCosto;
            SPUpdate.Parameters.Add("@CostoPromedio", DbType.Decimal).Value = articulo.CostoPromedio;
            SPUpdate.Parameters.Add("@Orden", DbType.Int32).Value = articulo.Orden;
            SPUpdate.Parameters.Add("@GTIN", DbType.String).Value = articulo.GTIN;
            SPUpdate.Parameters.Add("@ManejaSeries", DbType.Byte).Value = articulo.ManejaSeries;
            SPUpdate.Parameters.Add("@ManejaCaducidad", DbType.Byte).Value = articulo.ManejaCaducidad;
            SPUpdate.Parameters.Add("@MetodoValuacion", DbType.String).Value = articulo.MetodoValuacion;
            SPUpdate.Parameters.Add("@ManejaLotes", DbType.Byte).Value = articulo.ManejaLotes;
            SPUpdate.Parameters.Add("@Origen", DbType.String).Value = articulo.Origen;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = articulo.IdCuenta;

            return base.Update(articulo);
        }
        /// <summary>
        /// Validates the information of an especific instance 
        /// </summary>        
        /// <param name="info">Instance to be validated</param>
        protected override bool ValidateInfo(ArticuloStockInfo info)
        {
            // Compares with string.Empty only, so a null name does not trigger this error.
            if (info.Nombre == string.Empty)
                throw new BusinessException("El nombre del Artículo es un campo requerido.");

            if (info.IdUnidadMedida == 0)
                throw new BusinessException("Debe tener una unidad de medida definida (campo requerido).");

            // The duplicate-code check only rejects new items (Identity 0); an existing item is
            // not rejected by it. Exists is evaluated first, so the lookup runs for updates too.
            if (this.Exists(info.IdBranch, info.Code) && info.Identity == 0)
                throw new BusinessException("El código del Artículo ya existe");

            // Base validation runs only after these checks pass.
            return base.ValidateInfo(info);
        }
        /// <summary>
        /// Creates an instance of ArticuloStockInfo 
        /// </summary>
        public override ArticuloStockInfo Create()
        {
            return new ArticuloStockInfo();
        }

        public override ArticuloStockInfo Create(string json)
        {
            // Builds the common fields with base.Create, then parses the same JSON again as a
            // JObject for the article fields. There is no try/catch here, so conversion errors
            // reach the caller unwrapped.
            ArticuloStockInfo info = base.Create(json);
            JObject data = JObject.Parse(json);
            
            // Nombre and Descripcion use ToString, so a missing key throws NullReferenceException.
            // The (string) casts yield null for a missing key, while the (int), (decimal) and
            // (bool) casts throw for a missing or null value.
            info.Nombre = data["Nombre"].ToString();
            info.Descripcion = data["Descripcion"].ToString();
            info.IdUnidadMedida = (int)data["IdUnidadMedida"];
            info.IdCategoriaFiscal = (int)data["IdCategoriaFiscal"];
            info.StockMax = (decimal)data["StockMax"];
            info.StockMin = (decimal)data["StockMin"];
            info.PuntoReorden = (decimal)data["PuntoReorden"];
            info.Orden = (int)data["Orden"];
            info.GTIN = (string)data["GTIN"];
            info.ManejaSeries = (bool)data["ManejaSeries"];
            info.ManejaCaducidad = (bool)data["ManejaCaducidad"];
            info.MetodoValuacion = (string)data["MetodoValuacion"];
            info.ManejaLotes = (bool)data["ManejaLotes"];
            info.Origen = (string)data["Origen"];
            info.IdCuenta = (int)data["IdCuenta"];

            return info;
        }

        #endregion CatalogService overrides
    }
}
