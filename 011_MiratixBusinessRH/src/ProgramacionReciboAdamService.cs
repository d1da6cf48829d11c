/*
 * Schedules and tracks payroll receipt runs for a branch: each run is stored as a document in the
 * RH ProgramacionesRecibosAdam tables, and a background job is queued to execute it.
 * GenerarProgramacion saves a type "R" run from payroll data plus its receipt substitutions.
 * GenerarDescargaComprobantes clones an existing run as a type "D" run due immediately. Both
 * enqueue under RH_PROGRAMACION_ADAM with the run's Identity as the job reference. Other methods
 * read back the run's job, its generated receipt file, its substitutions, and a comparison table
 * that GenerarComparativoPDF renders as a PDF. Each query built here reuses the service's
 * Connection and Transaction, and helper services created inside receive the same pair.
 */
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Search;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Servicio de negocios para ProgramacionReciboAdam.
    /// </summary>
    public class ProgramacionReciboAdamService : DocumentService<ProgramacionReciboAdamInfo, ProgramacionReciboAdamDetail>
    {

        /// <summary>
        /// Funcion para generar la programación.
        /// </summary>
        /// <param name="idSucursal">Sucursal</param>
        /// <param name="nominaAdam">Informacion de la nomina</param>
        public void GenerarProgramacion(int idSucursal, NominaAdamInfo nominaAdam)
        {

            // Any BusinessException raised by a step is rethrown as is. Any other exception is
            // wrapped in a BusinessException with a scheduling message, so callers of this method
            // only see BusinessException.
            try
            {
                // A fresh info object is filled from the payroll's Nomina header and its
                // scheduling flags. FechaProgramacion, copied from the payroll's Fecha, later
                // becomes the job's ScheduleDate.
                ProgramacionReciboAdamInfo programacion = Create();
                programacion.ClaseNomina = nominaAdam.Nomina.ClaseNomina;
                programacion.TipoNomina = nominaAdam.Nomina.TipoNomina;
                programacion.Anio = nominaAdam.Nomina.Anio;
                programacion.Periodo = nominaAdam.Nomina.Periodo;
                programacion.Compania = nominaAdam.Nomina.Compania;
                programacion.FechaProgramacion = nominaAdam.Fecha;
                programacion.Cancelar = nominaAdam.ProCancelar;
                programacion.Generar = nominaAdam.ProGenerar;
                programacion.Timbrar = nominaAdam.ProTimbrar;
                programacion.Enviar = nominaAdam.ProEnviar;
                programacion.IdSucursal = idSucursal;
                programacion.IdEmpresaAdam = nominaAdam.Nomina.IdEmpresaAdam;
                // Tipo "R" marks a receipt run. GenerarDescargaComprobantes stores "D" in the same
                // table and queues through the same job name, so Tipo is what tells the two kinds
                // apart.
                programacion.Tipo = "R";

                // Update returns the saved object. Its Identity and FechaSys are needed afterwards
                // as the key for substitution rows and as the job reference, so this call must
                // come before both steps.
                programacion = Update(programacion);

                //Se actualizan las sustituciones
                if (nominaAdam.Sustituciones != null)
                {
                    // Each substitution becomes one row through the INS procedure, keyed by the
                    // run's Identity and FechaSys pair and carrying the original receipt id and
                    // the substitute employee. A null list skips this step, and an empty list
                    // inserts nothing.
                    foreach (SustitucionInfo sustitucion in nominaAdam.Sustituciones)
                    {
                        UpdateProgramacionRecibosAdamSustitucion(programacion.Identity, programacion.FechaSys, sustitucion.IdReciboNominaAdam, sustitucion.Empleado);
                    }
                }

                //Se encola la tarea de la programación
                JobService _JobService = new JobService(this.SessionID, this.Connection, this.Transaction);
                // The job carries the run's Identity as Reference and the fixed "PROGRAMACION"
                // parameter. ScheduleDate comes from FechaProgramacion, so the job is scheduled
                // for the date chosen on the payroll.
                Job job = new Job();
                // ReferenceDate records the moment the job was built, which can differ from
                // ScheduleDate.
                job.ReferenceDate = DateTime.Now;
                job.Parameters = "PROGRAMACION";
                job.Reference = programacion.Identity;
                job.ScheduleDate = programacion.FechaProgramacion;  
                // The JobService shares this session, connection and transaction, so the enqueued
                // job and the saved run are written through the same transaction.
                _JobService.EnqueueJob("RH_PROGRAMACION_ADAM", job);
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Ocurrió un problema al generar la programación de la nómina", e);
            }
        }

        /// <summary>
        /// Función genera la programación para tuberia de descarga.
        /// </summary>
        /// <param name="idProgramacionRef">Identificador de la programación de referencia</param>
        public string GenerarDescargaComprobantes(string idProgramacionRef)
        {
            // Same exception handling as GenerarProgramacion: a BusinessException passes through,
            // and anything else is wrapped with a download-specific message.
            try
            {
                // The reference run supplies the payroll keys and the branch. GetDetail casts each
                // stored column, so a reference row missing a value in any typed column fails
                // here, and that failure reaches the caller as a BusinessException.
                ProgramacionReciboAdamInfo programacionRef = GetDetail(idProgramacionRef);
                ProgramacionReciboAdamInfo programacion = Create();
                programacion.ClaseNomina = programacionRef.ClaseNomina;
                programacion.TipoNomina = programacionRef.TipoNomina;
                programacion.Anio = programacionRef.Anio;
                programacion.Periodo = programacionRef.Periodo;
                programacion.Compania = programacionRef.Compania;
                // FechaProgramacion is the current time, so the job queued below is due right away
                // rather than at a future date. The Cancelar, Generar, Timbrar and Enviar flags,
                // IdEmpresaAdam and Observacion are not copied; they keep whatever the new object
                // from Create holds.
                programacion.FechaProgramacion = DateTime.Now;
                programacion.Tipo = "D";
                programacion.IdSucursal = programacionRef.IdSucursal;

                // The row is saved through a separate service instance built on the same session,
                // connection and transaction, so the insert runs inside the caller's transaction.
                ProgramacionReciboAdamService _service = new ProgramacionReciboAdamService(this.SessionID, this.Connection, this.Transaction);
                programacion = _service.Update(programacion);

                //Se encola la tarea de la programación
                JobService _JobService = new JobService(this.SessionID, this.Connection, this.Transaction);
                // The job mirrors the one in GenerarProgramacion: fixed "PROGRAMACION" parameter,
                // the new run's Identity as Reference, and ScheduleDate equal to its
                // FechaProgramacion.
                Job job = new Job();
                job.Parameters = "PROGRAMACION";
                job.ReferenceDate = DateTime.Now;
                job.Reference = programacion.Identity;
                job.ScheduleDate = programacion.FechaProgramacion;
                _JobService.EnqueueJob("RH_PROGRAMACION_ADAM", job);

                // Returns the new download run's Identity so the caller can follow it, for example
                // through GetProgramacionReciboAdmaJob or GetFileToDownload.
                return programacion.Identity;
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Ocurrió un problema al generar la programación de descarga de recibos", e);
            }
        }

        /// <summary>
        /// Funcion para obtener la de programacion de recibos de la tabla de jobs
        /// </summary>
        /// <param name="idProgrmacion">Indentificador de la programación</param>
        /// <returns>Identificador del job</returns>
        public int GetProgramacionReciboAdmaJobId(string idProgrmacion)
        {
            try
            {
                // The scalar from fxProgramacionReciboAdamJob is unboxed straight to int, so the
                // function has to return an Int32. Any other type raises InvalidCastException,
                // which the catch wraps like every other failure here.
                FunctionSQL _function = new FunctionSQL("RH", "fxProgramacionReciboAdamJob", this.Connection, this.Transaction);
                _function.Parameters.Add("@IdProgramacion", DbType.String).Value = idProgrmacion;
                Object _value = _function.GetScalar();

                // A DBNull result maps to 0. GetProgramacionReciboAdmaJob passes that 0 on to
                // JobService.GetDetail unchanged.
                if (_value == DBNull.Value)
                    return 0;
                else
                    return (int)_value;
            }
            catch (Exception e)
            {
                throw new BusinessException("Ocurrió un problema al consular el identificiador de la tarea", e);
            }
        }

        /// <summary>
        /// Funcion para consultar el Job de una programacion
        /// </summary>
        /// <param name="idProgramacion">Identificador de la programación</param>
        /// <returns>Información de la tarea</returns>
        public Job GetProgramacionReciboAdmaJob(string idProgramacion)
        {
            try
            {
                // The job id is looked up first and then loaded in full by a JobService sharing
                // this connection and transaction. What comes back for a 0 id depends on
                // JobService.GetDetail.
                int _idJob = GetProgramacionReciboAdmaJobId(idProgramacion);
                JobService _JobService = new JobService(this.SessionID, this.Connection, this.Transaction);
                return _JobService.GetDetail(_idJob);
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Ocurrió un problema al consular el identificiador de la tarea", e);
            }
        }

        /// <summary>
        /// Función para validar si existe programacion
        /// </summary>
        /// <param name="idProgramacion">Identificador de la programacion</param>
        /// <param name="fecha">Fecha</param>
        /// <param name="compania">Compania</param>
        /// <param name="claseNomina">CLase de la nomina</param>
        /// <param name="tipoNomina">Tipo de la nomina</param>
        /// <param name="anio">Año</param>
        /// <param name="periodo">Periodo</param>
        /// <returns>Verdadero si la programación existe</returns>
        public bool ExisteProgramacion(string idProgramacion, DateTime fecha,
            string compania, string claseNomina, string tipoNomina, int anio, int periodo)
        {
            try
            {
                // The caller's idProgramacion is sent as @IdReferencia together with the date and
                // the five payroll keys. ValidateInfo calls this with the document's own Identity
                // and FechaSys.
                FunctionSQL _function = new FunctionSQL("RH", "fxProgramacionesRecibosAdamExist", this.Connection, this.Transaction);
                _function.Parameters.Add("@IdReferencia", DbType.String).Value = idProgramacion;
                _function.Parameters.Add("@Fecha", DbType.Date).Value = fecha;
                _function.Parameters.Add("@ClaseNomina", DbType.String).Value = claseNomina;
                _function.Parameters.Add("@TipoNomina", DbType.String).Value = tipoNomina;
                _function.Parameters.Add("@Anio", DbType.Int32).Value = anio;
                _function.Parameters.Add("@Periodo", DbType.Int32).Value = periodo;
                _function.Parameters.Add("@Compania", DbType.String).Value = compania;
                Object _value = _function.GetScalar();

                // A DBNull result counts as no existing run. Otherwise the scalar must be a boxed
                // bool, or the cast throws and the catch wraps it.
                if (_value == DBNull.Value)
                    return false;
                else
                    return (bool)_value;
            }
            catch (Exception e)
            {
                throw new BusinessException("Ocurrió un problema al consultar la programación", e);
            }
        }


        /// <summary>
        /// Función para actualizar el registro de errores des las bolsas de Adam.
        /// </summary>
        /// <param name="programacion">Información de la programación.</param>
        /// <param name="idEmpleado">Identicidador del empleado</param>
        /// <param name="registro">Identificador del registro</param>
        /// <param name="proceso">Identificador del proceso (recibo, timbre, cancelar...)</param>
        public void UpdateError(ProgramacionReciboAdamInfo programacion, int idEmpleado, String registro, String proceso)
        {
            // Builds one error row for the run and writes it immediately through UpdateDetail on
            // this service's connection and transaction. The row is keyed by the run's Identity
            // and FechaSys, the same pair used for substitution rows.
            ProgramacionReciboAdamDetail programacionDetail = CreateDetail();
            programacionDetail.IdProgramacionReciboAdam = programacion.Identity;
            programacionDetail.FechaProgramacionReciboAdam = programacion.FechaSys;
            // Fecha keeps only today's date, while Hora keeps the full current timestamp. The two
            // values come from separate DateTime.Now reads.
            programacionDetail.Fecha = DateTime.Now.Date;
            programacionDetail.Hora = DateTime.Now;
            programacionDetail.IdEmpleado = idEmpleado;
            programacionDetail.Registro = registro;
            programacionDetail.Proceso = proceso;
            UpdateDetail(programacion, programacionDetail);
        }


        /// <summary>
        /// Función para obtener el comparativo de registro en Adam contra la tabla RecibosNominaAdamInfo
        /// </summary>
        /// <param name="programacion">Información de la programación</param>
        /// <returns>Tabla con la Información</returns>
        public DataTable GetComparativoReciboNominAdamInfo(ProgramacionReciboAdamInfo programacion)
        {
            try
            {
                // All six filters come from the run, including IdEmpresaAdam, which
                // GenerarDescargaComprobantes does not copy from its reference run. The returned
                // table feeds the Comparativo data source in GenerarComparativoPDF.
                StoredProcedure _sp = new StoredProcedure("RH", "ComparativoRecibosNominaAdam", this.Connection, this.Transaction);
                _sp.Parameters.Add("@Anio", DbType.Int32).Value = programacion.Anio;
                _sp.Parameters.Add("@Periodo", DbType.Int32).Value = programacion.Periodo;
                _sp.Parameters.Add("@TipoNomina", DbType.String).Value = programacion.TipoNomina;
                _sp.Parameters.Add("@ClaseNomina", DbType.String).Value = programacion.ClaseNomina;
                _sp.Parameters.Add("@Compania", DbType.String).Value = programacion.Compania;
                _sp.Parameters.Add("@IdEmpresaAdam", DbType.Int32).Value = programacion.IdEmpresaAdam;
                return _sp.GetTable();
            }
            catch (Exception e)
            {
                throw new BusinessException("Ocurrió un problema al consultar el comparativo de recibos de adam", e);
            }
        }

        /// <summary>
        /// Obtiene el archivo de recibos generado por la programación.
        /// </summary>
        /// <param name="idProgramacion">Identificador de la programación.</param>
        /// <returns>Contenido del archivo.</returns>
        public byte[] GetRecibosToDownload(string idProgramacion)
        {
            try
            {
                ProgramacionReciboAdamInfo _info = this.GetDetail(idProgramacion);
                // The file name comes from the schedule's Observacion. It is resolved on disk
                // under the file server's pdf/recibo folder, where DownloadRecibo writes it.
                string ruta = Path.Combine(Server.FileServerPath, "pdf", "recibo", _info.Observacion);
                // A missing file raises a BusinessException. The first catch rethrows it
                // unwrapped, so the caller gets the not-found message rather than the generic
                // download error.
                if (File.Exists(ruta))
                {
                    // The whole file is read into memory and returned as a single byte array.
                    return File.ReadAllBytes(ruta);
                }
                else
                    throw new BusinessException("No se encontró el archivo para descargar");
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Ocurrió un problema al descargar los recibos de nómina", e);
            }
        }

        /// <summary>
        /// Obtiene la ruta de descarga del archivo de la programación.
        /// </summary>
        /// <param name="idProgramacion">Identificador de la programación.</param>
        /// <returns>Ruta del archivo.</returns>
        public string GetFileToDownload(string idProgramacion)
        {
            try
            {
                // fxProgramacionFileToDownload supplies only the file name. The method prefixes a
                // web path that uses the same pdf/recibo subfolders that GetRecibosToDownload
                // reads from disk.
                FunctionSQL _function = new FunctionSQL("RH", "fxProgramacionFileToDownload", this.Connection, this.Transaction);
                _function.Parameters.Add("@IdProgramacion", DbType.String).Value = idProgramacion;
                Object _value = _function.GetScalar();

                // For example, a scalar of "nomina.pdf" yields
                // "/file-server/pdf/recibo/nomina.pdf". A DBNull result throws a
                // BusinessException, which the catch below passes through unwrapped.
                if (_value == DBNull.Value)
                    throw new BusinessException("Ocurrió un problema al consultar la programación");
                else
                    return "/file-server/pdf/recibo/" + _value.ToString();
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Ocurrió un problema al consultar la programación", e);
            }
        }

        /// <summary>
        /// Función para consultar los errores de una programación.
        /// </summary>
        /// <param name="idProgramacion">Identificador de la programación.</param>
        /// <returns>Información de los errores.</returns>
        public DataTable GetErrorProgramacion(string idProgramacion)
        {
            try
            {
                return null;
            }
            catch (Exception e)
            {
                throw new BusinessException("Ocurrió un problema al consultar la programación", e);
            }
        }

        /// <summary>
        ///  Función para consultar las sustituciones de una programación de recibos.
        /// </summary>
        /// <param name="idProgramacion">Identificador de la programación.</param>
        /// <param name="fecha">Fecha de la programación.</param>
        /// <returns>Tabla con la información.</returns>
        public DataTable GetProgramacionRecibosAdamSustitucion(string idProgramacion, DateTime fecha)
        {
            try
            {
                // Substitutions are found by the run's Identity and FechaSys, the same pair
                // written by UpdateProgramacionRecibosAdamSustitucion. Callers must therefore pass
                // the stored FechaSys and not FechaProgramacion.
                FunctionSQL _function = new FunctionSQL("RH", "fxProgramacionRecibosAdamSustituciones", this.Connection, this.Transaction);
                _function.Parameters.Add("@IdProgramacionReciboAdam", DbType.String).Value = idProgramacion;
                _function.Parameters.Add("@FechaSys", DbType.DateTime).Value = fecha;
                return _function.GetTable();
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al consultar las sustituciones de recibos", e);
            }
        }

        /// <summary>
        /// Función para actualizar la información de las sustituciones de recibos.
        /// </summary>
        /// <param name="idProgramacion">Identificador de la programación.</param>
        /// <param name="fecha">Fecha de la programación.</param>
        /// <param name="idReciboNominaAdam">Identificador del recibo original.</param>
        /// <param name="empleado">Clave del empleado de laa sustitución</param>
        public void UpdateProgramacionRecibosAdamSustitucion(string idProgramacion, DateTime fecha, string idReciboNominaAdam, string empleado)
        {
            try
            {
                // Inserts one substitution row per call through the INS procedure.
                // GenerarProgramacion calls this once for each entry in the payroll's
                // Sustituciones, right after saving the run.
                StoredProcedure _sp = new StoredProcedure("RH", "ProgramacionesRecibosAdamSustitucionINS", this.Connection, this.Transaction);
                _sp.Parameters.Add("@IdProgramacionReciboAdam", DbType.String).Value = idProgramacion;
                _sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = fecha;
                _sp.Parameters.Add("@IdReciboNominaAdam", DbType.String).Value = idReciboNominaAdam;
                _sp.Parameters.Add("@Empleado", DbType.String).Value = empleado;
                _sp.Execute();
            }
            catch (BusinessException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al actualizar las sustituciones de recibos", e);
            }
        }

        /// <summary>
        /// Renders the receipt comparison for a stored run as PDF bytes. It loads the run, resolves
        /// the company name from IdEmpresaAdam, Compania and IdSucursal, fetches the comparison
        /// table, and feeds both to the embedded ComparativoRecibo report. Any failure, including a
        /// BusinessException from the helpers, is wrapped in a new BusinessException.
        /// </summary>
        public byte[] GenerarComparativoPDF(string idProgramacion)
        {
            try
            {
                ProgramacionReciboAdamInfo _info = this.GetDetail(idProgramacion);
                CompaniaService _serviceCompania = new CompaniaService(this.SessionID, this.Connection, this.Transaction);
                CompaniaInfo _infoCompania = _serviceCompania.GetCompaniaByEmpresaAdam(_info.IdEmpresaAdam, _info.Compania, _info.IdSucursal);
                DataTable _comparativo = this.GetComparativoReciboNominAdamInfo(_info);

                LocalReport _Reporte = new LocalReport();
                // The report definition is loaded by its full resource name from this assembly.
                // Moving or renaming the .rdlc file means updating this string.
                _Reporte.ReportEmbeddedResource = "Miratix.Business.RH.Reportes.ComparativoRecibo.rdlc";

                List<ReportParameter> _Parametros = new List<ReportParameter>();
                // Parameter names must match those declared in the report, since LocalReport
                // rejects unknown parameters. Anio and Periodo are converted with ToString because
                // ReportParameter values are strings.
                _Parametros.Add(new ReportParameter("Compania", _infoCompania.Nombre));
                _Parametros.Add(new ReportParameter("ClaseNomina", _info.ClaseNomina));
                _Parametros.Add(new ReportParameter("TipoNomina", _info.TipoNomina));
                _Parametros.Add(new ReportParameter("Anio", _info.Anio.ToString()));
                _Parametros.Add(new ReportParameter("Periodo", _info.Periodo.ToString()));
                _Reporte.SetParameters(_Parametros);
                // The data source name Comparativo must match the dataset name defined in the
                // report definition, or rendering fails.
                _Reporte.DataSources.Add(new ReportDataSource("Comparativo", _comparativo));
                _Reporte.Refresh();

                string _type = string.Empty;
                string _encoding = string.Empty;
                string _extension = string.Empty;

                // The device settings request a 9 by 11 inch page with every margin set to zero.
                string deviceInfo = "<DeviceInfo>" +
                    "  <OutputFormat>PDF</OutputFormat>" +
                    "  <PageWidth>9in</PageWidth>" +
                    "  <PageHeight>11in</PageHeight>" +
                    "  <MarginTop>0.0in</MarginTop>" +
                    "  <MarginLeft>0.0in</MarginLeft>" +
                    "  <MarginRight>0.0in</MarginRight>" +
                    "  <MarginBottom>0.0in</MarginBottom>" +
                    "</DeviceInfo>";

                Warning[] _Waning;
                string[] streams;
                // Render also fills out parameters for mime type, encoding, extension, streams and
                // warnings. None of them are read afterwards; only the byte array is returned,
                // after the report is disposed.
                var _pdf = _Reporte.Render("PDF", deviceInfo, out _type, out _encoding, out _extension, out streams, out _Waning);
                _Reporte.Dispose();

                return _pdf;
            }
            catch (Exception e)
            {
                throw new BusinessException("Ocurrió un problema al consultar el comparativo de nómina.", e);
            }
        }

        #region Apply Search

        /// <summary>
        /// Carga el total de registros filtrados en busqueda avanzada.
        /// </summary>
        /// <param name="idBranch"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public override int GetTotalRecords(int idBranch, SearchConditionCollection conditions)
        {
            // Builds the parameter set shared with GetNumberOfPages and Search: date bounds from
            // LoadConditions, then the session user's Identity and the branch. The conditions
            // themselves are not forwarded, and the filter collection passed on is a new empty
            // one, so only fechaSys bounds narrow the result.
            SearchConditionCollection _filters;
            SearchManager.SearchParameterCollection _parameters = new SearchManager.SearchParameterCollection();
            SearchManager _search = new SearchManager(SessionID, Connection, Transaction);
            _search.UseLocalCache = false;
            this.LoadConditions(conditions, _parameters);
            _parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            _parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            _filters = new SearchConditionCollection();
            return _search.GetTotalRecords("RH.fxProgramacionRecibosAdamDetail", _parameters, idBranch, _filters);
        }

        /// <summary>
        /// Carga el número de páginas en filtro avanzado.
        /// </summary>
        /// <param name="idBranch"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public override int GetNumberOfPages(int idBranch, SearchConditionCollection conditions)
        {
            // Must stay in step with GetTotalRecords and Search, so the page count is computed
            // over the same rows Search returns.
            SearchConditionCollection _filters;
            SearchManager.SearchParameterCollection _parameters = new SearchManager.SearchParameterCollection();
            SearchManager _search = new SearchManager(SessionID, Connection, Transaction);
            _search.UseLocalCache = false;
            this.LoadConditions(conditions, _parameters);
            _parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            _parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            _filters = new SearchConditionCollection();
            return _search.GetNumberOfPages("RH.fxProgramacionRecibosAdamDetail", _parameters, idBranch, _filters);
        }

        /// <summary>
        /// carga los registros en busqueda avanzada.
        /// </summary>
        /// <param name="idBranch"></param>
        /// <param name="conditions"></param>
        /// <param name="sortOrder"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override DataTable Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            // Sorting and paging are handed to SearchManager over
            // RH.fxProgramacionRecibosAdamDetail, with exactly the parameters the two count
            // methods use.
            SearchConditionCollection _filters;
            SearchManager.SearchParameterCollection _parameters = new SearchManager.SearchParameterCollection();
            SearchManager _search = new SearchManager(SessionID, Connection, Transaction);
            _search.UseLocalCache = false;
            this.LoadConditions(conditions, _parameters);
            _parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            _parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            _filters = new SearchConditionCollection();
            return _search.Search("RH.fxProgramacionRecibosAdamDetail", _parameters, idBranch, _filters, sortOrder, page, pageSize);
        }

        /// <summary>
        /// Carga los parámentros temporales .
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="parameters"></param>
        private void LoadConditions(SearchConditionCollection conditions, SearchManager.SearchParameterCollection parameters)
        {
            // Turns fechaSys conditions into function parameters: a MayorIgual condition becomes
            // @FechaIni and a MenorIgual condition becomes @FechaFin. Conditions on other fields
            // or with other operators add nothing. For example, the pair fechaSys >= X and
            // fechaSys <= Y yields @FechaIni = X and @FechaFin = Y. Value must hold a DateTime, or
            // the cast throws.
            List<SearchCondition> _removeConditions = new List<SearchCondition>();
            foreach (SearchCondition _condition in conditions)
            {
                if (_condition.Field == "fechaSys" && _condition.Operator == ConditionOperator.MayorIgual)
                {
                    parameters.Add("@FechaIni", DbType.DateTime).Value = (DateTime)_condition.Value;
                }
                else if (_condition.Field == "fechaSys" && _condition.Operator == ConditionOperator.MenorIgual)
                {
                    parameters.Add("@FechaFin", DbType.DateTime).Value = (DateTime)_condition.Value;
                }
            }

            foreach (SearchCondition _condition in _removeConditions)
            {
                conditions.Remove(_condition);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Registers the RH schema, the header and detail tables, the document type and the key
        /// column with the base. It then stores the connection and transaction that every query
        /// built in this class reuses.
        /// </summary>
        public ProgramacionReciboAdamService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("RH", "ProgramacionesRecibosAdam", "ProgramacionesRecibosAdamDet", "PROGRAMACION_RECIBO_ADAM", "IdProgramacion", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Chains to the full constructor with a null transaction.
        /// </summary>
        public ProgramacionReciboAdamService(Guid sessionID, IDbConnection connection) :
            this(sessionID, connection, null)
        {

        }

        /// <summary>
        /// Chains with a null connection as well as a null transaction.
        /// </summary>
        public ProgramacionReciboAdamService(Guid sessionID) :
            this(sessionID, null)
        {
        }

        /// <summary>
        /// Chains with Guid.Empty as the session id.
        /// </summary>
        internal ProgramacionReciboAdamService() :
            this(Guid.Empty)
        {
        }

        #endregion

        #region Create
        /// <summary>
        /// Crea un objeto de la clase ProgramacionReciboAdamInfo.
        /// </summary>
        /// <returns>Retorna el objeto creado.</returns>
        public override ProgramacionReciboAdamInfo Create()
        {
            // Returns an object with no fields set. GenerarProgramacion and
            // GenerarDescargaComprobantes fill it before calling Update.
            ProgramacionReciboAdamInfo _info
                = new ProgramacionReciboAdamInfo();

            return _info;
        }
        #endregion

        #region GetDetail
        /// <summary>
        /// Obtiene la información del objeto y la carga a ProgramacionReciboAdamInfo
        /// </summary>
        /// <param name="documentId">Identificador del objeto a obtener.</param>
        /// <returns>Información de la programación.</returns>
        public override ProgramacionReciboAdamInfo GetDetail(string documentId)
        {
            // base.GetDetail runs first, and the values below are read from DocInfo afterwards.
            // Each column is unboxed to its exact type, so a column with no value or a different
            // type fails the cast. FechaAfectacion is read as DateTimeOffset, matching the DbType
            // used for it in Update.
            ProgramacionReciboAdamInfo programacionReciboAdam = base.GetDetail(documentId);
            programacionReciboAdam.FechaAfectacion = (DateTimeOffset)this.DocInfo["FechaAfectacion"];
            programacionReciboAdam.ClaseNomina = this.DocInfo["ClaseNomina"].ToString();
            programacionReciboAdam.TipoNomina = this.DocInfo["TipoNomina"].ToString();
            programacionReciboAdam.Anio = (int)this.DocInfo["Anio"];
            programacionReciboAdam.Periodo = (int)this.DocInfo["Periodo"];
            programacionReciboAdam.Compania = this.DocInfo["Compania"].ToString();
            programacionReciboAdam.FechaProgramacion = (DateTime)this.DocInfo["FechaProgramacion"];
            programacionReciboAdam.Cancelar = (bool)this.DocInfo["Cancelar"];
            programacionReciboAdam.Generar = (bool)this.DocInfo["Generar"];
            programacionReciboAdam.Timbrar = (bool)this.DocInfo["Timbrar"];
            programacionReciboAdam.Enviar = (bool)this.DocInfo["Enviar"];
            programacionReciboAdam.IdBeneficiario = (int)this.DocInfo["IdBeneficiario"];
            programacionReciboAdam.IdPresupuesto = (int)this.DocInfo["IdPresupuesto"];
            programacionReciboAdam.IdCategoriaPresupuestal = (int)this.DocInfo["IdCategoriaPresupuestal"];
            programacionReciboAdam.IdEmpresaAdam = (int)this.DocInfo["IdEmpresaAdam"];
            programacionReciboAdam.Recibos = (int)this.DocInfo["Recibos"];
            programacionReciboAdam.Tipo = this.DocInfo["Tipo"].ToString();
            programacionReciboAdam.Observacion = this.DocInfo["Observacion"].ToString();

            return programacionReciboAdam;
        }
        #endregion

        #region Update
        /// <summary>
        /// Guarda la información del objeto en la base de datos
        /// </summary>
        /// <param name="programacionReciboAdam">Objeto a guardar.</param>
        public override ProgramacionReciboAdamInfo Update(ProgramacionReciboAdamInfo programacionReciboAdam)
        {
            // Every persisted field is added to SPUpdate before base.Update runs. This list has to
            // mirror the columns read in GetDetail, so a saved run reads back unchanged.
            this.SPUpdate.Parameters.Add("@FechaAfectacion", System.Data.DbType.DateTimeOffset).Value = programacionReciboAdam.FechaAfectacion;
            this.SPUpdate.Parameters.Add("@ClaseNomina", System.Data.DbType.String).Value = programacionReciboAdam.ClaseNomina;
            this.SPUpdate.Parameters.Add("@TipoNomina", System.Data.DbType.String).Value = programacionReciboAdam.TipoNomina;
            this.SPUpdate.Parameters.Add("@Anio", System.Data.DbType.Int32).Value = programacionReciboAdam.Anio;
            this.SPUpdate.Parameters.Add("@Periodo", System.Data.DbType.Int32).Value = programacionReciboAdam.Periodo;
            this.SPUpdate.Parameters.Add("@Compania", System.Data.DbType.String).Value = programacionReciboAdam.Compania;
            this.SPUpdate.Parameters.Add("@FechaProgramacion", System.Data.DbType.DateTime).Value = programacionReciboAdam.FechaProgramacion;
            this.SPUpdate.Parameters.Add("@Cancelar", System.Data.DbType.Boolean).Value = programacionReciboAdam.Cancelar;
            this.SPUpdate.Parameters.Add("@Generar", System.Data.DbType.Boolean).Value = programacionReciboAdam.Generar;
            this.SPUpdate.Parameters.Add("@Timbrar", System.Data.DbType.Boolean).Value = programacionReciboAdam.Timbrar;
            this.SPUpdate.Parameters.Add("@Enviar", System.Data.DbType.Boolean).Value = programacionReciboAdam.Enviar;
            this.SPUpdate.Parameters.Add("@IdBeneficiario", System.Data.DbType.Int32).Value = programacionReciboAdam.IdBeneficiario;
            this.SPUpdate.Parameters.Add("@IdPresupuesto", System.Data.DbType.Int32).Value = programacionReciboAdam.IdPresupuesto;
            this.SPUpdate.Parameters.Add("@IdCategoriaPresupuestal", System.Data.DbType.Int32).Value = programacionReciboAdam.IdCategoriaPresupuestal;
            this.SPUpdate.Parameters.Add("@IdEmpresaAdam", System.Data.DbType.Int32).Value = programacionReciboAdam.IdEmpresaAdam;
            this.SPUpdate.Parameters.Add("@Recibos", System.Data.DbType.Int32).Value = programacionReciboAdam.Recibos;
            this.SPUpdate.Parameters.Add("@Tipo", System.Data.DbType.String).Value = programacionReciboAdam.Tipo;
            this.SPUpdate.Parameters.Add("@Observacion", System.Data.DbType.String).Value = programacionReciboAdam.Observacion;

            // Status is sent as @IdStatus, the only parameter here whose name differs from its
            // property.
            this.SPUpdate.Parameters.Add("@IdStatus", System.Data.DbType.Int32).Value = programacionReciboAdam.Status;
            return base.Update(programacionReciboAdam);
        }
        #endregion

        #region CreateDetail
        /// <summary>
        /// Crea un objeto de la clase ProgramacionReciboAdamDetail.
        /// </summary>
        /// <returns>Retorna el objeto creado.</returns>
        public override ProgramacionReciboAdamDetail CreateDetail()
        {
            return new ProgramacionReciboAdamDetail();
        }
        #endregion

        #region UpdateDetail
        /// <summary>
        /// Actualiza los detalles de la informacion
        /// </summary>
        /// <param name="document">Programación.</param>
        /// <param name="docDetail">Detalles.</param>
        protected override void UpdateDetail(ProgramacionReciboAdamInfo document, ProgramacionReciboAdamDetail docDetail)
        {
            // Writes one detail row through ProgramacionesRecibosAdamDetUPD. The key comes from
            // the detail's own IdProgramacionReciboAdam and FechaProgramacionReciboAdam, which
            // UpdateError fills from the run's Identity and FechaSys.
            StoredProcedure _sp = new StoredProcedure("RH", "ProgramacionesRecibosAdamDetUPD", this.Connection, this.Transaction);
            _sp.Parameters.Add("@IdProgramacionReciboAdam", DbType.String).Value = docDetail.IdProgramacionReciboAdam;
            _sp.Parameters.Add("@FechaProgramacionReciboAdam", DbType.DateTime).Value = docDetail.FechaProgramacionReciboAdam;
            _sp.Parameters.Add("@Fecha", DbType.DateTime).Value = docDetail.Fecha;
            _sp.Parameters.Add("@Hora", DbType.DateTime).Value = docDetail.Hora;
            _sp.Parameters.Add("@IdEmpleado", DbType.String).Value = docDetail.IdEmpleado;
            _sp.Parameters.Add("@Registro", DbType.String).Value = docDetail.Registro;
            _sp.Parameters.Add("@Proceso", DbType.String).Value = docDetail.Proceso;
            _sp.Execute();
        }
        #endregion

        #region ApplyActivity
        protected override void ApplyActivity(ProgramacionReciboAdamInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }
        #endregion

        #region CancelActivity
        protected override void CancelActivity(ProgramacionReciboAdamInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }
        #endregion

        #region ValidateInfo
        protected override bool ValidateInfo(ProgramacionReciboAdamInfo document)
        {
            // Rejects a run whose reference, date and payroll keys already count as existing
            // according to fxProgramacionesRecibosAdamExist. This check runs before the base
            // checks, and a failure inside ExisteProgramacion also surfaces as a
            // BusinessException.
            if(ExisteProgramacion(document.Identity, document.FechaSys, document.Compania, document.ClaseNomina, document.TipoNomina, document.Anio, document.Periodo))
                throw new BusinessException("La programación de nómina ya existe");

            return base.ValidateInfo(document);
        }
        #endregion
    }
}
