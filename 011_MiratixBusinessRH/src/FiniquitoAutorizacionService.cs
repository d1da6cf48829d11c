/*
 * Runs the data access behind finiquito authorizations. Searches go through SearchManager against
 * RH.fxPersonaAutorizacionesLST, detail and lists read RH table functions, and update and delete
 * run RH stored procedures, all on the connection and transaction given at construction.
 * UpdateFiniquitoAutorizacion first calls FiniquitoAutorizacionExist and refuses a change that
 * would duplicate another record's class and user pair. Outside the search methods, failures are
 * rethrown as BusinessException, and ones already of that type pass through unchanged.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;

namespace Miratix.Business.RH
{
    public class FiniquitoAutorizacionService : Service
    {
        /// <summary>
        /// Overload for read-only use that passes a null transaction to the base Service.
        /// </summary>
        public FiniquitoAutorizacionService(Guid sessionID, IDbConnection connection) :
            base(sessionID, connection, null) {
        }

        public FiniquitoAutorizacionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base(sessionID, connection, transaction) {
        }

        /// <summary>
        /// Each of the three search methods builds its own SearchManager with UseLocalCache off and
        /// queries the same function, so the count, the page count and the page all come from one
        /// source.
        /// </summary>
        public int GetTotalRecordsAutorizacion(int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection newConditions = new SearchConditionCollection();
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            manager.UseLocalCache = false;
            return manager.GetTotalRecords("RH.fxPersonaAutorizacionesLST", parameters, idBranch, newConditions);
        }

        public int GetNumberOfPagesAutorizacion(int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection newConditions = new SearchConditionCollection();
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            manager.UseLocalCache = false;
            return manager.GetNumberOfPages("RH.fxPersonaAutorizacionesLST", parameters, idBranch, newConditions);
        }

        public DataTable SearchAutorizacion(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchConditionCollection newConditions = new SearchConditionCollection();
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            manager.UseLocalCache = false;
            return manager.Search("RH.fxPersonaAutorizacionesLST", parameters, idBranch, newConditions, sortOrder, page, pageSize);
        }

        /// <summary>
        /// Reads one record through RH.fxFiniquitosAutorizacionesSEL and copies the first returned
        /// row into a new info object.
        /// </summary>
        public FiniquitoAutorizacionInfo GetDetailFiniquitoAutorizacion(int idFiniquitoAutorizacion)
        {
            try {
                FunctionSQL select = new FunctionSQL("RH", "fxFiniquitosAutorizacionesSEL", Connection, Transaction);

                select.Parameters.Add("@IdFiniquitoAutorizacion", DbType.Int32).Value = idFiniquitoAutorizacion;

                DataTable dataTable = select.GetTable();

                // No row means the id does not exist; this BusinessException passes through the
                // first catch unwrapped.
                if (dataTable.Rows.Count == 0)
                    throw new BusinessException("No se encontró el elemento");

                DataRow row = dataTable.Rows[0];

                FiniquitoAutorizacionInfo info = new FiniquitoAutorizacionInfo();
                // Id columns are cast straight to int, so a DBNull id throws and is wrapped by the
                // general catch. Text columns go through ToString, which turns DBNull into an
                // empty string.
                info.IdFiniquitoAutorizacion = (int)row["IdFiniquitoAutorizacion"];
                info.IdClaseNomina = (int)row["IdClaseNomina"];
                info.IdUsuarioElabora = (int)row["IdUsuarioElabora"];
                info.Autoriza = row["Autoriza"].ToString();
                info.ClaseNomina = row["ClaseNomina"].ToString();
                info.Compania = row["Compania"].ToString();
                info.Elabora = row["Elabora"].ToString();

                return info;
            }
            catch (BusinessException ex) {
                throw ex;
            }
            catch (Exception ex) {
                throw new BusinessException("Ocurrió un problema al consultar la información", ex);
            }
        }

        public void UpdateFiniquitoAutorizacion(FiniquitoAutorizacionInfo info) {
            try {
                // A positive result is taken as the id of a record with the same class and user.
                // For example, editing record 3 while record 7 holds that pair gives idExist 7,
                // which is not 3, so the update is refused. Editing record 7 itself passes.
                int idExist = FiniquitoAutorizacionExist(info.IdClaseNomina, info.IdUsuarioElabora);
                if (idExist > 0 && info.IdFiniquitoAutorizacion != idExist) {
                    throw new BusinessException("Los datos ya existen y se duplicarán");
                }

                // Only the id, class, user and Autoriza are sent; ClaseNomina, Compania and
                // Elabora are not passed to the procedure.
                StoredProcedure update = new StoredProcedure("RH", "FiniquitoAutorizacionesUPD", Connection, Transaction);

                update.Parameters.Add("@IdFiniquitoAutorizacion", DbType.Int32).Value = info.IdFiniquitoAutorizacion;
                update.Parameters.Add("@IdClaseNomina", DbType.Int32).Value = info.IdClaseNomina;
                update.Parameters.Add("@IdUsuarioElabora", DbType.Int32).Value = info.IdUsuarioElabora;
                update.Parameters.Add("@Autoriza", DbType.String).Value = info.Autoriza;

                update.Execute();
            }
            catch (BusinessException ex) {
                throw ex;
            }
            catch (Exception ex) {
                throw new BusinessException("Ocurrió un problema al actualizar la información", ex);
            }
        }

        public DataTable LoadClasesNomina() {
            try {
                FunctionSQL selec = new FunctionSQL("RH", "fxClasesNominasCBO", Connection, Transaction);

                return selec.GetTable();
            }
            catch (Exception ex) {
                throw new BusinessException("Ocurrió un problema al consultar las clases de nómina", ex);
            }
        }

        public DataTable LoadFiniquitosAutoriza()
        {
            try
            {
                FunctionSQL selec = new FunctionSQL("RH", "fxFiniquitosAutorizaCBO", Connection, Transaction);

                return selec.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar las clases de nómina", ex);
            }
        }

        /// <summary>
        /// The scalar is cast directly to int, so the function must return an integer. Null or any
        /// other type ends in the BusinessException below.
        /// </summary>
        public int FiniquitoAutorizacionExist(int idClaseNomina, int idUsuarioElabora) {
            try {
                FunctionSQL select = new FunctionSQL("RH", "fxFiniqutosAutorizacionesExist", Connection, Transaction);

                select.Parameters.Add("@IdClaseNomina", DbType.Int32).Value = idClaseNomina;
                select.Parameters.Add("@IdUsuarioElabora", DbType.Int32).Value = idUsuarioElabora;

                return (int)select.GetScalar();
            }
            catch (Exception ex) {
                throw new BusinessException("Ocurrió un problama al consultar si existe la información", ex);
            }
        }

        /// <summary>
        /// Deletes by id through RH.FiniquitoAutorizacionesDEL with no existence check first; any
        /// failure is wrapped in a BusinessException.
        /// </summary>
        public void DeleteFiniquitoAutorizacion(int idFiniquitoAutorizacion) {
            try {
                StoredProcedure delete = new StoredProcedure("RH", "FiniquitoAutorizacionesDEL", Connection, Transaction);

                delete.Parameters.Add("@IdFiniquitoAutorizacion", DbType.Int32).Value = idFiniquitoAutorizacion;

                delete.Execute();
            }
            catch (Exception ex) {
                throw new BusinessException("Ocurrió un problema al eliminar la autorización", ex);
            }
        }
    }
}
