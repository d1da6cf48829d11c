/*
 * Stores batches of detail rows linked to an ADAM company and passes single rows to the
 * InterfazaIncidenciasADAM procedure. GetEmpleadosInterfazar reads candidate rows for a date range
 * and filters. update saves the header with the number of detail rows and then writes every row.
 * GetDetail and GetDetails read a batch back. The search methods follow the same pattern as
 * EvaluacionKardexService, and LoadConditions turns a "fecha" condition into an @Fecha parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Search;

namespace Miratix.Business.RH
{
    public class InterfazAdamService : Service
    {
        #region Constructors

        /// <summary>
        /// The shorter constructors chain here and pass null for the parts they omit.
        /// </summary>
        public InterfazAdamService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction)
        {

        }

        public InterfazAdamService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public InterfazAdamService(Guid sessionID)
            : this(sessionID, null, null) { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns rows of fxInterfaseADAM for the given range and filters. No transaction is
        /// passed to this function, unlike the other queries in this class, and the dates are sent
        /// with their time part.
        /// </summary>
        public DataTable GetEmpleadosInterfazar(DateTime fechaIni, DateTime fechaFin, int idDepartamento, int idEmpresaAdam, int idSucursal, int idEmpresa)
        {
            FunctionSQL sp = new FunctionSQL("RH", "fxInterfaseADAM", Connection);

            sp.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni;
            sp.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin;
            sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = idDepartamento;
            sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
            sp.Parameters.Add("@IdEmpresaADAM", DbType.Int32).Value = idEmpresaAdam;
            sp.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
            return sp.GetTable();
        }

        public void UpdateDetail(int IdInterfazAdam, List<InterfazAdamDet> Details)
        {
            foreach (InterfazAdamDet record in Details)
            {
                // A new StoredProcedure is built for each record, always on the same connection
                // and transaction.
                StoredProcedure sp = new StoredProcedure("RH", "InterfazAdamDetUPD", Connection, Transaction);

                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = record.ID;
                sp.Parameters.Add("@IdInterfazAdam", DbType.Int32).Value = IdInterfazAdam;
                sp.Parameters.Add("@Fecha", DbType.DateTime).Value = record.Fecha;
                sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = record.IdSucursal;
                sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = record.IdEmpleado;
                sp.Parameters.Add("@CodigoEmpleado", DbType.String).Value = record.CodigoEmpleado;
                sp.Parameters.Add("@Empleado", DbType.String).Value = record.Empleado;
                sp.Parameters.Add("@IdIncidencia", DbType.Int32).Value = record.IdIncidencia;
                sp.Parameters.Add("@Folio", DbType.String).Value = record.Folio;
                sp.Parameters.Add("@IdTurno", DbType.Int32).Value = record.IdTurno;
                sp.Execute();
                record.ID = (int)sp.Parameters["@ID"].Value;
            }
        }

        /// <summary>
        /// Reads the stored detail rows of one batch and maps them into InterfazAdamDet objects.
        /// </summary>
        public List<InterfazAdamDet> GetDetails(int IdInterfazAdam)
        {

            FunctionSQL sp = new FunctionSQL("RH", "fxInterfazAdamDetSEL", Connection, Transaction);
            sp.Parameters.Add("@IdInterfazAdam", DbType.Int32).Value = IdInterfazAdam;
            return DataTableUtils.ToList<InterfazAdamDet>(sp.GetTable());
        }


        /// <summary>
        /// Sends one detail row to InterfazaIncidenciasADAM using the company ID the caller
        /// supplies. Nothing is read back, and det is left unchanged.
        /// </summary>
        public void InterfazarIncidencias(int idEmpresaAdam, InterfazAdamDet det)
        {
            StoredProcedure sp = new StoredProcedure("RH", "InterfazaIncidenciasADAM", Connection, Transaction);    
            sp.Parameters.Add("@IdEmpresaADAM", DbType.Int32).Value = idEmpresaAdam;
            sp.Parameters.Add("@CodigoEmpleado", DbType.String).Value = det.CodigoEmpleado;
            sp.Parameters.Add("@Fecha", DbType.DateTime).Value = det.Fecha;
            sp.Parameters.Add("@IdIncidencia", DbType.Int32).Value = det.IdIncidencia;
            sp.Parameters.Add("@Folio", DbType.String).Value = det.Folio;
            sp.Execute();
        }

        #endregion

        /// <summary>
        /// Same parameter order as the other search methods: LoadConditions first, then the user
        /// and the branch, all against RH.fxInterfazAdamFecha.
        /// </summary>
        public int GetTotalRecords(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            manager.UseLocalCache = false;

            SearchConditionCollection actualConditions = LoadConditions(conditions, parameters);
            parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            return manager.GetTotalRecords("RH.fxInterfazAdamFecha", parameters, idBranch, actualConditions);
        }

        public int GetNumberOfPages(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            manager.UseLocalCache = false;

            SearchConditionCollection actualConditions = LoadConditions(conditions, parameters);
            parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            return manager.GetNumberOfPages("RH.fxInterfazAdamFecha", parameters, idBranch, actualConditions);
        }

        public DataTable Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            manager.UseLocalCache = false;

            SearchConditionCollection actualConditions = LoadConditions(conditions, parameters);
            parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            return manager.Search("RH.fxInterfazAdamFecha", parameters, idBranch, actualConditions, sortOrder, page, pageSize);
        }

        private SearchConditionCollection LoadConditions(SearchConditionCollection conditions, SearchManager.SearchParameterCollection parameters)
        {
            if (conditions != null)
            {
                SearchCondition fechaCondition = conditions.Where(c => c.Field == "fecha").FirstOrDefault();
                if (fechaCondition != null)
                {
                    DateTime fecha = (DateTime)fechaCondition.Value;
                    parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;

                    var actualConditions = new SearchConditionCollection();
                    conditions.ForEach(item =>
                    {
                        if (item.Field != "fecha")
                            actualConditions.Add(item);
                    });
                    return actualConditions;
                }
            }
            return conditions;
        }

        public InterfazAdamInfo update(InterfazAdamInfo info)
        {
            StoredProcedure sp = new StoredProcedure("RH", "InterfazAdamUPD", Connection, Transaction);
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = info.ID;
            sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = info.IdDepartamento;
            sp.Parameters.Add("@IdEmpresaAdam", DbType.Int32).Value = info.IdEmpresaAdam;
            sp.Parameters.Add("@FechaIni", DbType.DateTime).Value = info.FechaIni;
            sp.Parameters.Add("@FechaFin", DbType.DateTime).Value = info.FechaFin;
            sp.Parameters.Add("@Incidencias", DbType.Int32).Value = info.Details.Count;
            // The current user is sent as @UserCreate on every save, not only the first.
            sp.Parameters.Add("@UserCreate", DbType.Int32).Value = Session.User.Identity;
            sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = info.IdSucursal;
            sp.Parameters.Add("@PcUpdate", DbType.String).Value = Session.WorkStation;
            sp.Parameters.Add("@IdJob", DbType.Int32).Value = info.IdJob;
            sp.Execute();

            info.ID = (int)sp.Parameters["@ID"].Value;

            UpdateDetail(info.ID, info.Details);

            return info;
        }


        /// <summary>
        /// Unlike EvaluacionKardexService.GetDetail, an unknown ID returns a new InterfazAdamInfo
        /// with default values instead of throwing.
        /// </summary>
        public InterfazAdamInfo GetDetail(int IdInterfazAdam)
        {
            DataTable dataTable = null;
            InterfazAdamInfo info = new InterfazAdamInfo();

            FunctionSQL function = new FunctionSQL("RH", "fxInterfazAdamSEL", Connection, Transaction);
            // No DbType is given for @ID, unlike the other parameters in this file.
            function.Parameters.Add("@ID").Value = IdInterfazAdam;
            dataTable = function.GetTable();

            if (dataTable.Rows.Count > 0)
            {
                // Only the first row is read. Each value goes through ToString before conversion,
                // so the dates are parsed from text under the current culture. IdSucursal and
                // IdJob are not filled and keep the values InterfazAdamInfo starts with.
                info.ID = Convert.ToInt32(dataTable.Rows[0]["IdInterfazAdam"].ToString());
                info.IdDepartamento = Convert.ToInt32(dataTable.Rows[0]["IdDepartamento"].ToString());
                info.IdEmpresaAdam = Convert.ToInt32(dataTable.Rows[0]["IdEmpresaAdam"].ToString());
                info.FechaIni = Convert.ToDateTime(dataTable.Rows[0]["FechaIni"].ToString()); 
                info.FechaFin = Convert.ToDateTime(dataTable.Rows[0]["FechaFin"].ToString()); 
                info.Details = GetDetails(IdInterfazAdam);
            }
            
            return info;
        }
    }
   
}
