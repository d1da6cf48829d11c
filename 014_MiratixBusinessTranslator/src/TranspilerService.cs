/*
 * Runs a transpilation and keeps its history. Transpiler reads the input dataset through its
 * connector, optionally hands the whole TranspilerInfo to a custom class loaded by reflection,
 * writes the input table through the output dataset's connector, then inserts a history row. The
 * same service also loads combo data, returns the latest history entry for a reference, and
 * supplies the catalog read, update and create steps. Every nested service shares this instance's
 * session, connection and transaction, so all steps of a run work in one unit of work.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Custom;
using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Miratix.Business.Translator
{
    /// <summary>Clase de acceso a datos para Transpiladores</summary>
    public class TranspilerService : CatalogService<TranspilerInfo>
    {
        #region Metodos
        /// <summary>Carga la información del combo</summary>
        public DataTable LoadCbo()
        {
            try
            {
                // Returns the function's table unchanged, for filling combo boxes.
                FunctionSQL function = new FunctionSQL("Translator", "fxTranspilersCBO", Connection, Transaction);
                return function.GetTable();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información", ex);
            }
        }

        /// <summary>Ejecuta el transpilador</summary>
        public void Transpiler(Int32 idTranspiler)
        {
        }

        /// <summary>Ejecuta el transpilador</summary>
        public void Transpiler(TranspilerInfo transpiler)
        {
            try
            {
                // Overwrites the constructor's time so the history covers this run only.
                transpiler.StartDate = DateTime.Now;

                //Datos de entrada
                if (transpiler.DatasetInput == null)
                {
                    // With no supplied dataset and an id of zero or below, input stays null.
                    if (transpiler.IdDatasetInput > 0)
                    {
                        var serviceDatasetInput = new DatasetService(SessionID, Connection, Transaction);
                        // Loads the cached detail and reads its data through the connector in one
                        // call.
                        transpiler.DatasetInput = serviceDatasetInput.ReadData(transpiler.IdDatasetInput);
                    }
                }
                else
                {
                    // A caller-supplied dataset is read with its own IdDriver, Parameters and
                    // Fields, without reloading them from the catalog.
                    var serviceDatasetInput = new DatasetService(SessionID, Connection, Transaction);
                    transpiler.DatasetInput = serviceDatasetInput.ReadData(transpiler.DatasetInput);
                }

                //Transpiler
                if ((transpiler?.CustomClass ?? string.Empty) != string.Empty)
                {
                    // CustomEnsamblado is filled by GetDetail only when IdEnsambladoCustom is
                    // above zero; for an info built by the caller it must be set directly.
                    ITranspilator transpilator = GetCustomClass(transpiler.CustomEnsamblado, transpiler.CustomClass);
                    // The custom class gets the same info object, so any change it makes to
                    // DatasetInput, DatasetOutput or Result is what the output and history steps
                    // use.
                    transpilator.Transpiler(transpiler);
                }

                //Salida de datos
                if (transpiler.DatasetOutput == null)
                {
                    // The output dataset is only loaded, never read, so no connector call happens
                    // for it here.
                    if (transpiler.IdDatasetOutput > 0)
                    {
                        var serviceDatasetOutput = new DatasetService(SessionID, Connection, Transaction);
                        // Taken from the cache detail, with its parameters and fields, ready for
                        // WriteData.
                        transpiler.DatasetOutput = serviceDatasetOutput.GetDetailFromCache(transpiler.IdDatasetOutput);
                    }
                }

                // Covers both a supplied output dataset and one just loaded by id.
                if (transpiler.DatasetOutput != null)
                {
                    var serviceDatasetOutput = new DatasetService(SessionID, Connection, Transaction);
                    // Example: with IdDatasetInput 0 and no supplied input, DatasetInput is null,
                    // so an empty DataTable is written instead.
                    serviceDatasetOutput.WriteData(transpiler.DatasetOutput, transpiler?.DatasetInput?.Data ?? new DataTable());
                }

                // Set before SaveHist, so the recorded time spans the read, custom step and write
                // but not the history insert.
                transpiler.EndDate = DateTime.Now;

                //Save
                SaveHist(transpiler);
            }
            catch (BusinessException ex)
            {
                // Business errors from the datasets, connectors or SaveHist go up unchanged.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure skips SaveHist, so a failed run leaves no history row.
                throw new BusinessException("Error al procesar la información", ex);
            }
        }

        /// <summary>Ensamblado de clase custom</summary>
        ///<param name="ensamblado">Información del ensamblado</param>
        ///<param name="className">Nombre de la clase</param>
        ///<returns></returns>
        private ITranspilator GetCustomClass(EnsambladoInfo ensamblado, String className)
        {
            // The assembly is loaded by name from the given record.
            var assembly = Assembly.Load(ensamblado.AssemblyName);
            // The class name is matched ignoring case; CreateInstance returns null when no type
            // has that name.
            var translator = (ITranspilator)assembly.CreateInstance(className, true);

            return translator;
        }

        /// <summary>Guarda el historico</summary>
        private void SaveHist(TranspilerInfo transpiler)
        {
            try
            {
                // One row is inserted per completed run, on the shared connection and transaction.
                StoredProcedure sp = new StoredProcedure("Translator", "TranspilersHistINS", Connection, Transaction);
                // The output id is seeded with 0; its value after Execute is not read.
                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                // Identity comes from the catalog base class and links the row to its transpiler.
                sp.Parameters.Add("@IdTranspiler", DbType.Int32).Value = transpiler.Identity;
                sp.Parameters.Add("@DataInput", DbType.String).Value = transpiler.DataInput;
                sp.Parameters.Add("@DataOutput", DbType.String).Value = transpiler.DataOuput;
                sp.Parameters.Add("@Referencia", DbType.String).Value = transpiler.Referencia;
                sp.Parameters.Add("@Result", DbType.String).Value = transpiler.Result;
                sp.Parameters.Add("@StartTime", DbType.DateTime).Value = transpiler.StartDate;
                sp.Parameters.Add("@EndTime", DbType.DateTime).Value = transpiler.EndDate;

                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el histórico", ex);
            }
        }

        /// <summary>Obtiene el último registro del histórico</summary>
        public TranspilerHistItem GetLastHist(string referencia)
        {
            try
            {
                // Rows are selected by the execution reference given by the caller.
                FunctionSQL function = new FunctionSQL("Translator", "fxTraspilerHistLast", Connection, Transaction);
                function.Parameters.Add("@Referencia", DbType.String).Value = referencia;
                DataTable dataTable = function.GetTable();

                var results = DataTableUtils.ToList<TranspilerHistItem>(dataTable);
                // Only the first mapped row is returned, or null when the function yields none.
                return results.FirstOrDefault();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el historial", ex);
            }
        }
        #endregion

        #region Constructores
        /// <summary>Constructor de la clase de datos</summary>
        public TranspilerService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("Translator", "Transpilers", sessionID)
        {
            // Kept for every SQL call and handed to each nested dataset and assembly service.
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>Constructor de la clase de datos</summary>
        public TranspilerService(Guid sessionID, IDbConnection connection) :
            this(sessionID, connection, null)
        { }

        /// <summary>Constructor de la clase de datos</summary>
        public TranspilerService(Guid sessionID) :
            this(sessionID, null)
        { }

        /// <summary>Constructor de la clase de datos</summary>
        internal TranspilerService() :
            this(Guid.Empty)
        { }
        #endregion

        #region CatalogService<TranspilerInfo>
        /// <summary>Regresa el detalle de información</summary>
        public override void GetDetail(int idTranspiler, TranspilerInfo transpiler, bool checkStatus)
        {
            // Fills ItemInfo, which every read below depends on.
            base.GetDetail(idTranspiler, transpiler, checkStatus);

            transpiler.Nombre = ItemInfo["Nombre"].ToString();
            // These unboxing casts need int columns with no database null, or InvalidCastException
            // is thrown.
            transpiler.IdDatasetInput = (int)ItemInfo["IdDatasetInput"];
            transpiler.IdDatasetOutput = (int)ItemInfo["IdDatasetOutput"];
            transpiler.DataInput = ItemInfo["DataInput"].ToString();
            transpiler.DataOuput = ItemInfo["DataOuput"].ToString();
            transpiler.IdEnsambladoCustom = (int)ItemInfo["IdEnsambladoCustom"];
            transpiler.CustomClass = ItemInfo["CustomClass"].ToString();

            // The custom assembly is attached only for a positive id; otherwise CustomEnsamblado
            // keeps its previous value.
            if (transpiler.IdEnsambladoCustom > 0)
            {
                var ensambladoService = new EnsambladoService(SessionID, Connection, Transaction);
                transpiler.CustomEnsamblado = ensambladoService.GetDetailFromCache(transpiler.IdEnsambladoCustom);
            }
        }

        /// <summary>Actualizar información</summary>
        public override TranspilerInfo Update(TranspilerInfo transpiler)
        {
            // The datasets, custom assembly record, reference and result are not part of this
            // update, only the stored ids and texts.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = transpiler.Nombre;
            SPUpdate.Parameters.Add("@IdDatasetInput", DbType.Int32).Value = transpiler.IdDatasetInput;
            SPUpdate.Parameters.Add("@IdDatasetOutput", DbType.Int32).Value = transpiler.IdDatasetOutput;
            SPUpdate.Parameters.Add("@DataInput", DbType.String).Value = transpiler.DataInput;
            SPUpdate.Parameters.Add("@DataOuput", DbType.String).Value = transpiler.DataOuput;
            SPUpdate.Parameters.Add("@IdEnsambladoCustom", DbType.Int32).Value = transpiler.IdEnsambladoCustom;
            SPUpdate.Parameters.Add("@CustomClass", DbType.String).Value = transpiler.CustomClass;

            return base.Update(transpiler);
        }

        /// <summary>Valida la información</summary>
        protected override Boolean ValidateInfo(TranspilerInfo transpiler)
        {
            // Adds no checks beyond the base validation.
            return base.ValidateInfo(transpiler);
        }

        /// <summary>Constructor de información</summary>
        public override TranspilerInfo Create()
        {
            // Starts with empty strings and both dates set to the current time.
            return new TranspilerInfo();
        }
        #endregion

    }
}
