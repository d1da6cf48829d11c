/*
 * Data access for restructurings: header and detail rows in the Distribution schema. Readers call
 * SQL functions and map the tables to ReestructuraDistributionInfo and
 * ReestructuraDistribucionDetail, loading each header's details with a separate query keyed by
 * IdReestructura. Writers call stored procedures on the service's connection and transaction; the
 * only exception is ReestructuraInsert, which takes its own connection and transaction. No method
 * commits, so the caller owns the transaction. SearchJobs and GetTotalRecorsJobs share
 * LoadConditions, so a page and its count apply the same filters.
 */
using Miratix.Business.Translator;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FensaLin.Custom.Distribucion
{
    public class ReestructuraDistribucionService : Miratix.Kernel.Service
    {
        /// <summary>
        /// The shorter constructors chain here, passing null for the connection and transaction
        /// they lack.
        /// </summary>
        public ReestructuraDistribucionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base(sessionID, connection, transaction)
        {

        }

        public ReestructuraDistribucionService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {

        }

        public ReestructuraDistribucionService(Guid sessionID) : this(sessionID, null, null)
        {

        }

 
        /// <summary>
        /// Writes a new header, then its ADDED or UNCHANGED detail rows under the ID the header
        /// procedure returns. It runs on the connection and transaction passed in, not on the
        /// service's own.
        /// </summary>
        public void ReestructuraInsert(ReestructuraDistributionInfo Info, IDbConnection Connection, IDbTransaction Transaction)
        {
           ReestructuraDistributionInfo ReestructuraInfo = new ReestructuraDistributionInfo();
            try
            {
                StoredProcedure QryCommand = new StoredProcedure("Distribution", "ReestructurasTitUPD", Connection, Transaction);
                // The value sent is the ID of a freshly constructed info, which is 0. The
                // procedure's output replaces it.
                QryCommand.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = ReestructuraInfo.ID;
                QryCommand.Parameters.Add("@Nombre", DbType.String).Value = Info.Nombre;
                QryCommand.Parameters.Add("@Destino", DbType.String).Value = Info.Destino;
                // The status char is sent as a one-character string.
                QryCommand.Parameters.Add("@Estatus", DbType.String).Value = Info.Estatus;
                QryCommand.Parameters.Add("@UserCreate", DbType.Int32).Value = Info.UserCreate;
                QryCommand.Parameters.Add("@UserUpdate", DbType.Int32).Value = Info.UserUpdate;
                QryCommand.Parameters.Add("@CreateDate", DbType.DateTime).Value = Info.CreateDate;
                QryCommand.Parameters.Add("@LastUpdate", DbType.DateTime).Value = Info.LastUpdate;
                QryCommand.Parameters.Add("@PCUpdate", DbType.String).Value = Info.PCUpdate;
                QryCommand.Execute();

                // The new header ID is read back from the output parameter and stored on Info
                // before the details are written. The cast requires the procedure to return an
                // int.
                Info.ID =(int) QryCommand.Parameters["@ID"].Value;

                // Rows in any other state are not written. Each row that is written gets its own
                // procedure call bound to Info.ID.
                Info.ReestructuraDetalle.FindAll(i => i.State == "ADDED" || i.State == "UNCHANGED").ForEach(i =>
                {
                    StoredProcedure QryCommand2 = new StoredProcedure("Distribution", "ReestructurasDetUPD", Connection, Transaction);
                    QryCommand2.Parameters.Add("@IdReestructura", DbType.Int32).Value = Info.ID;

                    QryCommand2.Parameters.Add("@IdCliente", DbType.Int32).Value = i.IdCliente;
                    QryCommand2.Parameters.Add("@CodigoSucursal", DbType.String).Value = i.CodigoSucursal;
                    QryCommand2.Parameters.Add("@CodigoZona", DbType.String).Value = i.CodigoZona;
                    QryCommand2.Parameters.Add("@CodigoRuta", DbType.String).Value = i.CodigoRuta;
                    QryCommand2.Parameters.Add("@CodigoFrecuencia", DbType.String).Value = i.CodigoFrecuencia;
                    Boolean deError=i.Error;
                    i.Error = Convert.ToBoolean(deError ? 1 : 0);
                    // The flag is sent as 1 or 0.
                    QryCommand2.Parameters.Add("@Error", DbType.Boolean).Value = deError ? 1 : 0;
                    QryCommand2.Parameters.Add("@ErrorText", DbType.String).Value = (i.ErrorText != String.Empty) ? i.ErrorText : String.Empty;
                    QryCommand2.Execute();
                });
            }
            catch (Exception ex)
            {
                // Any failure, in the header or in a detail row, surfaces as a BusinessException.
                // Rows already written stay in the caller's transaction.
                throw new BusinessException("Error al insertar información de reestructuras.", ex);
            }
        }

        /// <summary>
        /// Copies the file and date into the transpiler's input parameters, looked up by field
        /// name, then runs the transpiler on this service's connection.
        /// </summary>
        public void EncolarTranspiler(ReestructuraDistribucionFormato info)
        {
            try
            {

                // An input without a FileContent or Fecha parameter just skips that assignment.
                // The file goes in as Base64 text.
                var parter = info.Transpiler.DatasetInput.Parameters.Find(r => r.Field == "FileContent");
                if (parter != null)
                {
                    parter.Value = Convert.ToBase64String(info.File.Content);
                }

                parter = info.Transpiler.DatasetInput.Parameters.Find(r => r.Field == "Fecha");
                if (parter != null)
                {
                    // Formatted with DateTime.ToString(), so the text follows the current culture.
                    parter.Value = info.fecha.ToString();
                }



                // Runs within this service's connection and transaction.
                var trans = new Miratix.Business.Translator.TranspilerService(this.SessionID, this.Connection, this.Transaction);
                trans.Transpiler(info.Transpiler);

            }
            catch (BusinessException ex)
            {
                // BusinessExceptions pass through without another wrapper; all other errors are
                // wrapped below.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other error is wrapped as a BusinessException.
                throw new BusinessException("Error al registrar la tarea del archivo", ex);
            }
        }

        /// <summary>
        /// Headers whose dates fall in the given range, each with its details attached. For n
        /// headers that is n + 1 queries.
        /// </summary>
        public List<ReestructuraDistributionInfo> ReestructuraTituloGET(DateTime fechaInicial, DateTime fechaFinal)
        {

            var lstReestructura = new List<ReestructuraDistributionInfo>();

            try
            {
                FunctionSQL QryCommand = new FunctionSQL("Distribution", "fxReestructurasTitSEL", Connection, Transaction);
                QryCommand.Parameters.Add("@fechaInicial", DbType.DateTime).Value = fechaInicial;
                QryCommand.Parameters.Add("@fechaFinal", DbType.DateTime).Value = fechaFinal;
                
            
                var resultTable = QryCommand.GetTable();
                
                lstReestructura = DataTableUtils.ToList<ReestructuraDistributionInfo>(resultTable);


                foreach (var i in lstReestructura)
                {
                    // Details are looked up by IdReestructura, not by ID.
                    i.ReestructuraDetalle = this.ReestructuraDetalleGET(i.IdReestructura);

                }

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar titulos de las reestructuras.", ex);
            }           

            return lstReestructura;
        }

        /// <summary>
        /// Same as ReestructuraTituloGET, but reads the parameterless fxReestructurasTitSEL_JOB.
        /// The restructuring job uses it.
        /// </summary>
        public List<ReestructuraDistributionInfo> ReestructuraTituloGETJOB()
        {

            var lstReestructura = new List<ReestructuraDistributionInfo>();

            try
            {
                // No parameters are passed; the function itself decides which headers are
                // returned.
                FunctionSQL QryCommand = new FunctionSQL("Distribution", "fxReestructurasTitSEL_JOB", Connection, Transaction);
                

                var resultTable = QryCommand.GetTable();

                lstReestructura = DataTableUtils.ToList<ReestructuraDistributionInfo>(resultTable);


                foreach (var i in lstReestructura)
                {
                    // One detail query per header.
                    i.ReestructuraDetalle = this.ReestructuraDetalleGET(i.IdReestructura);

                }

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar titulos de las reestructuras.", ex);
            }

            return lstReestructura;
        }

        /// <summary>
        /// Returns an empty list when the header has no details. Failures are wrapped as
        /// BusinessException.
        /// </summary>
        public List<ReestructuraDistribucionDetail> ReestructuraDetalleGET(int IdReestructuraTitulo)
        {

            var lstReestructurDetalle = new List<ReestructuraDistribucionDetail>();

            try
            {
                FunctionSQL QryCommand = new FunctionSQL("Distribution", "fxReestructurasDetSEL", Connection, Transaction);
                QryCommand.Parameters.Add("@IdReestructuraTit", DbType.Int32).Value = IdReestructuraTitulo;


                var resultTable = QryCommand.GetTable();

                // Rows are mapped onto ReestructuraDistribucionDetail objects.
                lstReestructurDetalle = DataTableUtils.ToList<ReestructuraDistribucionDetail>(resultTable);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar detalle de la reestructura.", ex);
            }

            return lstReestructurDetalle;
        }

       

        /// <summary>
        /// Updates one existing detail row, identified by IdReestructuraDet, with its codes,
        /// previous IDs and error state.
        /// </summary>
        public void ActualizarReestructuraDetalle(ReestructuraDistribucionDetail resInfo)
        {

            try
            {
                StoredProcedure QryCommand = new StoredProcedure("Distribution", "ReestructurasDetUpdate", Connection, Transaction);

                QryCommand.Parameters.Add("@IdReestructuraDet", DbType.Int32).Value = resInfo.IdReestructuraDet;
                QryCommand.Parameters.Add("@Referencia", DbType.String).Value = resInfo.Referencia;
                // When a value is empty it is sent as an empty string, so every value passes
                // through as it stands.
                QryCommand.Parameters.Add("@CodigoSucursal",DbType.String).Value = ((resInfo.CodigoSucursal == String.Empty)?String.Empty:resInfo.CodigoSucursal);
                QryCommand.Parameters.Add("@CodigoZona", DbType.String).Value = ((resInfo.CodigoZona == String.Empty) ? String.Empty : resInfo.CodigoZona);
                QryCommand.Parameters.Add("@CodigoRuta", DbType.String).Value = ((resInfo.CodigoRuta == String.Empty) ? String.Empty : resInfo.CodigoRuta);
                QryCommand.Parameters.Add("@CodigoFrecuencia", DbType.String).Value = ((resInfo.CodigoFrecuencia == String.Empty) ? String.Empty : resInfo.CodigoFrecuencia);
                QryCommand.Parameters.Add("@IdSucursalAnt", DbType.Int32).Value = resInfo.IdSucursalAnt;
                QryCommand.Parameters.Add("@IdZonaAnt", DbType.Int32).Value = ((resInfo.IdZonaAnt != 0) ? resInfo.IdZonaAnt : 0);
                QryCommand.Parameters.Add("@IdFrecuenciaAnt",DbType.Int32).Value = ((resInfo.IdFrecuenciaAnt != 0) ? resInfo.IdFrecuenciaAnt : 0);
                QryCommand.Parameters.Add("@IdRutaAnt", DbType.Int32).Value = ((resInfo.IdRutaAnt != 0) ? resInfo.IdRutaAnt : 0);
                Boolean deError = resInfo.Error;
                resInfo.Error = Convert.ToBoolean(deError?1:0);
                // The flag is sent as 1 or 0.
                QryCommand.Parameters.Add("@Error", DbType.Boolean).Value =deError? 1:0;
                QryCommand.Parameters.Add("@ErrorText", DbType.String).Value = resInfo.ErrorText;

                QryCommand.Execute();

            }
            catch (Exception ex)
            {
                // Errors are rethrown unwrapped, unlike the other methods of this service, which
                // wrap them in BusinessException.
                throw ex;
            }



        }

        /// <summary>
        /// Counts from fxReestructurasTitSEL, the same source SearchJobs pages over.
        /// </summary>
        public int GetTotalRecorsJobs(int idBranch, SearchConditionCollection conditions)
        {
            // Creación de parámetros
            var parameters = new SearchManager.SearchParameterCollection();
            // Built with local caching turned off.
            var searchManager = new SearchManager(this.SessionID, this.Connection, this.Transaction) { UseLocalCache = false };

            // The fecha bounds become function parameters, and the remaining conditions are
            // applied as search filters.
            var localConditions = LoadConditions(conditions, parameters);

            return searchManager.GetTotalRecords("Distribution.fxReestructurasTitSEL", parameters, idBranch, localConditions);
        }

        public DataTable SearchJobs(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            // Creación de parámetros
            var parameters = new SearchManager.SearchParameterCollection();
            var searchManager = new SearchManager(this.SessionID, this.Connection, this.Transaction) { UseLocalCache = false };

            var localConditions = LoadConditions(conditions, parameters);

            // Pages over the same source as GetTotalRecorsJobs with the same condition split, so
            // the count matches the pages.
            return searchManager.Search("Distribution.fxReestructurasTitSEL", parameters, idBranch, localConditions, sortOrder, page, pageSize);
        }


        private SearchConditionCollection LoadConditions(SearchConditionCollection conditions, SearchManager.SearchParameterCollection parameters)
        {
            var localConditions = new SearchConditionCollection();

            // A null collection yields no parameters and an empty filter list.
            if (conditions != null)
            {
                foreach (var condition in conditions)
                {
                    if (condition.Field == "fecha" && condition.Operator == ConditionOperator.MayorIgual)
                    {
                        // Cast, so the condition value must be a DateTime. A fecha condition with
                        // any other operator falls through to the filter list.
                        parameters.Add("@FechaIni", DbType.DateTime).Value = (DateTime)condition.Value;
                    }
                    else if (condition.Field == "fecha" && condition.Operator == ConditionOperator.MenorIgual)
                    {
                        parameters.Add("@FechaFin", DbType.DateTime).Value = (DateTime)condition.Value;
                    }
                    else
                    {

                        // Kept in its original order for the search manager.
                        localConditions.Add(condition);
                    }
                }
            }

            return localConditions;
        }

    }
}
