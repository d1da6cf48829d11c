/*
 * Manages GrupoClasificaciones records in dbo.ClasificacionesGrupos, the Clasificacion entries of
 * each group, and the ClasificacionValor chosen per group for one item, all through database
 * functions and stored procedures on the instance's connection and transaction. GetDetail and
 * Update go through the CatalogService base. Update also writes the group's Clasificaciones list
 * and then reloads the whole group. LoadList finds the groups enabled for an entidad, and
 * LoadClasificadores expands each group into its entries plus a placeholder. The methods that call
 * functions or procedures themselves rethrow failures as BusinessException with the original
 * inside.
 */
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;

namespace Miratix.Kernel.General
{
    public class GrupoClasificacionesService : CatalogService<GrupoClasificacionesInfo>
    {

        /// <summary>
        /// Cargar la lista de valores de un grupo 
        /// </summary>
        public List<ClasificacionValor> LoadValores(string entidad, int idItem)
        {
            List<ClasificacionValor> retValues = null;
            try
            {
                Data.FunctionSQL spList = new Data.FunctionSQL("dbo", "fxClasificacionesValoresSEL", this.Connection, this.Transaction);
                spList.Parameters.Add("@Entidad", DbType.String).Value = entidad;
                spList.Parameters.Add("@IdItem", DbType.Int32).Value = idItem;
                spList.SortExpression = "Grupo";
                DataTable dtSource = spList.GetTable();
                // Rows come back ordered by the Grupo column and are mapped into
                // ClasificacionValor objects by DataTableUtils.ToList.
                retValues = Common.DataTableUtils.ToList<ClasificacionValor>(dtSource);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las clasificaciones de la entidad: " + entidad, ex);
            }

            return retValues;
        }

        /// <summary>
        /// Guardar la lista de valores de un grupo 
        /// </summary>
        public void SaveValores(string entidad, int idItem, List<ClasificacionValor> valores)
        {

            // Only entries whose State is exactly "MODIFIED" are written, one
            // ClasificacionesValoresUPD call each, in list order. For example, a list with two
            // MODIFIED entries issues two calls. A failing call stops the remaining ones, and the
            // failure is wrapped with the entidad name. A null list also fails inside this try and
            // is wrapped the same way.
            try
            {
                //Guardar los que cambiaron
                valores.FindAll(v=>v.State == "MODIFIED")
                    .ForEach(v =>{
                SaveValor(idItem, v.IdGrupoClasificaciones, v.IdClasificacion);
            });
        }
        catch (Exception ex)
        {
            throw new BusinessException("Error al guardar las clasificaciones de la entidad: " + entidad, ex);
        }


    }

        /// <summary>
        /// Guardar el valor de clasificacion de un grupo para un item
        /// </summary>
        private void SaveValor(int idItem, int idClasificacionGrupo, int idClasificacion)
        {
            try
            {
                // Passes the group id, the chosen IdClasificacion and the item id to
                // ClasificacionesValoresUPD on the instance's connection and transaction.
                Data.StoredProcedure spUpdate = new Data.StoredProcedure("dbo", "ClasificacionesValoresUPD", this.Connection, this.Transaction);
                spUpdate.Parameters.Add("@IdClasificacionGrupo", DbType.Int32).Value = idClasificacionGrupo;
                spUpdate.Parameters.Add("@IdClasificacion", DbType.Int32).Value = idClasificacion;
                spUpdate.Parameters.Add("@IdItem", DbType.Int32).Value = idItem;

                spUpdate.Execute();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar la Clasificacion del Grupo", ex);
            }
        }

        //*****************************LOAD ENTIDADES
        public DataTable LoadEntidades()
        {
            try
            {
                // Reads fxClasificacionesEntidadesCBO with no parameters, ordered by Nombre.
                Data.FunctionSQL spList = new Data.FunctionSQL("dbo", "fxClasificacionesEntidadesCBO", this.Connection, this.Transaction);
                spList.SortExpression = "Nombre";
                DataTable table = spList.GetTable();
                return table;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de Entidades para las clasificaciones.", ex);
            }
        }



        //********************************LOAD CLASIFICACIONES
        private List<Clasificacion> LoadClasificaciones(int idGrupoClasificaciones, bool addNoItem)
        {
            List<Clasificacion> retClasificaciones = null;
            try
            {
                Data.FunctionSQL spList = new Data.FunctionSQL("dbo", "fxClasificacionesGruposList", this.Connection, this.Transaction);
                spList.Parameters.Add("@IdClasificacionGrupo", DbType.Int32).Value = idGrupoClasificaciones;
                spList.SortExpression = "Nombre";
                DataTable tbl = spList.GetTable();
                retClasificaciones = Common.DataTableUtils.ToList<Clasificacion>(tbl);
                // The placeholder is appended after the rows come back sorted, so it is always
                // last. For example, group 5 with three rows yields four items, the last with
                // IdClasificacion 0, IdGrupoClasificaciones 5 and Nombre "[No Asignado]".
                if(addNoItem)
                {
                    Clasificacion c = new Clasificacion();
                    c.IdClasificacion = 0;
                    c.IdGrupoClasificaciones = idGrupoClasificaciones;
                    c.Nombre = "[No Asignado]";
                    retClasificaciones.Add(c);
                }

            }
            catch (Exception ex)
            {
                throw new Kernel.Business.BusinessException("Error al cargar la lista de clasificaciones del grupo", ex);
            }
            return retClasificaciones;
        }

        /// <summary>
        /// Writes the group's classification rows in one adapter pass. ClasificacionesUPD is given
        /// as both the insert and the update command, and ClasificacionesDEL as the delete command;
        /// Update(Clasificaciones) decides per row which of them to run.
        /// </summary>
        private void SaveClasificaciones(int idGrupoClasificacion, DataTable Clasificaciones)
        {
            try
            {
                //Crear y guardar las clasificaciones
                Data.DbCommand spUpd = new Data.DbCommand("dbo.ClasificacionesUPD", Connection, Transaction);
                // The group id is fixed for every row, while the other parameters take each row's
                // value from the named source column; @IdReferencia is always sent as 0.
                spUpd.Parameters.Add("@IdClasificacionGrupo", DbType.Int32).Value = idGrupoClasificacion;
                spUpd.Parameters.Add("@IdClasificacion", DbType.Int32, "IdClasificacion");
                spUpd.Parameters.Add("@Nombre", DbType.String, "nombre");
                spUpd.Parameters.Add("@Valor", DbType.Int32, "valor");
                spUpd.Parameters.Add("@Referencia", DbType.String, "referencia");
                spUpd.Parameters.Add("@IdReferencia", DbType.Int32).Value = 0;
                // The command text is just the procedure name, so the command type must be
                // StoredProcedure for it to run.
                spUpd.CommandType = CommandType.StoredProcedure;

                Data.DbCommand spDel = new Data.DbCommand("dbo.ClasificacionesDEL", Connection, Transaction);
                spDel.Parameters.Add("@IdClasificacionGrupo", DbType.Int32).Value = idGrupoClasificacion;
                spDel.Parameters.Add("@IdClasificacion", DbType.Int32, "IdClasificacion");
                spDel.CommandType = CommandType.StoredProcedure;

                Data.DataAdapter da = new Data.DataAdapter();
                da.InsertCommand = spUpd;
                da.UpdateCommand = spUpd;
                da.DeleteCommand = spDel;
                da.Update(Clasificaciones);

            }
            catch (Exception ex)
            {
                throw new Kernel.Business.BusinessException("Error al guardar la Clasificacion del Grupo", ex);
            }
        }
        /// <summary>
        /// Cargar la lista de grupos de clasificacion que estan habilitados para la 
        /// entidad especificada en el parametro
        /// </summary>
        public List<GrupoClasificacionesItem> LoadList(string entidad)
        {
            List<GrupoClasificacionesItem> retList = null;
            try
            {
                Data.FunctionSQL spList = new Data.FunctionSQL("dbo", "fxClasificacionesGrupoEntidad", this.Connection, this.Transaction);
                spList.Parameters.Add("@Entidad", DbType.String).Value = entidad;
                // No sort expression is set, so the groups come in the order the function returns
                // them.
                DataTable tbl = spList.GetTable();
                retList = Common.DataTableUtils.ToList<GrupoClasificacionesItem>(tbl);

            }
            catch (Exception ex)
            {
                throw new Kernel.Business.BusinessException("Error al cargar la lista de grupos de clasificación asignados a la entidad: " + entidad, ex);
            }
            return retList;
        }


        /// <summary>
        /// Obtener la lista completa de los clasificadores a asignar a 
        /// un item de la entidad
        /// </summary>
        public List<Clasificacion> LoadClasificadores(string entidad, int idSucursal)
        {
            // Starts empty and is only appended to, so the list returned is never null.
            List<Clasificacion> RetList = new List<Clasificacion>();
            try
            {
                List<GrupoClasificacionesItem> Grupos = LoadList(entidad);

                // Each group contributes its entries plus the "[No Asignado]" placeholder. For
                // example, groups with 3 and 2 entries give 3+1+2+1 = 7 items, in group order.
                Grupos.ForEach(g =>
                {
                    List<Clasificacion> CF = LoadClasificaciones(g.ID, true);
                    //Agregarlos a la lista
                    RetList.AddRange(CF);
                });
            }
            catch (Exception ex)
            {
                // Failures from LoadList or LoadClasificaciones arrive already wrapped, so they
                // end up nested one level deeper.
                throw new Kernel.Business.BusinessException("Error al cargar la lista de clasificaciones de la entidad: " + entidad, ex);
            }

            return RetList;

        }

        /// <summary>
        /// All constructors chain to the three-argument form; the parameterless one uses Guid.Empty
        /// and no connection or transaction.
        /// </summary>
        internal GrupoClasificacionesService() : this(Guid.Empty) { }
        public GrupoClasificacionesService(Guid sessionID) : this(sessionID, null) { }
        public GrupoClasificacionesService(Guid sessionID, IDbConnection connection) : 
            this(sessionID, connection, null) { }

        public GrupoClasificacionesService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("dbo", "ClasificacionesGrupos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }


        #region Methods

        public override void GetDetail(int idClasificacionGrupo, GrupoClasificacionesInfo ClasificacionGrupo, bool checkStatus)
        {

            // Base GetDetail runs first, and the ItemInfo reads below depend on the row it loads.
            // Requerido and Binario are cast straight to bool, so a DBNull in either throws.
            base.GetDetail(idClasificacionGrupo, ClasificacionGrupo, checkStatus);
            ClasificacionGrupo.Nombre = ItemInfo["Nombre"].ToString();
            ClasificacionGrupo.Entidad = ItemInfo["Entidad"].ToString();
            //30/Mar/14 Agregar los campos requeridos y tipo de grupo
            ClasificacionGrupo.Requerido = (bool)ItemInfo["Requerido"];
            // The Clasificaciones list assigned below is loaded without the placeholder, so it
            // holds only stored rows.
            ClasificacionGrupo.Binario = (bool)ItemInfo["Binario"];

            //Obtener el listado de las Clasificaciones
            ClasificacionGrupo.Clasificaciones = LoadClasificaciones(ClasificacionGrupo.Identity, false);


            return;
        }


        public override GrupoClasificacionesInfo Update(GrupoClasificacionesInfo ClasificacionGrupo)
        {

            // The group's own fields go on SPUpdate before base.Update is called.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = ClasificacionGrupo.Nombre;
            SPUpdate.Parameters.Add("@Entidad", DbType.String).Value = ClasificacionGrupo.Entidad;
            //30/Mar/14 Agregar los campos requeridos y tipo de grupo
            SPUpdate.Parameters.Add("@Requerido", DbType.Boolean).Value = ClasificacionGrupo.Requerido;
            // Clasificaciones is turned into a table before base.Update, and the object that call
            // returns replaces ClasificacionGrupo. SaveClasificaciones then uses that returned
            // object's Identity as the group id.
            SPUpdate.Parameters.Add("@Binario", DbType.Boolean).Value = ClasificacionGrupo.Binario;
            //Guardar el Agrupador de Clasificaciones
            DataTable tblClasificaciones = Miratix.Kernel.Common.DataTableUtils.FromList<Clasificacion>(ClasificacionGrupo.Clasificaciones);

            //Guardar el registro de la entidad
            ClasificacionGrupo = base.Update(ClasificacionGrupo);

            //Guardar las clasificaciones
            SaveClasificaciones(ClasificacionGrupo.Identity, tblClasificaciones);

            // Reloads the group, including its Clasificaciones, so the returned object reflects
            // what was stored rather than what the caller sent.
            GetDetail(ClasificacionGrupo.Identity, ClasificacionGrupo, false);

           

            return ClasificacionGrupo;
        }

        #endregion



        public override GrupoClasificacionesInfo Create()
        {
            return new GrupoClasificacionesInfo();
        }

        /// <summary>
        /// Accepts every GrupoClasificacionesInfo and does not call base.ValidateInfo.
        /// </summary>
        protected override bool ValidateInfo(GrupoClasificacionesInfo info)
        {
            return true;
        }

    }
}
