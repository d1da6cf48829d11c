/*
 * Reads and saves póliza profiles and their related lists in the Accounting schema, extending the
 * generic catalog service with profile-specific fields. Every command is built on the Connection
 * and Transaction kept by the constructor, so a caller passing one transaction can make several of
 * these calls commit or roll back together; with a null transaction each command stands alone.
 * Most data methods rethrow any exception as a BusinessException with a Spanish message and the
 * original as inner exception. The three search methods go through SearchManager against the
 * function loadPolizasByLote calls, and they do not wrap errors.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Contabilidad
{
    public class PolizaPerfilService : CatalogService<PolizaPerfilInfo>
    {
        #region Methods

        /// <summary>
        /// Runs the parameterless table function fxPolizasTipoCBO and returns its rows unchanged.
        /// </summary>
        public DataTable loadPolizasTipo()
        {
            try
            {
                FunctionSQL PolizasTipoFN = new FunctionSQL("Accounting", "fxPolizasTipoCBO", Connection, Transaction);

                DataTable listaPolizasTipo = PolizasTipoFN.GetTable();

                return listaPolizasTipo;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de tipos de póliza.", ex);
            }
        }

        /// <summary>
        /// Returns the rows of fxPolizaPerfilRacs for one profile id; nothing here checks that the
        /// profile exists.
        /// </summary>
        public DataTable loadRacs(int IdPolizaPerfil)
        {
            try
            {
                FunctionSQL fun = new FunctionSQL("Accounting", "fxPolizaPerfilRacs", Connection, Transaction);
                fun.Parameters.Add("@IdPolizaPerfil", System.Data.DbType.Int32).Value = IdPolizaPerfil;
                DataTable tableRacs = fun.GetTable();

                return tableRacs;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de Racs.", ex);
            }
        }

        public DataTable VariantesList(int idPolizaPerfil)
        {
            try
            {
                FunctionSQL fun = new FunctionSQL("Accounting", "fxVariantesByIdPolizaPerfil", Connection, Transaction);
                fun.Parameters.Add("@IdPolizaPerfil", System.Data.DbType.Int32).Value = idPolizaPerfil;
                DataTable variantesTable = fun.GetTable();
                return variantesTable;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de variantes del perfil de póliza.", ex);
            }
        }

        /// <summary>
        /// Sends one Accounting.VariantesUPD call per row, each with the given profile id; an empty
        /// table sends nothing. Each row must hold Seleccionado as a boolean, IdVariante and
        /// IdEntidad as boxed long values and Alcance as a string. A DBNull or differently typed
        /// value throws InvalidCastException at the cast, which stops the loop and surfaces as a
        /// BusinessException. Rows sent before that point stay applied unless the caller's
        /// transaction is rolled back.
        /// </summary>
        public void VariantesUPD(int idPolizaPerfil, DataTable variantesTable)
        {
            try
            {
                foreach (DataRow registro in variantesTable.Rows)
                {
                    // A new command is built for every row, so no parameters carry over from the
                    // previous row.
                    DbCommand dbc = new DbCommand("Accounting.VariantesUPD", Connection, Transaction);
                    dbc.Parameters.Add("@Seleccionado", System.Data.DbType.Boolean).Value = (bool)registro["Seleccionado"];
                    dbc.Parameters.Add("@IdVariante", System.Data.DbType.Int32).Value = (long)registro["IdVariante"];
                    dbc.Parameters.Add("@IdPolizaPerfil", System.Data.DbType.Int32).Value = idPolizaPerfil;
                    dbc.Parameters.Add("@IdEntidad", System.Data.DbType.Int32).Value = (long)(registro["IdEntidad"]);
                    dbc.Parameters.Add("@Alcance", System.Data.DbType.String).Value = (string)registro["Alcance"];
                    dbc.CommandType = CommandType.StoredProcedure;
                    dbc.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al intentar guardar las variantes del perfil de póliza.", ex);
            }
        }

        /// <summary>
        /// Runs PolizaPerfilPivoteSET with the profile id as its only input from this code.
        /// </summary>
        public void SavePivote(int idPolizaPerfil)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Accounting", "PolizaPerfilPivoteSET", Connection, Transaction);
                sp.Parameters.Add("@IdPolizaPerfil", System.Data.DbType.Int32).Value = idPolizaPerfil;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al intentar guardar las variantes del perfil de póliza.", ex);
            }
        }

        public void CombinacionesUPD(int idPolizaPerfil, DataTable combinacionesTable)
        {
            try
            {
                // An empty table still runs the delete, so no stored combinations are left.
                // The delete must run before the inserts so the rows from this table are the
                // only ones left.
                StoredProcedure spDEL = new StoredProcedure("Accounting", "CombinacionesDEL", Connection, Transaction);
                spDEL.Parameters.Add("@IdPolizaPerfil", System.Data.DbType.Int32).Value = idPolizaPerfil;
                spDEL.Execute();

                if (combinacionesTable.Rows.Count > 0)
                {
                    // Each row becomes one CombinacionesUPD call with the profile id. A DBNull or
                    // mistyped Filtro or IdRacTit throws at the cast after the delete has already
                    // run, so only the caller's transaction can restore the old combinations.
                    foreach (DataRow registro in combinacionesTable.Rows)
                    {
                        DbCommand dbc = new DbCommand("Accounting.CombinacionesUPD", Connection, Transaction);
                        dbc.Parameters.Add("@IdPolizaPerfil", System.Data.DbType.Int32).Value = idPolizaPerfil;
                        dbc.Parameters.Add("@Filtro", System.Data.DbType.String).Value = (string)registro["Filtro"];
                        dbc.Parameters.Add("@IdRacTit", System.Data.DbType.Int32).Value = (long)(registro["IdRacTit"]);
                        dbc.CommandType = CommandType.StoredProcedure;
                        dbc.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al intentar guardar las variantes del perfil de póliza.", ex);
            }
        }

        /// <summary>
        /// Reads the combinations through the CombinacionesSel stored procedure, not through a
        /// table function like the other list methods.
        /// </summary>
        public DataTable CombinacionesList(int idPolizaPerfil)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Accounting", "CombinacionesSel", Connection, Transaction);
                sp.Parameters.Add("@IdPolizaPerfil", System.Data.DbType.Int32).Value = idPolizaPerfil;
                DataTable combinacionesTable = sp.GetTable();
                return combinacionesTable;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de variaciones.", ex);
            }
        }

        /// <summary>
        /// Passes both the user id and the branch id to fxPolizasPerfilesByUsuario; the search
        /// methods below page over that same function.
        /// </summary>
        public DataTable loadPolizasByLote(int idSucursal, int idUsuario)
        {
            try
            {
                FunctionSQL fun = new FunctionSQL("Accounting", "fxPolizasPerfilesByUsuario", Connection, Transaction);
                fun.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = idUsuario;
                fun.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = idSucursal;
                DataTable combinacionesTable = fun.GetTable();
                return combinacionesTable;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de variaciones.", ex);
            }
        }

        /// <summary>
        /// No check for an existing pairing of profile and user is made here; the insert procedure
        /// receives both ids as given.
        /// </summary>
        public void AddUser(int idPolizaPerfil, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Accounting", "PolizaPerfilUsuarioINS", Connection, Transaction);
                sp.Parameters.Add("@IdPolizaPerfil", System.Data.DbType.Int32).Value = idPolizaPerfil;
                sp.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar el usuario  al perfil de poliza.", ex);
            }
        }
        /// <summary>
        /// Ellimina el acceso de un perfil de poliza a un Usuario.
        /// </summary>
        /// <param name="idPolizaPerfil">Id del Perfil de poliza</param>
        /// <param name="idUsuario">Id del Usuario</param>
        public void RemoveUser(int idPolizaPerfil, int idUsuario)
        {
            try
            {
                StoredProcedure fun = new StoredProcedure("Accounting", "PolizaPerfilUsuarioDEL", Connection, Transaction);
                fun.Parameters.Add("@IdPolizaPerfil", System.Data.DbType.Int32).Value = idPolizaPerfil;
                fun.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = idUsuario;
                fun.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el usuario del Perfil de Poliza.", ex);
            }
        }

        /// <summary>
        /// The result table is created before the try so Fill can add rows to it. If filling fails,
        /// the exception is rethrown and the partly filled table is never returned.
        /// </summary>
        public DataTable LoadAccess(int idPolizaPerfil)
        {
            DataTable permisos = new DataTable();
            try
            {
                // This call gets the connection and the transaction, like the other methods.
                FunctionSQL fun = new FunctionSQL("Accounting", "fxPolizasPerfilesUsuarios", Connection, Transaction);
                fun.Parameters.Add("@IdPolizaPerfil", System.Data.DbType.Int32).Value = idPolizaPerfil;
                fun.Fill(permisos);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener datos de los usuarios del perfil de poliza.", ex);
            }
            return permisos;
        }

        /// <summary>
        /// Counts the matching rows for a branch. Unlike the page-count and search methods, this
        /// one turns UseLocalCache on.
        /// </summary>
        public int GetTotalRecordsPerfilByUsaurio(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = true;
            return searchManager.GetTotalRecords("Accounting.fxPolizasPerfilesByUsuario", idBranch, conditions);
        }

        /// <summary>
        /// No page size is passed here, so the page count rests on SearchManager's own page size.
        /// </summary>
        public int GetNumberOfPagesPerfilByUsaurio(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            return searchManager.GetNumberOfPages("Accounting.fxPolizasPerfilesByUsuario", idBranch, conditions);
        }

        /// <summary>
        /// Returns one page of rows; the conditions, sort order, page and pageSize go to
        /// SearchManager unchanged.
        /// </summary>
        public DataTable SearchPerfilByUsaurio(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchManager searchManager = new SearchManager(SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            return searchManager.Search("Accounting.fxPolizasPerfilesByUsuario", idBranch, conditions, sortOrder, page, pageSize);
        }

        #endregion Methods

        #region Constructors

        /// <summary>
        /// Every constructor ends here. The base catalog service gets the Accounting schema, the
        /// PolizasPerfiles name and the session id, and then the connection and transaction are
        /// kept for the methods above. The shorter overloads pass null for the transaction, then
        /// for the connection, and the internal one also uses Guid.Empty as the session id.
        /// </summary>
        public PolizaPerfilService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("Accounting", "PolizasPerfiles", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public PolizaPerfilService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public PolizaPerfilService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal PolizaPerfilService()
            : this(Guid.Empty)
        {
        }

        #endregion Constructors

        #region Methods: Base

        /// <summary>
        /// The reads below use ItemInfo as the base call leaves it, so that call must come first.
        /// The casts unbox directly, so a DBNull or a column of another type, such as a bigint read
        /// as long, throws InvalidCastException. Pivote and IdDocumentoTipo are written into the
        /// underscore fields rather than set through properties.
        /// </summary>
        public override void GetDetail(int idPolizaPerfil, PolizaPerfilInfo polizaPerfil, bool checkStatus)
        {
            base.GetDetail(idPolizaPerfil, polizaPerfil, checkStatus);
            polizaPerfil.Nombre = ItemInfo["Nombre"].ToString();
            polizaPerfil.IdPolizaTipo = (int)ItemInfo["IdPolizaTipo"];
            polizaPerfil.IdVistaContable = (int)ItemInfo["IdVistaContable"];
            polizaPerfil.Modalidad = (string)ItemInfo["Modalidad"];
            polizaPerfil.Variante = (bool)ItemInfo["Variante"];
            polizaPerfil._Pivote = (string)ItemInfo["Pivote"];
            polizaPerfil._IdDocumentoTipo = (int)ItemInfo["IdDocumentoTipo"];
            polizaPerfil.Rango = (string)ItemInfo["Rango"];
            polizaPerfil.IdWorkflowStep = (int)ItemInfo["IdWorkflowStep"];
            polizaPerfil.IdRacFijo= (int)ItemInfo["IdRacFijo"];            
        }

        /// <summary>
        /// The profile's own parameters must be on SPUpdate before base.Update runs it. Pivote and
        /// IdDocumentoTipo are not among the parameters set here.
        /// </summary>
        public override PolizaPerfilInfo Update(PolizaPerfilInfo polizaPerfil)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = polizaPerfil.Nombre;
            SPUpdate.Parameters.Add("@IdPolizaTipo", DbType.Int32).Value = polizaPerfil.IdPolizaTipo;
            SPUpdate.Parameters.Add("@IdVistaContable", DbType.Int32).Value = polizaPerfil.IdVistaContable;
            SPUpdate.Parameters.Add("@Modalidad", DbType.String).Value = polizaPerfil.Modalidad;
            SPUpdate.Parameters.Add("@Variante", DbType.Boolean).Value = polizaPerfil.Variante;
            SPUpdate.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = polizaPerfil.IdWorkflowStep;
            SPUpdate.Parameters.Add("@Rango", DbType.String).Value = polizaPerfil.Rango;
            SPUpdate.Parameters.Add("@IdRacFijo", DbType.Int32).Value = polizaPerfil.IdRacFijo;           
            return base.Update(polizaPerfil);
        }

        /// <summary>
        /// Adds no checks of its own; only the base validation applies.
        /// </summary>
        protected override bool ValidateInfo(PolizaPerfilInfo polizaPerfil)
        {
            return base.ValidateInfo(polizaPerfil);
        }

        /// <summary>
        /// Returns a fresh profile with the defaults of PolizaPerfilInfo's constructor; nothing is
        /// read from the database.
        /// </summary>
        public override PolizaPerfilInfo Create()
        {
            return new PolizaPerfilInfo();
        }

        #endregion Methods: Base
    }
}
