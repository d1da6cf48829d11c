using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using FI = Miratix.Kernel.Business.CatalogInfo;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Servicio de deudor del grupo
    /// </summary>
    public class GrupoDeudorService : CatalogService<GrupoDeudorInfo>
    {

        ///<sumary>
        /// Guarda el deudor en el grupo de deudores
        ///</sumary>
        /// <param name="idGrupoDeudor">ID del grupo de deudores</param>
        /// <param name="idDeudor">ID del deudor</param>
        public void saveDeudor(int idGrupoDeudor, int idDeudor)
        {
            // The procedure runs on the caller's connection and transaction, so committing the
            // group change is left to the caller. Any error is wrapped, with the original kept as
            // the inner exception.
            try
            {
                //Guarda el grupo deudores
                StoredProcedure spSetGrupoDeudor = new StoredProcedure(_CatalogSchema, "DeudorUPDGrupo", Connection, Transaction);

                //Parametros de entrada de la consulta
                spSetGrupoDeudor.Parameters.Add("@IdGrupoDeudor", System.Data.DbType.Int32).Value = idGrupoDeudor;
                spSetGrupoDeudor.Parameters.Add("@IdDeudor", System.Data.DbType.Int32).Value = idDeudor;

                // Inicia la ejecuccion del la consulta
                spSetGrupoDeudor.Execute();

            }
            catch (Exception ex)
            {
                //Crea y lanza un objeto del tipo BussinesExeption
                throw new BusinessException("Error al ejecutar el almacenado", ex);
            }
        }


        ///<sumary>
        /// Cargar los deudores en base al grupo de deudores
        ///</sumary>
        /// <param name="idGrupoDeudor">ID del grupo de deudores</param>
        /// <returns>Regresa un datatable con los datos solicitados</returns>
        public DataTable loadDeudores(int idGrupoDeudor)
        {

            //Inicializa el DataTable
            DataTable dtLoadDeudores = new DataTable();

            // Errors are rethrown as BusinessException, so on failure the caller never sees the
            // empty table created above.
            try
            {
                //Funcion para obtener los deudores del grupo
                FunctionSQL fdeudor = new FunctionSQL(_CatalogSchema, "fxGrupoDeudorList", Connection, Transaction);

                //Parametros de entrada de la consulta
                fdeudor.Parameters.Add("@IdGrupoDeudor", System.Data.DbType.Int32).Value = idGrupoDeudor;

                // Ejecuta la consulta y lo almacena en un DataTable
                dtLoadDeudores = fdeudor.GetTable();

            }
            catch (Exception ex)
            {
                // Crea y lanza un objeto del tipo BussinesExeption
                throw new BusinessException("Error al cargar la informacion", ex);
            }

            // Regresa el resultado
            return dtLoadDeudores;
        }


        /// <summary>
        /// Obtener la informacion del grupo de deudores
        /// </summary>
        /// <returns>Regresa la colección del grupo de deudor</returns>
        public DataTable GetGrupoDeudor()
        {
            //Inicializa el DataTable
            DataTable dtGrupoDeudor = new DataTable();

            // No filter is applied. Every row of Credit.GruposDeudores is returned, inactive ones
            // included, with IdGrupoDeudor renamed to Id.
            try
            {
                //Busca los datos del grupo de deudor
                SentenceSQL sqlGrupoDeudor = new SentenceSQL("SELECT IdGrupoDeudor AS Id, Codigo, Nombre, Activo FROM Credit.GruposDeudores",
                                                                Connection, Transaction);
               
                // Ejecuta la consulta y lo almacena en un DataTable
                dtGrupoDeudor = sqlGrupoDeudor.GetTable();

            }
            catch (Exception ex)
            {
                // Crea y lanza un objeto del tipo BussinesExeption
                throw new BusinessException("Error al cargar los grupo deudores ", ex);
            }

            // Regresa el resultado
            return dtGrupoDeudor;
        }

        /// <summary>
        /// Returns the group's debtors as DeudorItem objects. Errors are wrapped in
        /// BusinessException instead of a partial list being returned.
        /// </summary>
        public List<DeudorItem> DeudoresLST(int idGrupoDeudor)
        {
            List<DeudorItem> LDeudores = new List<DeudorItem>();

            try
            {
                // Instancia la funcion para obtener los deudores del grupo
                FunctionSQL fPedido = new FunctionSQL(_CatalogSchema, "fxDeudoresByGrupoDeudor", Connection, Transaction);

                //Parametros de entrada de la consulta
                fPedido.Parameters.Add("@IdGrupoDeudor", System.Data.DbType.Int32).Value = idGrupoDeudor;

                DataTable datos = new DataTable();

                // Ejecuta la consulta y lo almacena en un DataTable
                datos = fPedido.GetTable();

                // Formatea el resultado de la consulta a una tabla
                LDeudores = DataTableUtils.ToList<DeudorItem>(datos);

            }
            catch (Exception ex)
            {
                // Crea y lanza un objeto del tipo BussinesExeption
                throw new BusinessException("Error al cargar los edudores del grupo deudor", ex);
            }

            return LDeudores;

        }
  
        /// <summary>
        /// Deletions are sent before additions and modifications, so for a profile id listed both
        /// ways the delete runs first. Entries whose State is anything other than these exact,
        /// case-sensitive values, or none, are not written.
        /// </summary>
        public void UpdateAutoCobrosTipos(int idGrupoDeudor, GrupoDeudorInfo grupoDeudor)
        {
            try
            {
                grupoDeudor.PerfilesAutoCobro.FindAll(i => i.State == "DELETED").ForEach(i =>
                {
                    StoredProcedure spDELETE = new StoredProcedure(_CatalogSchema, "GruposDeudoresAutoCobrosTiposDEL", Connection, Transaction);
                    spDELETE.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = idGrupoDeudor;
                    spDELETE.Parameters.Add("@IdPerfilAutoCobroTipo", DbType.Int32).Value = i.IdPerfilAutoCobro;
                    spDELETE.Execute();
                });

                grupoDeudor.PerfilesAutoCobro.FindAll(i => i.State == "ADDED" ||
                                                            i.State == "MODIFIED").ForEach(i =>
                {
                    StoredProcedure spPERFIL = new StoredProcedure(_CatalogSchema, "GruposDeudoresAutoCobrosTiposUPD", Connection, Transaction);
                    // @ID goes in as 0, and its output value is not read back.
                    spPERFIL.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    spPERFIL.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = idGrupoDeudor;
                    spPERFIL.Parameters.Add("@IdPerfilAutoCobroTipo", DbType.Int32).Value = i.IdPerfilAutoCobro;
                    spPERFIL.Execute();
                });
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining writes. The writes already executed stay in the
                // caller's transaction, and the group id is added to the message.
                throw new BusinessException("Error al guardar los perfiles de autocobranza: " + idGrupoDeudor, ex);
            }
        }

        /// <summary>
        /// Replaces PerfilesAutoCobro with a list rebuilt from the database, with one detail lookup
        /// per profile row. A group with n profiles therefore costs n plus one queries. The State
        /// of the new entries is not set here.
        /// </summary>
        private void LoadAutoCobrosTipos(int IdGrupoDeudor, GrupoDeudorInfo grupoDeudor)
        {
            try
            {
                FunctionSQL fsqlGrupoAutoCobros = new FunctionSQL(_CatalogSchema, "fxGruposDeudoresAutoCobrosTipos", Connection, Transaction);
                fsqlGrupoAutoCobros.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = IdGrupoDeudor;
                DataTable dtPerfiles = new DataTable();
                dtPerfiles = fsqlGrupoAutoCobros.GetTable();
                int idPerfil = 0;

                List<DeudorPerfilAutocobro> perfiles = new List<DeudorPerfilAutocobro>();

                foreach (DataRow item in dtPerfiles.Rows)
                {
                    // The cast needs a non-null int column. A DBNull value throws
                    // InvalidCastException, which is wrapped below.
                    idPerfil = (int)item["IdPerfilAutoCobroTipo"];
                    PerfilAutoCobroTipoService perfilService = new PerfilAutoCobroTipoService(SessionID, Connection, Transaction);
                    PerfilAutoCobroTipoInfo perfil = new PerfilAutoCobroTipoInfo();
                    perfilService.GetDetail(idPerfil, perfil, false);
                    DeudorPerfilAutocobro perDeudor = new DeudorPerfilAutocobro();
                    perDeudor.IdPerfilAutoCobro = idPerfil;
                    perDeudor.Perfil = perfil;
                    perfiles.Add(perDeudor);
                }

                // The list is assigned only after every row has loaded, so on failure the group
                // keeps its existing list.
                grupoDeudor.PerfilesAutoCobro = perfiles;

            }
            catch (Exception ex)
            {
                //Crea y lanza un objeto del tipo BussinesExeption
                throw new BusinessException("Error al obtener los perfiles de autocobranza.", ex);
            }
        }

        #region Constructores
        /// <summary>
        /// 	Inicializa una instancia de <see cref="GrupoDeudorService"/>
        /// </summary>
        /// <param name="connection">coneccion de base de datos</param>
        /// <param name="transaction">transaccion </param>
        /// <param name="sessionID">indentificador de la session en el server</param>
        public GrupoDeudorService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Credit", "GruposDeudores", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        ///  Inicializa una instancia de <see cref="GrupoDeudorService"/>
        /// </summary>
        /// <param name="connection">coneccion de base de datos</param>
        /// <param name="sessionID">indentificador de la session en la base de datos</param>
        public GrupoDeudorService(Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        {

        }
        
        /// <summary>
        /// Inicializa una nueva instancia de <see cref="GrupoDeudorService"/>
        /// </summary>
        /// <param name="sessionID">indetificador de la session en el server</param>
        public GrupoDeudorService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de <see cref="GrupoDeudorService"/>
        /// </summary>
        internal GrupoDeudorService()
            : this(Guid.Empty)
        {
        }

        #endregion

        /// <summary>
        /// Obtiene la información de un objeto.
        /// </summary>
        /// <param name="idGrupoDeudor">ID del identificador</param>
        /// <param name="grupoDeudor">Es un GrupoDeudorInfo que ser llenara con la informacion.</param>
        /// <param name="checkStatus">Comprueba el del dato</param>
        public override void GetDetail(int idGrupoDeudor, GrupoDeudorInfo grupoDeudor, bool checkStatus)
        {
            // base.GetDetail fills ItemInfo, and every read below depends on it.
            base.GetDetail(idGrupoDeudor, grupoDeudor, checkStatus);

            grupoDeudor.Nombre = ItemInfo["Nombre"].ToString();
            // Direct casts require non-null columns of exactly these types. A DBNull value throws
            // InvalidCastException.
            grupoDeudor.IdCFDSerie = (int)ItemInfo["IdCFDSerie"];
            grupoDeudor.LimiteCredito = (decimal)ItemInfo["LimiteCredito"];
            grupoDeudor.AdeudoPrestamo = (decimal)ItemInfo["AdeudoPrestamo"];
            grupoDeudor.IdNotaTipo = (int)ItemInfo["IdNotaTipo"];
            grupoDeudor.DiasCredito = (int)ItemInfo["DiasCredito"];
            grupoDeudor.IdCuenta = (int)ItemInfo["IdCuenta"];
            grupoDeudor.DesgloseIEPS = (bool)ItemInfo["DesgloseIEPS"];
            grupoDeudor.IdContribuyente = (int)ItemInfo["IdContribuyente"];
            // RV is kept so Update can detect changes made by another process since this load.
            grupoDeudor.RV = (byte[])ItemInfo["RV"];

            //Cargar el contribuyente
            if (grupoDeudor.IdContribuyente > 0)
            {
                // The contributor loads only for a positive id. Otherwise Contribuyente stays the
                // empty instance from the constructor.
                ContribuyenteService sContribuyente = new ContribuyenteService(SessionID, Connection, Transaction);
                sContribuyente.GetDetail(grupoDeudor.IdContribuyente, grupoDeudor.Contribuyente, false);
            }
            // Profiles are keyed by Identity from the loaded row, not by the idGrupoDeudor
            // argument.
            LoadAutoCobrosTipos(grupoDeudor.Identity, grupoDeudor);

        }

        /// <summary>
        /// Guarda la informacion del objeto en la base de datos.
        /// </summary>
        /// <param name="grupoDeudor">objeto del tipo GrupoDeudorInfo</param>
        /// <returns></returns>
        public override GrupoDeudorInfo Update(GrupoDeudorInfo grupoDeudor)
        {
            // The contributor is saved first so its identity can be passed as @IdContribuyente. It
            // takes the group's code, branch and company, and it is marked as coming from
            // GruposDeudores.
            ContribuyenteService sContribuyente = new ContribuyenteService(SessionID, Connection, Transaction);
            grupoDeudor.Contribuyente.Code = grupoDeudor.Code;
            grupoDeudor.Contribuyente.IdContribuyenteOrigen = (int)ContribuyenteOrigenTipo.GruposDeudores;
            grupoDeudor.Contribuyente.IdBranch = grupoDeudor.IdBranch;
            grupoDeudor.Contribuyente.IdCompany = grupoDeudor.IdCompany;
            // Contribuyente has no setter, so the saved instance is stored through the internal
            // field.
            grupoDeudor._Contribuyente = sContribuyente.Update(grupoDeudor.Contribuyente);
            grupoDeudor.IdContribuyente = grupoDeudor.Contribuyente.Identity;

            //Parametros de actualizacion
            SPUpdate.Parameters.Add("@Nombre", System.Data.DbType.String).Value = grupoDeudor.Nombre;
            SPUpdate.Parameters.Add("@IdCFDSerie", System.Data.DbType.Int32).Value = grupoDeudor.IdCFDSerie;
            SPUpdate.Parameters.Add("@LimiteCredito", System.Data.DbType.Decimal).Value = grupoDeudor.LimiteCredito;
            SPUpdate.Parameters.Add("@AdeudoPrestamo", System.Data.DbType.Decimal).Value = grupoDeudor.AdeudoPrestamo;
            SPUpdate.Parameters.Add("@IdNotaTipo", System.Data.DbType.Int32).Value = grupoDeudor.IdNotaTipo;
            SPUpdate.Parameters.Add("@DiasCredito", System.Data.DbType.Int32).Value = grupoDeudor.DiasCredito;
            SPUpdate.Parameters.Add("@IdCuenta", System.Data.DbType.Int32).Value = grupoDeudor.IdCuenta;
            SPUpdate.Parameters.Add("@DesgloseIEPS", System.Data.DbType.Boolean).Value = grupoDeudor.DesgloseIEPS;
            SPUpdate.Parameters.Add("@IdContribuyente", System.Data.DbType.Int32).Value = grupoDeudor.IdContribuyente;

            GrupoDeudorInfo grupoDeudorTmp;

            //Verificamos que no haya cambios anteriores en el origen.
            if (grupoDeudor.Identity != 0)
            {
                // For an existing group, the current row is reloaded and compared with the RV held
                // by the caller. A new group, with Identity 0, skips this. The contributor update
                // above has already run when this check throws, so the caller's rollback decides
                // whether that update persists.
                GrupoDeudorInfo grupoAnterior = new GrupoDeudorInfo();
                GetDetail(grupoDeudor.Identity, grupoAnterior, false);

                // Exactly the first 8 bytes are compared. A null RV on either side throws
                // NullReferenceException, and one shorter than 8 bytes throws
                // IndexOutOfRangeException.
                for (int index = 0; index < 8; index++)
                {
                    if (grupoAnterior.RV[index] != grupoDeudor.RV[index])
                        throw new BusinessException("El grupo deudor ya ha sido modificado por otro proceso, refresque la información nuevamente");
                }
            }

            // The returned object's Identity, which is new for a new group, keys the profile
            // writes below.
            grupoDeudorTmp = base.Update(grupoDeudor);

            // Profile State flags are read from the incoming grupoDeudor, not from the object
            // base.Update returned.
            UpdateAutoCobrosTipos(grupoDeudorTmp.Identity, grupoDeudor);

            //Recargamos los datos al detalle
            LoadAutoCobrosTipos(grupoDeudorTmp.Identity, grupoDeudorTmp);

            // The returned group carries profiles reloaded from the database, so the State flags
            // sent in are not carried over.
            return grupoDeudorTmp;

        }

        /// <summary>
        /// Valida la informacion antes de guardarse.
        /// </summary>
        /// <param name="grupoDeudor">objeto GrupoDeudorInfo</param>
        /// <returns></returns>
        protected override bool ValidateInfo(GrupoDeudorInfo grupoDeudor)
        {
            return base.ValidateInfo(grupoDeudor);
        }

        public override GrupoDeudorInfo Create()
        {
            return new GrupoDeudorInfo();
        }
   
        public override GrupoDeudorInfo Create(string json)
        {
            // Each key read below must be present. A missing key makes the indexer return null,
            // and the ToString call or cast on it throws. IdCFDSerie, AdeudoPrestamo, IdNotaTipo
            // and DesgloseIEPS are not read from the JSON. The contributor is built from the
            // nested Contribuyente JSON by a service that has a session and no connection.
            GrupoDeudorInfo grupo = base.Create(json);
            JObject jsonEvent = JObject.Parse(json);
            grupo.Nombre = jsonEvent["Nombre"].ToString();
            grupo.LimiteCredito = (decimal)jsonEvent["LimiteCredito"];
            grupo.DiasCredito = (int)jsonEvent["DiasCredito"];
            grupo.IdCuenta = (int)jsonEvent["IdCuenta"];
            grupo.IdContribuyente = (int)jsonEvent["IdContribuyente"];
            string JSonContribuyente = jsonEvent["Contribuyente"].ToString();
            ContribuyenteService sContribuyente = new ContribuyenteService(SessionID);
            grupo._Contribuyente = sContribuyente.Create(JSonContribuyente);
            return grupo;
        }
    }
}
