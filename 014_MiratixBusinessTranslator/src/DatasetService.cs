/*
 * Loads and saves dataset catalog records, and moves table data through a connector chosen at run
 * time. GetDetail fills the record from the base row in ItemInfo, then adds the dataset's
 * parameters and fields through two SQL functions that share this service's connection and
 * transaction. ReadData and WriteData both look up the driver record, load its assembly and create
 * its class by name, then pass the dataset's parameters and fields to that connector. A
 * BusinessException passes through unchanged; any other exception is wrapped in a
 * BusinessException with a message.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Miratix.Business.Translator
{
    /// <summary>Clase de acceso a datos para la gesti´on de datsets</summary>
    public class DatasetService : CatalogService<DatasetInfo>
    {
        #region Metodos
        /// <summary>Regresa los parámetros del dataset</summary>
        public List<ParameterInfo> GetParametros(int idDataset)
        {
            try
            {
                // Runs on the connection and transaction given to the constructor, so the lookup
                // joins the caller's unit of work.
                FunctionSQL function = new FunctionSQL("Translator", "fxParameters", Connection, Transaction);
                function.Parameters.Add("@IdDataset", DbType.Int32).Value = idDataset;

                // Each returned row is mapped to one ParameterInfo by DataTableUtils.ToList,
                // keeping the row order of the function's result.
                return DataTableUtils.ToList<ParameterInfo>(function.GetTable());
            }
            catch (BusinessException ex)
            {
                // Already a business error, so it goes up without a second wrap and keeps its own
                // message.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any lower-level failure, such as a database error, reaches the caller as a
                // BusinessException holding the original as inner exception.
                throw new BusinessException("Error al cargar los parámetros del dataset", ex);
            }
        }

        /// <summary>Regresa los campos del dataset</summary>
        public List<FieldInfo> GetFields(int idDataset)
        {
            try
            {
                // Same pattern as GetParametros, but the fxFields function yields the column
                // definitions the connector reads or writes.
                FunctionSQL function = new FunctionSQL("Translator", "fxFields", Connection, Transaction);
                function.Parameters.Add("@IdDataset", DbType.Int32).Value = idDataset;

                return DataTableUtils.ToList<FieldInfo>(function.GetTable());
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los parámetros del dataset", ex);
            }
        }

        /// <summary>Leer datos</summary>
        public DatasetInfo ReadData(int idDataset)
        {
            // The detail comes from the base cache; the overload below assigns Driver and Data on
            // the very object returned here.
            var dataset = GetDetailFromCache(idDataset);
            return ReadData(dataset);
        }

        /// <summary>Leer datos</summary>
        public DatasetInfo ReadData(DatasetInfo dataset)
        {
            try
            {
                // A new connector instance is created on every call, replacing any Driver already
                // set on the dataset.
                dataset.Driver = GetDriver(dataset.IdDriver);
                if (dataset.AllowSentence)
                {
                    throw new Exception("Functionality not implemented");
                }

                // Reached only when AllowSentence is false; parameters and fields go to the
                // connector as arrays in list order, and its table is stored on the same dataset
                // that is returned.
                dataset.Data = dataset.Driver.Read(dataset.Parameters.ToArray(), dataset.Fields.ToArray());
                return dataset;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Failures from the connector or the driver lookup come back under this single
                // message.
                throw new BusinessException("Error en la lectura de datos", ex);
            }
        }

        /// <summary>Escribir datos</summary>
        public void WriteData(DatasetInfo dataset, DataTable dataTable)
        {
            try
            {
                // Resolves the connector the same way ReadData does, from the dataset's own
                // IdDriver.
                dataset.Driver = GetDriver(dataset.IdDriver);
                if (dataset.AllowSentence)
                {
                    throw new Exception("Functionality not implemented");
                }

                // The given table is written as is; dataset.Data is neither read nor changed here.
                dataset.Driver.Write(dataset.Parameters.ToArray(), dataset.Fields.ToArray(), dataTable);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error en la lectura de datos", ex);
            }
        }

        /// <summary>Obtiene la instancia del conector</summary>
        private IDriver GetDriver(int idDriver)
        {
            // The driver lookup shares this service's session, connection and transaction.
            var driverService = new DriverService(SessionID, Connection, Transaction);
            var driver = driverService.GetDetailFromCache(idDriver);

            // Ensamblado is set by DriverService.GetDetail only when IdEnsamblado is above zero,
            // and the assembly is loaded by its name.
            var assembly = Assembly.Load(driver.Ensamblado.AssemblyName);
            // The class name is matched ignoring case and needs a public parameterless
            // constructor; Assembly.CreateInstance returns null when no type has that name.
            var drive = (IDriver)assembly.CreateInstance(driver.Clase, true);

            return drive;
        }
        #endregion

        #region Constructores
        /// <summary>Constructor de la clase de datos</summary>
        public DatasetService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("Translator", "Datasets", sessionID)
        {
            // Kept for every SQL call and handed on to each nested service this class creates.
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>Constructor de la clase de datos</summary>
        public DatasetService(Guid sessionID, IDbConnection connection) :
            this(sessionID, connection, null)
        { }

        /// <summary>Constructor de la clase de datos</summary>
        public DatasetService(Guid sessionID) :
            this(sessionID, null)
        { }

        /// <summary>Constructor de la clase de datos</summary>
        internal DatasetService() :
            this(Guid.Empty)
        { }
        #endregion

        #region CatalogService<DatasetInfo>
        /// <summary>Regresa el detalle de información</summary>
        public override void GetDetail(int idDataset, DatasetInfo dataset, bool checkStatus)
        {
            // The base call loads the catalog row into ItemInfo, so it must run before the reads
            // below.
            base.GetDetail(idDataset, dataset, checkStatus);

            // A database null in a text column becomes an empty string, since DBNull.ToString
            // returns one.
            dataset.Nombre = ItemInfo["Nombre"].ToString();
            // Unboxing casts need the column to hold exactly an int or bool; a database null
            // throws InvalidCastException.
            dataset.IdDriver = (int)ItemInfo["IdDriver"];
            dataset.AllowSentence = (bool)ItemInfo["AllowSentence"];
            dataset.Sentence = ItemInfo["Sentence"].ToString();

            // Two extra queries per detail load, filling the lists the connector later receives.
            dataset.Parameters = GetParametros(idDataset);
            dataset.Fields = GetFields(idDataset);
        }

        /// <summary>Actualizar información</summary>
        public override DatasetInfo Update(DatasetInfo dataset)
        {
            // Only the four scalar values are sent; the Parameters and Fields lists are not saved
            // by this update.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = dataset.Nombre;
            SPUpdate.Parameters.Add("@IdDriver", DbType.Int32).Value = dataset.IdDriver;
            SPUpdate.Parameters.Add("@AllowSentence", DbType.Boolean).Value = dataset.AllowSentence;
            SPUpdate.Parameters.Add("@Sentence", DbType.String).Value = dataset.Sentence;

            return base.Update(dataset);
        }

        /// <summary>Valida la información</summary>
        protected override Boolean ValidateInfo(DatasetInfo dataset)
        {
            // Adds no checks of its own beyond the base validation.
            return base.ValidateInfo(dataset);
        }

        /// <summary>Constructor de información</summary>
        public override DatasetInfo Create()
        {
            // Starts with empty strings and empty parameter and field lists, as set by the
            // DatasetInfo constructor.
            return new DatasetInfo();
        }
        #endregion        
    }
}
