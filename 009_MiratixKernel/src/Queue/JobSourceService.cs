using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;

namespace Miratix.Kernel.Queue
{
    /// <summary>
    /// Implementa los métodos para el manejo de la información de JobSource
    /// </summary>
    public class JobSourceService : CatalogService<JobSourceInfo>
    {

        #region Methods

        /// <summary>
        /// Carga la configuración de las fuentes de los jobs.
        /// </summary>
        public List<JobSourceInfo> LoadSources()
        {
            List<JobSourceInfo> items = new List<JobSourceInfo>();

            try
            {
                FunctionSQL fxSources = new FunctionSQL("dbo", "fxJobOrigenesList", Connection, Transaction);

                // ID 0 is passed to list every source rather than a single one.
                fxSources.Parameters.Add("@Id", DbType.Int32).Value = 0;
                DataTable results = fxSources.GetTable();
                foreach (DataRow result in results.Rows)
                {
                    int idJobSource=(int)result["ID"];
                    // A separate service instance is created per row on the same connection and
                    // transaction, so cache lookups share this instance's database context.
                    JobSourceService jobSourceService = new JobSourceService(SessionID, Connection, Transaction);
                    JobSourceInfo jobSource = jobSourceService.GetDetailFromCache(idJobSource);
                    items.Add(jobSource);
                }

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la configuración de las colas de procesos.", ex);
            }

            return items;
      
        }
        /// <summary>
        /// Obtiene la información del origen de trabajos desde Cache.
        /// </summary>
        /// <param name="codigo">Código del origen de trabajos a consultar.</param>
        /// <returns>Información del origen de trabajos.</returns>
        public JobSourceInfo GetDetailFromCache(string codigo)
        {
            try
            {
                // The second argument 0 is the branch passed to the code lookup.
                int id = CodeToID(codigo, 0);

                return GetDetailFromCache(id);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el origen de trabajo del cache", ex);
            }
        }

        /// <summary>
        /// Resolves a source code to its ID with branch 0; EnqueueJob treats a result of zero or
        /// less as not found.
        /// </summary>
        public int GetID(string codigo)
        {
            return CodeToID(codigo, 0);
        }

        /// <summary>
        /// Carga los registros no procesados del origen de trabajos.
        /// </summary>
        /// <param name="sourceTag">Etiqueta del origen de trabajos.</param>
        /// <param name="fechaInicial">Fecha de inicio.</param>
        /// <param name="fechaFinal">Fecha final.</param>
        public List<JobItem> LoadJobQueue(string sourceTag,DateTimeOffset fechaInicial,DateTimeOffset fechaFinal)
        {
            try
            {
                FunctionSQL fxSales = new FunctionSQL("dbo", "fxJobQueueByTag", Connection, Transaction);

                fxSales.Parameters.Add("@SourceTag", DbType.String).Value = sourceTag;
                fxSales.Parameters.Add("@FechaIni", DbType.DateTimeOffset).Value = fechaInicial;
                fxSales.Parameters.Add("@FechaFin", DbType.DateTimeOffset).Value = fechaFinal;

                DataTable result = fxSales.GetTable();

                // Columns are mapped onto JobItem by property name, so renamed result columns
                // leave fields at their defaults.
                List<JobItem> items=DataTableUtils.ToList<JobItem>(result);

                return items;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la cola de procesos.", ex);
            }
        }

        /// <summary>
        /// Searches queue entries by numeric source ID, using a different function from the tag
        /// overload.
        /// </summary>
        public List<JobItem> LoadJobQueue(int idJobOrigen, DateTimeOffset fechaInicial, DateTimeOffset fechaFinal)
        {
            try
            {
                FunctionSQL fxSales = new FunctionSQL("dbo", "fxJobQueueSearch", Connection, Transaction);

                fxSales.Parameters.Add("@IdJobOrigen", DbType.Int32).Value = idJobOrigen;
                fxSales.Parameters.Add("@FechaIni", DbType.DateTimeOffset).Value = fechaInicial;
                fxSales.Parameters.Add("@FechaFin", DbType.DateTimeOffset).Value = fechaFinal;

                DataTable result = fxSales.GetTable();

                List<JobItem> items = DataTableUtils.ToList<JobItem>(result);

                return items;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la cola de procesos.", ex);
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="JobSourceService"/>.
        /// </summary>
        /// <param name="sessionID">Guid de la sesión.</param>
        /// <param name="connection">Conexión a utilizar.</param>
        /// <param name="transaction">Transacción con la que se trabajará.</param>
        public JobSourceService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "JobOrigenes", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="JobSourceService"/>.
        /// </summary>
        /// <param name="sessionID">Guid de la sesión.</param>
        /// <param name="connection">Conexión a utilizar.</param>
        public JobSourceService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="JobSourceService"/>.
        /// </summary>
        /// <param name="sessionID">Guid de la sesión.</param>
        public JobSourceService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="JobSourceService"/>.
        /// </summary>
        internal JobSourceService()
            : this(Guid.Empty)
        {
        }

        #endregion

        /// <summary>
        /// Carga la información de un origen de trabajos.
        /// </summary>
        /// <param name="idJobSource">Índice del origen de trabajos a consultar.</param>
        /// <param name="jobSource">Almacena la información cargada</param>
        /// <param name="checkStatus">Determina si en la consulta se filtran los registros según su estatus</param>
        public override void GetDetail(int idJobSource, JobSourceInfo jobSource, bool checkStatus)
        {
            // The base call loads the row into ItemInfo, so the extra columns below must be read
            // after it.
            base.GetDetail(idJobSource, jobSource, checkStatus);
            jobSource.Nombre= ItemInfo["Nombre"].ToString();
            jobSource.IdEnsamblado = (int)ItemInfo["IdEnsamblado"]; 
            jobSource.Clase = ItemInfo["Clase"].ToString();
            jobSource.MaxReintentos = (int)ItemInfo["MaxReintentos"];
            
        }

        /// <summary>
        /// Actualiza la información de un origen de trabajos.
        /// </summary>
        /// <param name="jobSource">Información del origen de trabajos.</param>
        /// <returns>Información actualizada del origen de trabajos.</returns>
        public override JobSourceInfo Update(JobSourceInfo jobSource)
        {
            // The extra columns are added before the base Update, which runs the procedure with
            // them.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = jobSource.Nombre;
            SPUpdate.Parameters.Add("@IdEnsamblado", DbType.Int32).Value = jobSource.IdEnsamblado;
            SPUpdate.Parameters.Add("@Clase", DbType.String).Value = jobSource.Clase;
            SPUpdate.Parameters.Add("@MaxReintentos", DbType.Int32).Value = jobSource.MaxReintentos;

            return base.Update(jobSource);
        }

        /// <summary>
        /// Valida los datos de un origen de trabajos antes de que se realice la operación.
        /// </summary>
        /// <param name="jobSource">Datos del origen de trabajos a validar.</param>
        /// <returns>El resultado de la validación.</returns>
        protected override bool ValidateInfo(JobSourceInfo jobSource)
        {
            bool isValid = base.ValidateInfo(jobSource);

            return isValid;
        }

        /// <summary>
        /// Crea una instancia a la información del origen de trabajos
        /// </summary>
        /// <returns>Instancia de la clase JobSourceInfo</returns>
        public override JobSourceInfo Create()
        {
            return new JobSourceInfo();
        }

        public List<JobSourceInfo> LoadJobBySchedule(int idJobSchedule)
        {
            try
            {
                List<JobSourceInfo> jobSources = new List<JobSourceInfo>();
                FunctionSQL fx = new FunctionSQL("dbo", "fxJobSchedulesLST", Connection, Transaction);

                fx.Parameters.Add("@IdSchedule", DbType.Int32).Value = idJobSchedule;
                DataTable results = fx.GetTable();
                foreach (DataRow result in results.Rows)
                {
                    // Each schedule row references a source by IdJobOrigen; full details come from
                    // the cache.
                    int idJobSource = (int)result["IdJobOrigen"];
                    JobSourceService jobSourceService = new JobSourceService(SessionID, Connection, Transaction);
                    JobSourceInfo jobSource = jobSourceService.GetDetailFromCache(idJobSource);
                    jobSources.Add(jobSource);
                }

                return jobSources;
            }
            catch (BusinessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar la inforamción de jobs", ex);
            }
        }
    }
}
