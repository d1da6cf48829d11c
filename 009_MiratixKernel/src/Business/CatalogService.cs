/*
 * Generic base service for catalog entities stored in one schema table; derived services supply
 * Create() and may override ValidateInfo and MapData. Database objects are found by naming
 * convention from schema and table: {Table}UPD, {Table}DEL and {Table}Status procedures, and
 * fx{Table}SEL, fx{Table}ID, fx{Table}Exists, fx{Table}LST and fx{Table}Search functions. Every
 * command runs on the caller-supplied Connection and Transaction, which must be open before data
 * is loaded. GetDetail fills the standard fields, copies the raw row into ItemInfo for MapData,
 * then loads classifications and parameters when the entity implements IClasificable or
 * IParametrizable. Writes run the company's custom hooks before and after, clear the per-item
 * cache and the list-search cache, and Update can log the stored result as JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel.Custom;
using Miratix.Kernel.General;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using Miratix.Kernel.Tracing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Kernel.Business
{

    public abstract class CatalogService<catalog> : ICatalogService<catalog>, IService, ISearchableService where catalog : CatalogInfo
    {
        /// <summary>
        /// Schema and table name of the catalog; every procedure, function, cache key and entity
        /// name below is built from these two values.
        /// </summary>
        protected string _CatalogSchema;
        protected string _CatalogTable;
        private Guid _SessionID;
        private SessionInfo _Session;
        /// <summary>
        /// Raw column values of the last loaded row, keyed by column name. GetDetail and
        /// GetDetailFromRow clear and refill it, so it reflects only the most recent load on this
        /// instance.
        /// </summary>
        protected SortedList ItemInfo;
        /// <summary>
        /// Reused by every Update call. Its Parameters must be cleared after each use, which Update
        /// does in its finally block.
        /// </summary>
        protected StoredProcedure SPUpdate;
        /// <summary>
        /// Reused by every GetDetail call, which clears its parameters before adding new ones.
        /// </summary>
        protected FunctionSQL FXSelect;

        /// <summary>
        /// Derived services return a new empty entity. It is used as the load target and as the
        /// result of Update.
        /// </summary>
        public abstract catalog Create();

        protected internal Guid SessionID
        {
            set
            {
                _SessionID = value;
                // An empty id leaves the previous session in place, which is null right after
                // construction, so Session can be null. GetDetail allows for that, while Update,
                // ChangeStatus and Clone read Session.User directly.
                if (_SessionID != Guid.Empty)
                    _Session = Server.Sessions[_SessionID];
            }
            get
            {
                return _SessionID;
            }
        }

        /// <summary>
        /// Caller-owned connection and transaction, passed to every command and to each helper
        /// service this class creates. No method here opens or closes them.
        /// </summary>
        public IDbConnection Connection { get; set; }
        public IDbTransaction Transaction { get; set; }

        public SessionInfo Session
        {
            get { return _Session; }
        }

        protected string CacheKeyRoot { get; private set; }
        protected string EntityName { get; private set; }

        /// <summary>
        /// Esquema (módulo) del catálogo
        /// </summary>
        protected string ModuleName { get { return _CatalogSchema; } }


        public CatalogService(string schema, string catalogTable, Guid sessionID)
        {
            _CatalogSchema = schema;
            _CatalogTable = catalogTable;            
            this.SessionID = sessionID;
            ItemInfo = new SortedList();
            // Example: schema Inv and table Item give cache root Inv_Item_ and entity name
            // Inv.Item, and item 42 is cached under Inv_Item_42.
            this.CacheKeyRoot = _CatalogSchema + "_" + _CatalogTable + "_";
            this.EntityName = _CatalogSchema + "." + _CatalogTable;
            // The two reusable commands exist only when data services were configured before
            // construction. Update and GetDetail depend on them.
            if (DataServices.Configured)
            {
                FXSelect = new FunctionSQL();
                SPUpdate = new StoredProcedure();
            }
        }

        /// <summary>
        /// Obtiene las acciones personalizadas para la empresa
        /// </summary>
        ICustomCatalogActions<catalog> GetCustomActions(int idEmpresa)
        {
            // Loads the company's hook class by reflection, using the assembly and class names in
            // its catalog options. Any failure is logged and yields null, so callers simply run
            // without hooks. Failures include an entity that GetOptions reports as unregistered
            // and a class that does not implement the interface. A class that is not found also
            // yields null.
            ICustomCatalogActions<catalog> actions = null;
            try
            {
                CatalogOptions customActions = GetOptions(idEmpresa);
                // Both names must be non-blank; otherwise no hooks are loaded.
                if (customActions.Ensamblado.Trim() != string.Empty && customActions.ClaseAcciones.Trim() != string.Empty)
                {
                    System.Reflection.Assembly loadedFile = System.Reflection.Assembly.Load(customActions.Ensamblado);
                    actions = (ICustomCatalogActions<catalog>)loadedFile.CreateInstance(customActions.ClaseAcciones, false);
                }
            }
            catch (Exception ex)
            {
                EventLog.LogException(ex);
            }
            return actions;
        }

        void LogUpdate(catalog info)
        {
            try
            {
                // Records the entity name, the updating user and the item's full JSON through
                // dbo.CatalogosLogINS inside the same transaction. Any failure is rethrown, so a
                // logging error fails the whole Update.
                string jsonData = info.GetJSON();
                StoredProcedure SPLogUpdate = new StoredProcedure("dbo", "CatalogosLogINS", this.Connection, this.Transaction);
                SPLogUpdate.Parameters.Add("@Entidad", DbType.String).Value = this.EntityName;
                SPLogUpdate.Parameters.Add("@IdUsuario", DbType.Int32).Value = info.UserUpdate;
                SPLogUpdate.Parameters.Add("@Datos", DbType.String).Value = jsonData;
                SPLogUpdate.Execute();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear el registro en el log de cambios", ex);
            }
        }

        protected virtual bool ValidateInfo(catalog info)
        {
            return true;
        }

        /// <summary>
        /// Resolves a code within a branch through fx{Table}ID. The scalar is cast straight to int,
        /// so the function has to return an integer.
        /// </summary>
        protected virtual int CodeToID(string code, int idBranch)
        {
            FunctionSQL FXCodeToID;
            FXCodeToID = new FunctionSQL(_CatalogSchema, "fx" + _CatalogTable + "ID", Connection, Transaction);
            FXCodeToID.Parameters.Add("@Codigo", DbType.String).Value = code;
            FXCodeToID.Parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            return (int)FXCodeToID.GetScalar();
        }

        public CatalogOptions GetOptions(int idEmpresa)
        {
            // Options are looked up by company and entity name. A null result means the entity is
            // not registered and throws instead, so callers can use the return value without a
            // null check.
            CustomCatalogService customService = new CustomCatalogService(this.SessionID, this.Connection, this.Transaction);
            CatalogOptions retValue = customService.GetOptions(idEmpresa, this.EntityName);
            if (retValue == null)
                throw new Exception("Entidad no registrada en sistema: " + this.EntityName);
            return retValue;
        }

        public virtual catalog Create(string json)
        {
            try
            {
                // Deserializes the subclass fields, then copies the standard catalog fields from
                // the parsed JSON by exact property name. A missing or null key makes the cast or
                // ToString fail, and every failure is wrapped in a BusinessException.
                catalog retValue = JsonConvert.DeserializeObject<catalog>(json);
                JObject jItem = JObject.Parse(json);
                retValue.Identity = (int)jItem["Identity"];
                retValue.Code = jItem["Code"].ToString();
                retValue.LastUpdate = (DateTime)jItem["LastUpdate"];
                retValue.CreateDate = (DateTime)jItem["CreateDate"];
                retValue.PCUpdate = jItem["PCUpdate"].ToString();
                retValue.ActivateDate = (DateTime)jItem["ActivateDate"];
                retValue.DeactivateDate = (DateTime)jItem["DeactivateDate"];
                retValue.UserCreate = (int)jItem["UserCreate"];
                retValue.UserUpdate = (int)jItem["UserUpdate"];
                retValue.Active = (bool)jItem["Active"];
                return retValue;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear objeto JSON.", ex);
            }
        }

        public virtual catalog Update(catalog info)
        {
            ValidateInfo(info);

            // Hooks and options are resolved from the incoming item's company before anything is
            // written.
            ICustomCatalogActions<catalog> actions = GetCustomActions(info.IdCompany);

            if (actions != null)
                actions.Updating(this.SessionID, this.Connection, this.Transaction, info, this);

            CatalogOptions customActions = GetOptions(info.IdCompany);

            // Only the standard columns are passed to {Table}UPD. The user and workstation come
            // from the session, not from info.
            SPUpdate.Name = _CatalogTable + "UPD";
            SPUpdate.Schema = _CatalogSchema;
            // @Id is InputOutput so the procedure can return the identity of the stored row, which
            // is read through pId after Execute.
            SPUpdate.Parameters.Add("@Id", DbType.Int32, ParameterDirection.InputOutput).Value = info.Identity;
            IDataParameter pId = SPUpdate.Parameters["@Id"];
            SPUpdate.Parameters.Add("@Codigo", DbType.String).Value = info.Code;
            SPUpdate.Parameters.Add("@IdEmpresa", DbType.Int32).Value = info.IdCompany;
            SPUpdate.Parameters.Add("@IdSucursal", DbType.Int32).Value = info.IdBranch;
            SPUpdate.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
            SPUpdate.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;

            SPUpdate.Connection = Connection;
            SPUpdate.Transaction = Transaction;
            try
            {
                SPUpdate.Execute();
                // The result is a fresh entity that holds only the returned id until GetDetail
                // reloads it. The caller therefore gets the stored row, not the object it passed
                // in.
                catalog retValue = this.Create();
                retValue.Identity = (int)pId.Value;

                // Classification and parameter values are saved against the returned id under this
                // entity name, in the same transaction.
                if (info is IClasificable)
                {
                    IClasificable infoClasificable = (IClasificable)info;
                    GrupoClasificacionesService ClassificationsService = new GrupoClasificacionesService(this.SessionID, this.Connection, this.Transaction);
                    ClassificationsService.SaveValores(this.EntityName, retValue.Identity, infoClasificable.Clasificaciones);
                }

                if (info is IParametrizable)
                {
                    IParametrizable infoParametrizable = (IParametrizable)info;
                    ParametroService ParametrosService = new ParametroService(this.SessionID, this.Connection, this.Transaction);
                    ParametrosService.SaveValores(this.EntityName, retValue.Identity, infoParametrizable.Parametros);
                }
                // Removes the stale cached copy and the list-search cache for branch 0 before the
                // reload.
                ClearCache(retValue.Identity);
                // Parameters are cleared because SPUpdate is reused. If an exception is thrown
                // before this line, they are cleared in the finally below.
                SPUpdate.Parameters.Clear();
                // Reloaded without the active check, so saving an inactive item still succeeds.
                GetDetail(retValue.Identity, retValue, false);
                if(actions != null)
                    actions.Updated(this.SessionID, this.Connection, this.Transaction, retValue, this);
                // Logging happens after the reload, so the JSON holds the stored values and the
                // stored UserUpdate.
                if (customActions != null && customActions.LogCambios)
                    LogUpdate(retValue);

                return retValue;
            }
            catch (UniqueKeyException ex)
            {
                // Key violations become user-facing messages. CustomErrorException keeps its own
                // message, and anything else gets a generic one, including hook and log failures.
                throw new BusinessException("Ya existe un elemento con el mismo código.", ex);
            }
            catch (ForeignKeyException ex)
            {
                throw new BusinessException("Uno o mas de los datos contienen un valor inválido", ex);
            }
            catch (CustomErrorException ex)
            {
                throw new BusinessException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la información del elemento.", ex);
            }
            finally
            {
                SPUpdate.Parameters.Clear();
            }
        }

        public virtual void GetDetail(int itemID, catalog info, bool checkStatus)
        {

            // Calls fx{Table}SEL with the id and the current user id, or with 0 when there is no
            // session.
            FXSelect.Schema = _CatalogSchema;
            FXSelect.Name = "fx" + _CatalogTable + "SEL";
            FXSelect.Parameters.Clear();
            FXSelect.Parameters.Add("@Id", DbType.Int32).Value = itemID;
            FXSelect.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session != null ? this.Session.User.Identity : 0;
            FXSelect.CommandTimeOut = 600000;

            // This check sits before the try, so its exception reaches the caller unwrapped. The
            // connection must already be open.
            if (this.Connection.State == ConnectionState.Closed)
                throw new BusinessException("La conexión a la base de datos no ha sido abierta o ya se cerró.");

            FXSelect.Connection = this.Connection;
            FXSelect.Transaction = this.Transaction;

            DataRow row = null;
            
            try
            {
                DataTable dtItem = FXSelect.GetTable();
                // ItemInfo is cleared before the row check, so it is empty after a not-found
                // error.
                ItemInfo.Clear();

                // Only the first row is used. Column 0 must hold the id, and the standard columns
                // must carry these exact names.
                if (dtItem.Rows.Count > 0)
                {
                    row = dtItem.Rows[0];

                    info.Identity = (int)row[0];
                    info.Code = row["Codigo"].ToString();
                    info.IdBranch = (int)row["IdSucursal"];
                    info.IdCompany = (int)row["IdEmpresa"];
                    info.Active = (bool)row["Activo"];
                    info.LastUpdate = (DateTime)row["LastUpdate"];
                    info.CreateDate = (DateTime)row["CreateDate"];
                    info.PCUpdate = row["PCUpdate"].ToString();
                    info.UserCreate = (int)row["UserCreate"];
                    info.UserUpdate = (int)row["UserUpdate"];
                    info.ActivateDate = (DateTime)row["ActivateDate"];
                    // A NULL DeactivateDate is replaced by a fixed placeholder date, so the
                    // property always holds a value.
                    if (row["DeactivateDate"] != DBNull.Value)
                        info.DeactivateDate = (DateTime)row["DeactivateDate"];
                    else
                        info.DeactivateDate = new DateTime(1960, 1, 1);

                    // An inactive item is rejected only when checkStatus is true. At that point
                    // info already holds the standard fields but ItemInfo is still empty. This
                    // error and the not-found error are caught below and wrapped again with the
                    // item id.
                    if (!info.Active & checkStatus)
                        throw new BusinessException("El elemento (" + itemID.ToString() + ") está desactivado. (" + this._CatalogTable + ")");


                    // DataTable column names are unique, so Add never meets a duplicate key here.
                    int cols = dtItem.Columns.Count;
                    for (int x = 0; x < cols; x++)
                    {
                        DataColumn col = dtItem.Columns[x];
                        ItemInfo.Add(col.ColumnName, row[x]);
                    }

                }
                else
                    throw new BusinessException("No se encontró el elemento con ID especificado (" + itemID.ToString() + ")");
            }
            catch (IndexOutOfRangeException ex)
            {
                // An IndexOutOfRangeException from reading the row is reported as missing standard
                // fields.
                throw new BusinessException("La información cargada no contiene todos los campos estándar del catálogo (" + this._CatalogTable + ")", ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar información del elemento " + itemID.ToString() + " (" + this._CatalogTable + ").", ex);
            }

            try
            {
                // MapData runs only after ItemInfo is filled, so overrides can read any extra
                // column by name.
                MapData(info);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al mapear información", ex);
            }


            // Classifications and parameters are loaded by the stored identity, each with its own
            // error message.
            if (info is IClasificable)
            {
                try
                {
                    IClasificable infoClasificable = (IClasificable)info;
                    infoClasificable.Clasificaciones = LoadClassifications(info.Identity);
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al cargar las clasificaciones", ex);
                }
            }


            if (info is IParametrizable)
            {
                try
                {
                    IParametrizable infoParametrizable = (IParametrizable)info;
                    infoParametrizable.Parametros = LoadParametrosValores(info.Identity);
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al cargar los parámetros", ex);
                }
            }


        }

        public virtual void GetDetail(int idBranch, string code, catalog info, bool checkStatus)
        {
            // Resolves the code to an id within the branch, then follows the id-based path.
            int itemID = CodeToID(code, idBranch);
            GetDetail(itemID, info, checkStatus);
        }

        /// <summary>
        /// Sin revisar el estatus, como las cargas internas de registros relacionados.
        /// </summary>
        public void GetDetail(int itemID, catalog info)
        {
            GetDetail(itemID, info, false);
        }

        public void GetDetail(int idBranch, string code, catalog info)
        {
            GetDetail(idBranch, code, info, false);
        }

        protected virtual void GetDetailFromRow(DataRow row, catalog info)
        {
            try
            {
                // Rows in the Added state are not stored yet, so their identity is 0 whatever
                // column 0 holds.
                if (row.RowState == DataRowState.Added)
                    info.Identity = 0;
                else
                    info.Identity = (int)row[0];

                info.Code = row["Codigo"].ToString();
                info.IdBranch = (int)row["IdSucursal"];
                info.IdCompany = (int)row["IdEmpresa"];
                info.Active = (bool)row["Activo"];
                info.LastUpdate = (DateTime)row["LastUpdate"];
                info.CreateDate = (DateTime)row["CreateDate"];
                info.PCUpdate = row["PCUpdate"].ToString();
                info.UserCreate = (int)row["UserCreate"];
                info.UserUpdate = (int)row["UserUpdate"];
                info.ActivateDate = (DateTime)row["ActivateDate"];
                if (row["DeactivateDate"] != DBNull.Value)
                    info.DeactivateDate = (DateTime)row["DeactivateDate"];
                else
                    info.DeactivateDate = new DateTime(1960, 1, 1);

                // Unlike GetDetail, this has no active check. MapData runs inside the same try, so
                // its errors get the generic message.
                ItemInfo.Clear();
                int cols = row.Table.Columns.Count;
                for (int x = 0; x < cols; x++)
                {
                    ItemInfo.Add(row.Table.Columns[x].ColumnName, row[x]);
                }
                MapData(info);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener información del elemento especificado.", ex);
            }

            if (info is IClasificable)
            {
                try
                {
                    IClasificable infoClasificable = (IClasificable)info;
                    infoClasificable.Clasificaciones = LoadClassifications(info.Identity);
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al cargar las clasificaciones", ex);
                }
            }

            if (info is IParametrizable)
            {
                try
                {
                    IParametrizable infoParametrizable = (IParametrizable)info;
                    infoParametrizable.Parametros = LoadParametrosValores(info.Identity);
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al cargar los parámetros", ex);
                }
            }

        }

        /// <summary>
        /// Override to copy entity-specific columns from ItemInfo into Info; the base version does
        /// nothing.
        /// </summary>
        protected virtual void MapData(catalog Info)
        {
        }

        public virtual catalog GetDetailFromCache(int itemID)
        {
            // The key is the cache root plus the id, e.g. Inv_Item_42. On a miss the item is
            // loaded without the active check and cached for one day; on a hit the cached object
            // is returned. A new entity is created even on a hit and then discarded.
            string key = this.CacheKeyRoot + itemID.ToString();
            catalog retValue = this.Create();
            try
            {
                if (Server.Cache.Contains(key))
                    retValue = (catalog)Server.Cache[key];
                else
                {
                    GetDetail(itemID, retValue, false);
                    Server.Cache.Add(key, retValue, TimeSpan.FromDays(1));
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar información del caché del elmento (" + itemID.ToString() + ")", ex);
            }
            return retValue;
        }


        public virtual void Delete(int itemID)
        {
            StoredProcedure SPDelete;
            // The command is built before the try, so errors while creating it are not wrapped.
            SPDelete = new StoredProcedure(_CatalogSchema, _CatalogTable + "DEL", Connection, Transaction);
            SPDelete.Parameters.Add("@Id", DbType.Int32).Value = itemID;
            try
            {
                // The current item supplies the company for the hook lookup, and its runtime type
                // decides which dependent values are deleted. Loading it also makes the method
                // fail early for an unknown id.
                catalog current = GetDetailFromCache(itemID);
                ICustomCatalogActions<catalog> actions = GetCustomActions(current.IdCompany);

                if (actions != null)
                    actions.Deleting(this.SessionID, this.Connection, this.Transaction, itemID, this);

                // The order is: Deleting hook, catalog row, classification and parameter values,
                // Deleted hook, cache. A foreign key error from any step is reported as the item
                // still being referenced.
                SPDelete.Execute();

                if (current is IClasificable)
                {
                    StoredProcedure SPDeleteClass = new StoredProcedure("dbo", "ClasificacionesValoresDEL", this.Connection, this.Transaction);
                    SPDeleteClass.Parameters.Add("@Entidad", DbType.String).Value = this.EntityName;
                    SPDeleteClass.Parameters.Add("@IdItem", DbType.Int32).Value = itemID;
                    SPDeleteClass.Execute();
                }

                if (current is IParametrizable)
                {
                    StoredProcedure SPDeleteParametrizable = new StoredProcedure("dbo", "ParametrosValoresDEL", this.Connection, this.Transaction);
                    SPDeleteParametrizable.Parameters.Add("@Entidad", DbType.String).Value = this.EntityName;
                    SPDeleteParametrizable.Parameters.Add("@IdItem", DbType.Int32).Value = itemID;
                    SPDeleteParametrizable.Execute();
                }

                if (actions != null)
                    actions.Deleted(this.SessionID, this.Connection, this.Transaction, itemID, this);

                ClearCache(itemID);
            }
            catch (ForeignKeyException ex)
            {
                throw new BusinessException("No se puede eliminar éste elemento por que ya tiene referencias (" + itemID.ToString() + ").", ex);
            }
            catch (CustomErrorException ex)
            {
                throw new BusinessException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al intentar eliminar el elemento especificado (" + itemID.ToString() + ").", ex);
            }
        }

        public virtual void ChangeStatus(int itemID, bool active)
        {
            StoredProcedure SPStatus;
            // Calls {Table}Status with the new flag and the session user.
            SPStatus = new StoredProcedure(_CatalogSchema, _CatalogTable + "Status", Connection, Transaction);
            SPStatus.Parameters.Add("@Id", DbType.Int32).Value = itemID;
            SPStatus.Parameters.Add("@Activo", DbType.Boolean).Value = active;
            SPStatus.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            try
            {
                // As in Delete, the item is loaded through the cache to find its company for the
                // hooks around the status change. Every error, custom ones included, gets the same
                // generic message.
                catalog current = GetDetailFromCache(itemID);
                ICustomCatalogActions<catalog> actions = GetCustomActions(current.IdCompany);

                if (actions != null)
                    actions.ChangingStatus(this.SessionID, this.Connection, this.Transaction, itemID, active, this);

                SPStatus.Execute();

                if (actions != null)
                    actions.StatusChanged(this.SessionID, this.Connection, this.Transaction, itemID, active, this);

                // Cleared afterwards so the next cached read sees the new status.
                ClearCache(itemID);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cambiar el estatus del elemento (" + itemID.ToString() + ").", ex);
            }

        }

        public virtual bool Exists(int itemID)
        {
            // fx{Table}Exists has to return a bit value, since the scalar is cast to bool.
            FunctionSQL FXExists = new FunctionSQL(_CatalogSchema, "fx" + _CatalogTable + "Exists", Connection, Transaction);
            FXExists.Parameters.Add("@Id", DbType.Int32).Value = itemID;
            try
            {
                return (bool)FXExists.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al verificar la existencia del elemento (" + itemID.ToString() + ").", ex);
            }
        }

        public virtual bool Exists(int idBranch, string code)
        {
            int itemID = CodeToID(code, idBranch);
            return Exists(itemID);
        }

        public virtual void Export(int itemID)
        {
            try
            {
                // Only the company's Export hook runs here. Without configured hooks, the method
                // does nothing beyond loading the item.
                catalog current = GetDetailFromCache(itemID);
                ICustomCatalogActions<catalog> actions = GetCustomActions(current.IdCompany);

                if (actions != null)
                    actions.Export(this.SessionID, this.Connection, this.Transaction, itemID, this);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al ejecutar el proceso de exportación.", ex);
            }

        }

        public virtual catalog Clone(int originalID)
        {
            try
            {
                catalog currentInfo = Create();
                GetDetail(originalID, currentInfo, false);
                // The round trip through JSON and Create(json) builds a separate object from the
                // original, including the subclass fields the serializer writes.
                string json = JsonConvert.SerializeObject(currentInfo);

                catalog newInfo = this.Create(json);
                // Identity 0 and an empty code mark the copy as a new item. Audit fields come from
                // the current session, and Clone itself stores nothing.
                newInfo.Identity = 0;
                newInfo.Code = string.Empty;
                newInfo.Active = true;
                newInfo.UserCreate = this.Session.User.Identity;
                newInfo.UserUpdate = this.Session.User.Identity;
                newInfo.PCUpdate = this.Session.WorkStation;

                return newInfo;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al clonar el elemento: " + originalID.ToString(), ex);
            }

        }

        public virtual void Sync(DateTime lastUpdate)
        {
            throw new NotImplementedException();
        }

        public void ClearCache(int itemID)
        {
            // Uses branch 0 for the list-search cache.
            ClearCache(itemID, 0);
        }

        public void ClearCache(int itemID, int idBranch)
        {
            // Drops the per-item entry and the search cache of the fx{Table}LST list for the given
            // branch.
            string key = this.CacheKeyRoot + itemID.ToString();
            Server.Cache.Remove(key);
            SearchManager.ClearTableCache(_CatalogSchema + ".fx" + _CatalogTable + "LST", idBranch);
        }

        public void ClearCache()
        {
            // Removes the entry stored under the bare cache root and the list cache for branch 0.
            Server.Cache.Remove(this.CacheKeyRoot);
            SearchManager.ClearTableCache(_CatalogSchema + ".fx" + _CatalogTable + "LST", 0);
        }

        int GetIdEmpresa(int idSucursal)
        {
            // Maps a branch to its company through the cached branch detail; the company is used
            // to pick the options.
            SucursalService scService = new SucursalService(SessionID, Connection, Transaction);
            SucursalInfo sucursal = scService.GetDetailFromCache(idSucursal);
            return sucursal.IdCompany;
        }

        DataTable ISearchableService.GetSearchStructure()
        {
            SearchManager searchManager = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            DataTable retValue = searchManager.GetSearchStructure(_CatalogSchema + ".fx" + _CatalogTable + "LST");
            return retValue;
        }

        int ISearchableService.GetNumberOfPages(int idBranch, SearchConditionCollection conditions)
        {
            // Each search entry point reads the company options to decide whether SearchManager
            // may use its local cache, then queries the fx{Table}LST list for the branch.
            int idCompany = GetIdEmpresa(idBranch);
            CatalogOptions options = GetOptions(idCompany);
            SearchManager manager = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            manager.UseLocalCache = options.UtilizarCache;
            int pages = manager.GetNumberOfPages(_CatalogSchema + ".fx" + _CatalogTable + "LST", idBranch, conditions);
            return pages;
        }

        DataTable ISearchableService.GetFilterGroups(int idBranch, SearchConditionCollection conditions)
        {
            return new DataTable();
        }

        DataTable ISearchableService.Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            int idCompany = GetIdEmpresa(idBranch);
            CatalogOptions options = GetOptions(idCompany);
            SearchManager manager = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            manager.UseLocalCache = options.UtilizarCache;
            DataTable dt = manager.Search(_CatalogSchema + ".fx" + _CatalogTable + "LST", idBranch, conditions, sortOrder, page, pageSize);
            return dt;
        }

        DataTable ISearchableService.Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder)
        {
            int idCompany = GetIdEmpresa(idBranch);
            CatalogOptions options = GetOptions(idCompany);
            SearchManager manager = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            manager.UseLocalCache = options.UtilizarCache;
            // Same as the paged overload, but with page and page size both 0.
            DataTable dt = manager.Search(_CatalogSchema + ".fx" + _CatalogTable + "LST", idBranch, conditions, sortOrder, 0, 0);
            return dt;
        }

        int ISearchableService.GetTotalRecords(int idBranch, SearchConditionCollection conditions)
        {
            int idCompany = GetIdEmpresa(idBranch);
            CatalogOptions options = GetOptions(idCompany);
            SearchManager manager = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            manager.UseLocalCache = options.UtilizarCache;
            int totalRecords = manager.GetTotalRecords(_CatalogSchema + ".fx" + _CatalogTable + "LST", idBranch, conditions);
            return totalRecords;
        }

        public string GetSearchStructureJSON()
        {
            SearchManager searchManager = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            DataTable dtInternal = searchManager.GetSearchStructure(_CatalogSchema + ".fx" + _CatalogTable + "LST");
            // Builds one empty condition per column of the list structure, carrying the field name
            // and .NET type, and serializes them as a template of searchable fields.
            SearchConditionCollection conditions = new SearchConditionCollection();
            foreach (DataColumn c in dtInternal.Columns)
            {                
                SearchCondition condV = new SearchCondition();
                condV.Field = c.ColumnName;
                condV.ValueType = c.DataType;
                conditions.Add(condV);
            }
            string retValue = JsonConvert.SerializeObject(conditions);
            return retValue;
        }

		public DataTable Search(int idBranch, string keyword)
		{
			DataTable retValue = null;
			try
			{
				// Free-text search through fx{Table}Search for one branch; any error is wrapped in
				// a BusinessException.
				FunctionSQL FXSearch = new FunctionSQL(_CatalogSchema, "fx" + _CatalogTable + "Search", this.Connection, this.Transaction);
				FXSearch.Parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
				FXSearch.Parameters.Add("@Keyword", DbType.String).Value = keyword;
				retValue = FXSearch.GetTable();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al realizar la búsqueda.", ex);
			}
			return retValue;
		}


        public List<Clasificacion> LoadClassifiers(int idSucursal)
        {
            // These loaders delegate to shared services and are keyed by this entity name.
            GrupoClasificacionesService classificationService = new GrupoClasificacionesService(this.SessionID, this.Connection, this.Transaction);
            List<Clasificacion> retValue = classificationService.LoadClasificadores(this.EntityName, idSucursal);
            return retValue;
        }

        public List<ClasificacionValor> LoadClassifications(int itemID)
        {
            GrupoClasificacionesService classificationsService = new GrupoClasificacionesService(this.SessionID, this.Connection, this.Transaction);
            List<ClasificacionValor> retValue = classificationsService.LoadValores(this.EntityName, itemID);
            return retValue;
        }

        public List<ParametroValor> LoadParametrosValores(int itemID)
        {
            ParametroService parametrosService = new ParametroService(this.SessionID, this.Connection, this.Transaction);
            List<ParametroValor> retValue = parametrosService.LoadParametrosValores(this.EntityName, itemID);
            return retValue;
        }

    }
}
