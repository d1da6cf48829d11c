using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Kernel.Security
{



    /// <summary>
	/// Implmenta las funciones para administrar los procesos de seguridad. 
	/// Esta clase forma parte de la capa de negocios.
	/// </summary>
	public class ProcesoService : CatalogService<ProcesoInfo>
    {
        #region Constructores

        /// <summary>
        /// Parameterless constructor, internal only; it uses an empty session id and leaves
        /// Connection and Transaction null.
        /// </summary>
        internal ProcesoService() : this(Guid.Empty) { }

        public ProcesoService(Guid sessionID) : this(sessionID, null) { }

        public ProcesoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Binds the catalogue to the dbo.Procesos table. A null connection or transaction is kept
        /// as given, so every call below passes the same values to its FunctionSQL or
        /// StoredProcedure.
        /// </summary>
        public ProcesoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("dbo", "Procesos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        #endregion
        #region Métodos

        /// <summary>
        /// Obtiene la lista de tipos de proceso.
        /// </summary>
        /// <returns>La lista de tipos de proceso.</returns>
        public DataTable LoadTiposProcesoList()
        {
            DataTable result = null;

            try
            {

                // Returns the table exactly as the function gives it; no sort or filter is applied
                // here.
                FunctionSQL function = new FunctionSQL("dbo", "fxProcesosTiposCBO", Connection, Transaction);
                result = function.GetTable();
            }
            catch (Exception ex)
            {
                // Every failure is wrapped in a BusinessException, and the inner exception keeps
                // the database error.
                throw new BusinessException("Error al cargar la lista de tipos de proceso", ex);
            }

            return result;
        }

        /// <summary>
		/// Obtiene la lista de políticas del proceso.
		/// </summary>
		/// <param name="idProceso">El id. del proceso.</param>
		/// <returns>Regresa la lista de políticas.</returns>
		public List<PolicyInfo> LoadPolicies(int idProceso)
        {
            try
            {
                List<PolicyInfo> list = new List<PolicyInfo>();

                // The table is named "Policies" before being mapped to PolicyInfo objects; its
                // columns must match the PolicyInfo property names for ToList to fill them.
                FunctionSQL function = new FunctionSQL("dbo", "fxProcesoPoliticas", Connection, Transaction);

                function.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                DataTable tabla = function.GetTable("Policies");

                list = tabla.ToList<PolicyInfo>();
                return list;

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las políticas del proceso", ex);
            }
        }


        /// <summary>
        /// Guarda las políticas de la lista de políticas.
        /// </summary>
        /// <param name="idProceso">El id. del proceso.</param>
        /// <param name="policies">La lista de políticas.</param>
        public void SavePolicies(int idProceso, List<PolicyInfo> policies)
        {
            try
            {

                // Deletes run before inserts and updates. Rows marked DELETED with ID 0 or less
                // were never saved, so they are skipped rather than sent to the database.
                policies.FindAll(p => p.State == "DELETED" && p.ID > 0).ForEach(delegate(PolicyInfo p)
                {
                    StoredProcedure sp=new StoredProcedure("dbo","PoliticasDEL",Connection,Transaction);
                    sp.Parameters.Add("@IdPolitica",DbType.Int32).Value=p.ID;
                    sp.Execute();
                });

                // ADDED and MODIFIED rows go through the same procedure; @IdPolitica is
                // InputOutput, so a new row is sent with its current ID and the procedure decides
                // insert or update. The returned ID is not copied back to the PolicyInfo.
                policies.FindAll(p => p.State == "MODIFIED" || p.State == "ADDED").ForEach(delegate(PolicyInfo p)
                {
                    StoredProcedure sp = new StoredProcedure("dbo", "PoliticasUPD", Connection, Transaction);
                    sp.Parameters.Add("@IdPolitica", DbType.Int32,ParameterDirection.InputOutput).Value=p.ID;
                    sp.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                    sp.Parameters.Add("@Nombre", DbType.String).Value = p.Nombre;
                    sp.Parameters.Add("@Url", DbType.String).Value = p.Url;
                    sp.Parameters.Add("@Descripcion", DbType.String).Value = p.Descripcion;
                    sp.Parameters.Add("@Componente", DbType.String).Value = p.Componente;
                    sp.Parameters.Add("@Valor", DbType.String).Value = p.Valor;
                    sp.Parameters.Add("@Condicion", DbType.String).Value = p.Condicion;
                    sp.Parameters.Add("@Ambito", DbType.String).Value = p.Ambito;
                    sp.Parameters.Add("@Tipo", DbType.String).Value = p.Tipo;
                    // Audit fields come from the session, not from the policy, so they always show
                    // who saved, not who created.
                    sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                    sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
                    sp.Execute();

                });




            }
            catch (Exception ex)
            {
                // A failure partway leaves earlier deletes and updates applied unless the caller's
                // transaction is rolled back.
                throw new BusinessException("Error al guardar las políticas.", ex);
            }

        }


        /// <summary>
        /// Obtiene el id. de proceso de la forma.
        /// </summary>
        /// <param name="ensamblado">El ensamblado de la forma.</param>
        /// <param name="nameSpace">El namespace de la forma.</param>
        /// <param name="clase">La clase de la forma.</param>
        public int GetProcessIdByForm(string ensamblado, string nameSpace, string clase)
        {
            try
            {
                // The form is matched by assembly, namespace and class together.
                FunctionSQL function = new FunctionSQL("dbo", "fxProcesoIdByForma", Connection, Transaction);
                function.Parameters.Add("@Ensamblado", DbType.String).Value = ensamblado;
                function.Parameters.Add("@Namespace", DbType.String).Value = nameSpace;
                function.Parameters.Add("@Clase", DbType.String).Value = clase;
                // The cast to int throws if the function returns null or DBNull, for example when
                // no process matches the form; that surfaces as the BusinessException below.
                int idProceso = (int)function.GetScalar();

                return idProceso;

            }

            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el id de proceso de la forma.", ex);
            }

        }


        /// <summary>
		/// Actualiza la información del formulario
		/// </summary>
		/// <param name="idProcesoForma">El id. del formulario.</param>
		/// <param name="idProceso">El id. del proceso.</param>
		/// <param name="forma">El nombre de la forma.</param>
		/// <param name="ensamblado">El ensamblado sin la extensión de la forma.</param>
		/// <param name="clase">La clase dentro del ensamblado.</param>
		/// <param name="url">La url del formulario.</param>
		/// <param name="inicial">Indica si es la forma inicial del proceso.</param>
		/// <returns>Regresa un entero que contienen el id. del formulario</returns>
		public int UpdateForm(int idProcesoForma, int idProceso, string forma, string ensamblado, string clase, string url, bool inicial)
        {
            int newID = 0;
            try
            {
                StoredProcedure sp = new StoredProcedure("dbo", "ProcesoFormaUPD", Connection, Transaction);
                // InputOutput lets one procedure both insert and update; the id it writes back is
                // read after Execute and returned, so callers can keep the id of a newly created
                // form.
                sp.Parameters.Add("@IdProcesoForma", DbType.Int32, ParameterDirection.InputOutput).Value = idProcesoForma;
                sp.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                sp.Parameters.Add("@Forma", DbType.String).Value = forma;
                sp.Parameters.Add("@Ensamblado", DbType.String).Value = ensamblado;
                sp.Parameters.Add("@Clase", DbType.String).Value = clase;
                sp.Parameters.Add("@URL", DbType.String).Value = url;
                sp.Parameters.Add("@Inicial", DbType.Boolean).Value = inicial;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
                sp.Execute();
                // Reading the output value before Execute would return the input id, not the one
                // assigned by the database.
                newID = (int)sp.Parameters["@IdProcesoForma"].Value;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la información del formulario.", ex);
            }

            return newID;
        }


        /// <summary>
		/// Carga y devuelve en un <see cref="DataTable"/> la lista de usuarios con acceso al proceso.
		/// </summary>
		/// <param name="idProceso">El id. del proceso.</param>
		/// <param name="idEmpresa">El id. de la empresa</param>
		/// <returns>Regresa la lista de usuarios con acceso al proceso en un <see cref="DataTable"/></returns>
		public DataTable LoadUsuarios(int idProceso,int idEmpresa)
        {
            DataTable tabla = null;

            try
            {
                // Access is listed per company, so the same process can show different users for
                // each idEmpresa.
                FunctionSQL function = new FunctionSQL("dbo", "fxProcesoUsuarios",Connection,Transaction);
                function.Parameters.Add("@IdProceso", DbType.Int32).Value =idProceso;
                function.Parameters.Add("@IdEmpresa",DbType.Int32).Value=idEmpresa;
                tabla = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de usuarios con acceso al proceso.", ex);
            }

            return tabla;
        }

        
        /// <summary>
		/// Agrega un usuario a la lista de usuarios con acceso al proceso. 
		/// </summary>
		/// <param name="idProceso">El id. del proceso al que tendrá acceso el usuario.</param>
		/// <param name="idUsuario">El id. del usuario al que se agregará el proceso.</param>
		/// <param name="idSucursal">El id. de la sucursal</param>
		public void AddUser(int idProceso, int idUsuario, int idSucursal)
        {
            try
            {
                // Access is granted per branch: the same user and process can hold separate rows
                // for different branches.
                StoredProcedure sp = new StoredProcedure("dbo", "UsuarioProcesoINS", Connection, Transaction);
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                sp.Execute();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al conceder acceso al proceso", ex);
            }
        }


        /// <summary>
		/// Elimina el acceso a un proceso determinado 
		/// </summary>
		/// <param name="idProceso">El id. del proceso</param>
		/// <param name="idUsuario">El id. del usuario al que se eliminará el acceso al proceso.</param>
		/// <param name="idSucursal">El id. de la sucursal</param>
		public void RemoveUser(int idProceso, int idUsuario, int idSucursal)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("dbo", "UsuarioProcesoDEL", Connection, Transaction);
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                sp.Execute();
            }
            catch (DBConcurrencyException) { /*El acceso ya había sido eliminado*/ }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el acceso al proceso.", ex);
            }
        }


        /// <summary>
		/// Carga y devuelve en un <see cref="DataTable"/> los grupos que tienen acceso al proceso.
		/// </summary>
		/// <param name="idProceso">El id. del proceso</param>
		/// <returns>Regresa los grupos que tienen acceso al proceso.</returns>
		public DataTable LoadGroups(int idProceso)
        {
            DataTable tabla = null;
            try
            {
                FunctionSQL function = new FunctionSQL("dbo", "fxProcesoGrupos", Connection, Transaction);
                function.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;

                tabla = function.GetTable();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de grupos del proceso.", ex);
            }

            return tabla;
        }


        /// <summary>
		/// Agrega un grupo dado a la lista de el grupo que tienen acceso a un proceso determinado
		/// </summary>
		/// <param name="idGrupo">El id. del grupo</param>
		/// <param name="idProceso">El id. del proceso</param>
		public void AddGroup(int idGrupo, int idProceso)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("dbo", "GrupoProcesoINS", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                sp.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                sp.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                sp.Execute();
            }

            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar un grupo al proceso.", ex);
            }
        }

        /// <summary>
		/// Remover el acceso de un proceso a un grupo determinado
		/// </summary>
		/// <param name="idGrupo">El id. del grupo</param>
		/// <param name="idProceso">El id. del proceso</param>
		public void RemoveGroup(int idGrupo, int idProceso)
        {
            try
            {
                // Unlike RemoveUser, a missing row here is not swallowed; any error, including a
                // concurrency error, becomes a BusinessException.
                StoredProcedure sp = new StoredProcedure("dbo", "GrupoProcesoDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                sp.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al remover un grupo del proceso",ex);
            }
        }

        /// <summary>
        /// Obtiene la lista de sub procesos.
        /// </summary>
        public List<SubProceso> LoadSubProcesos(int idProceso)
        {
            // Stays null only if the lookup throws, and then the exception leaves the method, so
            // callers get a list or an exception.
            List<SubProceso> list = null;
            try
            {
                FunctionSQL function = new FunctionSQL("dbo", "fxSubProcesos", Connection, Transaction);
                function.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;

                DataTable table = function.GetTable();

                list = table.ToList<SubProceso>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los sub procesos del proceso: " + idProceso.ToString(), ex);
            }

            return list;
        }

        /// <summary>
        /// Guarda los subprocesos.
        /// </summary>
        public void SaveSubProcesos(int idProceso, List<SubProceso> subProcesos)
        {
            // Deletes are sent before additions, so a url that is removed and added again in the
            // same list ends up present. Rows marked MODIFIED are neither deleted nor added.
            subProcesos.FindAll(s => s.ID > 0 && s.State == "DELETED")
                .ForEach(delegate(SubProceso s) { RemoveSubProceso(idProceso, s.Url); });

            // Additions have no ID check, so every ADDED row is sent, whatever its ID.
            subProcesos.FindAll(s => s.State == "ADDED")
                .ForEach(delegate(SubProceso sub)
                {
                    AddSubProceso(idProceso, sub);
                });
        }


        /// <summary>
        /// Agrega un registro de un subproceso.
        /// </summary>
        private void AddSubProceso(int idProceso, SubProceso subProceso)
        {
            try
            {
                StoredProcedure procedure = new StoredProcedure("dbo", "SubProcesoUPD", Connection, Transaction);
                // The process id is sent as Int16, so it must fit within -32768 to 32767; a larger
                // id fails when the parameter is bound.
                procedure.Parameters.Add("@IdProceso", DbType.Int16).Value = idProceso;
                // The url is trimmed before saving, so "  /a " and "/a" are stored the same; a
                // null Url throws here.
                procedure.Parameters.Add("@Url", DbType.String).Value = subProceso.Url.Trim();
                procedure.Parameters.Add("@Nombre", DbType.String).Value = subProceso.Nombre;
                procedure.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar el sub proceso.", ex);
            }
        }

        /// <summary>
        /// Elimina un subproceso.
        /// </summary>
        private void RemoveSubProceso(int idProceso, string url)
        {
            try
            {
                // Removal uses the same procedure as AddSubProceso but without @Nombre, so the
                // procedure must treat a missing name as a delete.
                StoredProcedure procedure = new StoredProcedure("dbo", "SubProcesoUPD", Connection, Transaction);
                procedure.Parameters.Add("@IdProceso", DbType.Int16).Value = idProceso;
                procedure.Parameters.Add("@Url", DbType.String).Value = url.Trim();
                procedure.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el sub proceso.", ex);
            }
        }

        #endregion

        #region Métodos sobreescribibles


        /// <summary>
        /// Obtiene el detalle de un proceso.
        /// </summary>
        public override void GetDetail(int itemID, ProcesoInfo proceso, bool checkStatus)
        {
            // The base call fills ItemInfo with the row; every line after it reads from that row,
            // so it must run first.
            base.GetDetail(itemID, proceso, checkStatus);
            proceso.Nombre = ItemInfo["Nombre"].ToString();
            // Direct casts throw if these columns are DBNull; the string columns use ToString, so
            // a DBNull there becomes an empty string.
            proceso.IdModulo = (int)ItemInfo["IdModulo"];
            proceso.Descripcion = ItemInfo["Descripcion"].ToString();
            proceso.IdTipoProceso = (int)ItemInfo["IdProcesoTipo"];
            proceso.Orden = (int)ItemInfo["Orden"];
            proceso.ImageFile = ItemInfo["ImageFile"].ToString();
            proceso.Modulo = ItemInfo["Modulo"].ToString();
            proceso.Url = ItemInfo["Url"].ToString();
            proceso.Parametros = ItemInfo["Parametros"].ToString();
            // Policies and sub-processes are loaded with the process, so one detail call runs
            // three queries.
            proceso.Politicas = LoadPolicies(itemID);
            proceso.SubProcesos = LoadSubProcesos(itemID);
        }


        /// <summary>
        /// Actualiza la información de un proceso.
        /// </summary>
        public override ProcesoInfo Update(ProcesoInfo info)
        {
            // These parameters are added before base.Update, which runs SPUpdate, so they must be
            // in place before that call. @IdProcesoTipo is declared String while the value is an
            // int.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = info.Nombre;
            SPUpdate.Parameters.Add("@IdModulo", DbType.Int32).Value = info.IdModulo;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = info.Descripcion;
            SPUpdate.Parameters.Add("@IdProcesoTipo", DbType.String).Value = info.IdTipoProceso;
            SPUpdate.Parameters.Add("@Orden", DbType.Int32).Value = info.Orden;
            SPUpdate.Parameters.Add("@ImageFile", DbType.String).Value = info.ImageFile;
            SPUpdate.Parameters.Add("@Url", DbType.String).Value = info.Url;
            SPUpdate.Parameters.Add("@Parametros", DbType.String).Value = info.Parametros;
            // Children are saved with the identity returned by the base update, so a newly created
            // process gets its id before its policies and sub-processes are saved.
            ProcesoInfo tmp = base.Update(info);
            // A null Politicas or SubProcesos list throws here, after the process row has already
            // been saved.
            SavePolicies(tmp.Identity, info.Politicas);
            SaveSubProcesos(tmp.Identity, info.SubProcesos);
            return tmp;
        }


        /// <summary>
        /// Valida la información de un proceso.
        /// </summary>
        protected override bool ValidateInfo(ProcesoInfo info)
        {
            // A null Nombre throws a NullReferenceException here, not this BusinessException.
            if (info.Nombre.Trim() == String.Empty)
            {
                throw new BusinessException("Debe especificar el nombre del proceso.");
            }
            // Zero counts as "not chosen" for the module and the process type; negative values
            // pass this check.
            if (info.IdModulo == 0)
            {
                throw new BusinessException("Debe indicar el módulo al que pertenece el proceso");
            }
            if (info.IdTipoProceso ==0)
            {
                throw new BusinessException("Debe indicar el tipo de proceso");
            }

            // Returns the base result only after these local rules have passed.
            return base.ValidateInfo(info);
        }


        /// <summary>
        /// Crea un nuevo proceso.
        /// </summary>
        public override ProcesoInfo Create()
        {
            return new ProcesoInfo();
        }
        #endregion


        #region Formas

        /// <summary>
        /// Obtiene la lista de formas del proceso.
        /// </summary>
        /// <param name="idProceso">El id. del proceso.</param>
        /// <returns>Regresa la lista de formas.</returns>
        protected DataTable LoadFormas(int idProceso)
        {
            DataTable tabla = null;

            try
            {

                FunctionSQL function = new FunctionSQL("dbo", "fxProcesosFormas", Connection, Transaction);

                function.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                tabla = function.GetTable("Formas");

            }
            catch (Exception ex)
            {

                throw new BusinessException("Error al cargar las formas del proceso: " + idProceso.ToString(), ex);
            }

            return tabla;
        }


        /// <summary>
        /// Actualiza la lista de formas del proceso.
        /// </summary>
        /// <param name="idProceso">El id. del proceso.</param>
        /// <param name="formas">La lista de formas del proceso.</param>
        protected void SaveFormas(int idProceso, DataTable formas)
        {
            try
            {
                // One command serves both inserts and updates; the columns named in Add are read
                // from each changed row by the adapter.
                DbCommand cmdUpdate = new DbCommand("dbo.ProcesoFormaUPD", this.Connection, this.Transaction);
                cmdUpdate.CommandType = CommandType.StoredProcedure;
                // InputOutput on the id column lets the adapter write the new id back into each
                // inserted row.
                cmdUpdate.Parameters.Add("@IdProcesoForma", DbType.Int32, "IdProcesoForma").Direction = ParameterDirection.InputOutput;
                // Process id and audit fields are fixed values, not taken from the rows, so every
                // row is saved under this process and session.
                cmdUpdate.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                cmdUpdate.Parameters.Add("@Forma", DbType.String, "Forma");
                cmdUpdate.Parameters.Add("@Ensamblado", DbType.String, "Ensamblado");
                cmdUpdate.Parameters.Add("@Clase", DbType.String, "Clase");
                cmdUpdate.Parameters.Add("@URL", DbType.String, "URL");
                cmdUpdate.Parameters.Add("@Inicial", DbType.Boolean, "Inicial");
                cmdUpdate.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                cmdUpdate.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
                DbCommand cmdDelete = new DbCommand("dbo.ProcesoFormaDEL", this.Connection, this.Transaction);
                cmdDelete.CommandType = CommandType.StoredProcedure;
                // Deletes send only the row id.
                cmdDelete.Parameters.Add("@IdProcesoForma", DbType.Int32, "IdProcesoForma");
                DataAdapter adapter = new DataAdapter();
                adapter.UpdateCommand = cmdUpdate;
                adapter.InsertCommand = cmdUpdate;
                adapter.DeleteCommand = cmdDelete;
                // Only rows whose RowState is Added, Modified or Deleted are sent; an unchanged
                // table makes no calls.
                adapter.Update(formas);
            }
            catch (DBConcurrencyException) { /*No hay registros que actualizar, no hay nada que hacer */ }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los formularios del proceso.", ex);
            }
        }
        #endregion


    }
}
