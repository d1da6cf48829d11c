/*
 * Runs the database calls behind the ADAM payroll features. Each method sets up a stored
 * procedure, table function or SQL text on the connection and transaction the service was built
 * with, runs it, and returns a table, a list, a string or nothing. The service never opens,
 * commits or closes anything: the facade that creates it owns the connection and any transaction,
 * and chooses the database it points at. Exceptions are rethrown as BusinessException with the
 * original as the inner exception. GetPuesto and GetDepartamento differ: they let their own
 * BusinessException through and wrap other errors in a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.RH
{
    public class ADAMService : Service
    {
        public ADAMService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            :base(sessionID, connection, transaction)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Runs ADAM.PolizasImportar once for a whole payroll. The run's identifiers come from
        /// adamNomina, the liquidación number and poliza type come from the caller, and the branch,
        /// user and workstation come from the current session.
        /// </summary>
        public void ImportarPolizas(int numero_liquidacion, string tipoPolizaADAM, AdamNominaInfo adamNomina)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("ADAM", "PolizasImportar", Connection, Transaction);
                // A timeout of 0 is set on this call; for ADO.NET commands, 0 means waiting
                // without a time limit.
                sp.CommandTimeOut = 0;

                sp.Parameters.Add("@IdEmpresaAdam", DbType.Int32).Value = adamNomina.IdEmpresaAdam;
                sp.Parameters.Add("@Compania", DbType.String).Value = adamNomina.Compania;
                sp.Parameters.Add("@clase_nomina", DbType.String).Value = adamNomina.ClaseNomina;
                sp.Parameters.Add("@tipo_nomina", DbType.String).Value = adamNomina.TipoNomina;
                sp.Parameters.Add("@anio", DbType.Int32).Value = adamNomina.Anio;
                sp.Parameters.Add("@periodoAdam", DbType.Int32).Value = adamNomina.Periodo;
                sp.Parameters.Add("@numero_liquidacion", DbType.Int32).Value = numero_liquidacion;
                sp.Parameters.Add("@TipoPolizaAdam", DbType.String).Value = tipoPolizaADAM;

                // These three values are not caller input. They are read from the session, so the
                // procedure receives the branch, user and workstation of whoever ran the import.
                sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = Session.User.IdBranch;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;

                sp.Execute();
            }
            catch (Exception ex)
            {
                // Any failure, including a null adamNomina, is reported as one BusinessException
                // with the cause kept as the inner exception.
                throw new BusinessException("Error al interfazar las pólizas.", ex);
            }
        }

        /// <summary>
        /// Calls ADAM.fxCuentasFaltantes for one payroll run and converts the filled table into
        /// CuentaFaltanteADAM objects with the ToList extension.
        /// </summary>
        public List<CuentaFaltanteADAM> CuentasFaltantes(int idEmpresaAdam, string compania, string clase_nomina, string tipo_nomina, string anio, int periodoAdam, string numero_liquidacion, string tipoPolizaADAM)
        {
            List<CuentaFaltanteADAM> cuentasFaltantes = null;

            try
            {
                FunctionSQL select = new FunctionSQL("ADAM", "fxCuentasFaltantes", Connection, Transaction);

                select.Parameters.Add("@Compania", DbType.String).Value = compania;
                select.Parameters.Add("@clase_nomina", DbType.String).Value = clase_nomina;
                select.Parameters.Add("@tipo_nomina", DbType.String).Value = tipo_nomina;
                select.Parameters.Add("@anio", DbType.Int32).Value = anio;
                select.Parameters.Add("@periodoAdam", DbType.Int32).Value = periodoAdam;
                // The liquidación number arrives as text and is parsed here, so "12" is sent as
                // 12. A non-numeric or empty string throws FormatException and null throws
                // ArgumentNullException, and the catch below turns either into a
                // BusinessException.
                select.Parameters.Add("@numero_liquidacion", DbType.Int32).Value = int.Parse(numero_liquidacion);
                select.Parameters.Add("@TipoPolizaAdam", DbType.String).Value = tipoPolizaADAM;

                DataTable dataTable = new DataTable();
                select.Fill(dataTable);

                cuentasFaltantes = dataTable.ToList<CuentaFaltanteADAM>();

                return cuentasFaltantes;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener listado de cuentas faltantes.", ex);
            }
        }

        /// <summary>
        /// Reads dbo.fxCompaniasCBO without parameters; the rows come from whatever database the
        /// service's connection points at.
        /// </summary>
        public DataTable LoadCompaniasAdam()
        {
            DataTable dataTable = new DataTable();
            try
            {
                FunctionSQL select = new FunctionSQL("dbo", "fxCompaniasCBO", Connection, Transaction);
                dataTable = select.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las compañias de ADAM", ex);
            }
            return dataTable;
        }

        public DataTable LoadClaseNominaAdam()
        {
            DataTable dataTable = new DataTable();
            try
            {
                FunctionSQL select = new FunctionSQL("dbo", "fxClaseNominaCBO", Connection, Transaction);
                dataTable = select.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las clases de nóniman de ADAM", ex);
            }
            return dataTable;
        }

        public DataTable LoadTipoNominaAdam(string claseNomina)
        {
            DataTable dataTable = new DataTable();
            try
            {
                FunctionSQL select = new FunctionSQL("dbo", "fxTipoNominaCBO", Connection, Transaction);
                select.Parameters.Add("@ClaseNomina", DbType.String).Value = claseNomina;
                dataTable = select.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los tipos de nómina de ADAM", ex);
            }
            return dataTable;
        }

        /// <summary>
        /// Reads the RH.fxPeriodicidadPago catalog, the only lookup in this class taken from the RH
        /// schema rather than dbo.
        /// </summary>
        public DataTable LoadPeriodicidadPago()
        {
            DataTable dataTable = new DataTable();
            try
            {
                FunctionSQL select = new FunctionSQL("RH", "fxPeriodicidadPago", Connection, Transaction);
                dataTable = select.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el catálogo de periodos de pago del SAT", ex);
            }
            return dataTable;
        }

        /// <summary>
        /// Returns the table directly from inside the try, so this method creates no empty
        /// placeholder table, unlike the lookups above.
        /// </summary>
        public DataTable LoadAnios(string compania, string tipoNomina)
        {
            try
            {
                FunctionSQL select = new FunctionSQL("dbo", "fxAnioCBO", Connection, Transaction);
                select.Parameters.Add("@Compania", DbType.String).Value = compania;
                select.Parameters.Add("@TipoNomina", DbType.String).Value = tipoNomina;
                return select.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los añios de ADAM", ex);
            }
        }

        public DataTable LoadPeriodos(string compania, string tipoNomina, int anio)
        {
            try
            {
                FunctionSQL select = new FunctionSQL("dbo", "fxPeriodo", Connection, Transaction);
                select.Parameters.Add("@Compania", DbType.String).Value = compania;
                select.Parameters.Add("@TipoNomina", DbType.String).Value = tipoNomina;
                select.Parameters.Add("@Anio", DbType.Int32).Value = anio;
                return select.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los periodos de ADAM", ex);
            }
        }


        /// <summary>
        /// Returns one worker's position description, preferring an active plaza and falling back
        /// to a terminated one.
        /// </summary>
        public string GetPuesto(string compania, string trabajador)
        {
            try
            {
                // OUTER APPLY keeps the worker row even when a lookup finds nothing, and IsNull
                // takes the active plaza's Puesto first. For example, a worker with no row in
                // Plazas but one in trab_plazas_bajas gets the description from trab_plazas_bajas.
                // TOP 1 keeps a single row when several plazas match.
                SentenceSQL select = new SentenceSQL(@"SELECT TOP 1 IsNull(Puesto.Puesto, PuestoBaja.Puesto) AS Puesto
                                                        FROM dbo.trabajadores_grales g
                                                        OUTER APPLY
                                                        (
                                                            SELECT PU.descripcion AS Puesto
                                                            FROM Plazas P
                                                            INNER JOIN Puestos PU WITH(READUNCOMMITTED)
                                                                ON P.Puesto = PU.Puesto
                                                            WHERE P.Compania = g.compania and P.Trabajador = g.trabajador
                                                        ) Puesto
                                                        OUTER APPLY
                                                        (
                                                            SELECT PU.descripcion AS Puesto
                                                            FROM trab_plazas_bajas P
                                                            INNER JOIN Puestos PU WITH(READUNCOMMITTED)
                                                                ON P.Puesto = PU.Puesto
                                                            WHERE P.Compania = g.compania and P.Trabajador = g.trabajador
                                                        ) PuestoBaja
                                                        WHERE g.compania = @Compania AND g.trabajador = @Trabajador", Connection, Transaction);
                select.Parameters.Add("", DbType.String).Value = compania;
                select.Parameters.Add("", DbType.String).Value = trabajador;
                // DBNull here means the worker row was found but neither lookup produced a
                // position; that case becomes a BusinessException naming the worker and the
                // company.
                object resultado = select.GetScalar();
                if (resultado == DBNull.Value)
                {
                    throw new BusinessException(string.Format("No se encontró el puesto del trabajador {0} en la compañía {1}", trabajador, compania));
                }

                return resultado.ToString();
            }
            catch (BusinessException ex)
            {
                // The not-found BusinessException is rethrown here so that the general catch below
                // does not wrap it.
                throw ex;
            }
            catch (Exception ex)
            {
                // Other failures are wrapped in a plain Exception rather than a BusinessException,
                // so callers catching only BusinessException will not see them.
                throw new Exception("Ocurrió un problema al consultar el puesto del trabajador", ex);
            }
        }

        /// <summary>
        /// Returns one worker's department description, read from the grouping data under
        /// agrupacion 'DPTO'.
        /// </summary>
        public string GetDepartamento(string compania, string trabajador)
        {
            try
            {
                // This query has no TOP 1, and the inner query filters by trabajador only, not by
                // company. OUTER APPLY keeps the worker row, so a missing department shows up as
                // DBNull.
                SentenceSQL select = new SentenceSQL(@"SELECT Depto.Depto
                                                        FROM dbo.trabajadores_grales g
                                                        OUTER APPLY
                                                        (
	                                                        SELECT D2.descripcion AS Depto
	                                                        FROM dbo.Rel_Trab_Agr RT2
	                                                        INNER JOIN dbo.Datos_Agr_Trab D2
		                                                        ON RT2.Agrupacion = D2.Agrupacion AND RT2.Dato = D2.Dato
	                                                        WHERE trabajador  = g.trabajador AND RT2.agrupacion  ='DPTO'
                                                        ) Depto
                                                        WHERE g.compania = @Compania AND g.trabajador = @Trabajador", Connection, Transaction);
                select.Parameters.Add("", DbType.String).Value = compania;
                select.Parameters.Add("", DbType.String).Value = trabajador;
                object resultado = select.GetScalar();
                // A worker with no 'DPTO' grouping yields DBNull and is reported as a
                // BusinessException.
                if (resultado == DBNull.Value)
                {
                    throw new BusinessException(string.Format("No se encontró el departamento del trabajador {0} en la compañía {1}", trabajador, compania));
                }

                return resultado.ToString();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new Exception("Ocurrió un problema al consultar el departamento del trabajador", ex);
            }
        }




    }
}
