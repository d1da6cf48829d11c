/*
 * Gives callers access to ADAM payroll data. Each public method checks the session, opens a
 * connection, hands it to a service object and closes the connection in a finally block.
 * ImportarPolizas and CuentasFaltantes use the default data source, and LoadCompaniasAdam goes
 * through CompaniaService on that same source. The clase, tipo, año and periodo lookups first
 * fetch the ADAM company's name and connection string, register a data source under that name and
 * open that source instead. Connection and Transaction are facade members that each call
 * overwrites, and caught errors go to the inherited HandlException.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.RH
{
    public class ADAMFacade : Facade
    {
        /// <summary>
        /// Holds the service built by the last ImportarPolizas or CuentasFaltantes call; the lookup
        /// methods use local instances instead.
        /// </summary>
        ADAMService Service;

        public void ImportarPolizas(Guid sessionID, int numero_liquidacion, string tipoPolizaADAM, AdamNominaInfo adamNomina)
        {
            // ValidateSession runs outside the try blocks, so whatever it raises is not passed to
            // HandlException and no connection is opened.
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    // The service receives this transaction, so the stored procedure runs inside
                    // it, and Commit is reached only if the service returns without error.
                    Transaction = Connection.BeginTransaction();

                    Service = new ADAMService(sessionID, Connection, Transaction);
                    Service.ImportarPolizas(numero_liquidacion, tipoPolizaADAM, adamNomina);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Catches failures of BeginTransaction, the import or Commit; the exception is
                    // handed to HandlException before the rollback is issued.
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Lists the rows ADAM.fxCuentasFaltantes reports for one payroll run over the default
        /// connection. The result stays null when the call fails and HandlException returns.
        /// </summary>
        public List<CuentaFaltanteADAM> CuentasFaltantes(Guid sessionID, int idEmpresaAdam, string compania, string clase_nomina, string tipo_nomina, string anio, int periodoAdam, string numero_liquidacion, string tipoPolizaADAM)
        {
            List<CuentaFaltanteADAM> cuentasFaltantes = null;

            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                // No transaction is started for this read; the service gets whatever Transaction
                // the facade currently holds.
                Service = new ADAMService(sessionID, Connection, Transaction);
                cuentasFaltantes = Service.CuentasFaltantes(idEmpresaAdam, compania, clase_nomina, tipo_nomina, anio, periodoAdam, numero_liquidacion, tipoPolizaADAM);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return cuentasFaltantes;
        }

        /// <summary>
        /// Registers a data source with the Sql provider under the given name, so that
        /// DataServices.OpenConnection(name) can reach that connection string. A new DataSource
        /// object is built on every call.
        /// </summary>
        private void LoadConnectionAdam(string name, string cadenaConexion)
        {
            try
            {
                DataSource dataSource = new DataSource(name);
                dataSource.Provider = DataProvider.Sql;
                dataSource.ConnectionString = cadenaConexion;
                dataSource.PageSize = 15;

                DataServices.AddDataSource(dataSource);
            } catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reads companies through CompaniaService over the default connection, filtered by ADAM
        /// company id, so no ADAM data source is registered here.
        /// </summary>
        public DataTable LoadCompaniasAdam(Guid sessionID, int idEmpresaAdam)
        {
            ValidateSession(sessionID);

            // Starts as an empty table so callers get zero rows rather than null when loading
            // fails and HandlException returns.
            DataTable dataTable = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();
                
                CompaniaService service = new CompaniaService(sessionID, Connection, Transaction);
                dataTable = service.LoadCompaniasByEmpresaAdam(idEmpresaAdam);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dataTable;
        }

        /// <summary>
        /// Payroll classes come from dbo.fxClaseNominaCBO on the selected ADAM company's
        /// connection, so the company id picks the database that is queried.
        /// </summary>
        public DataTable LoadClaseNominaAdam(Guid sessionID, int idEmpresaAdam)
        {
            ValidateSession(sessionID);

            DataTable dataTable = new DataTable();

            try
            {
                EmpresaAdamFacade facade = new EmpresaAdamFacade();
                EmpresaAdamInfo empresaAdamInfo = facade.GetDetail(sessionID, idEmpresaAdam, true);

                // The company's Nombre doubles as the data source key, so registration and the
                // OpenConnection call below must use the same value.
                LoadConnectionAdam(empresaAdamInfo.Nombre, empresaAdamInfo.CadenaConexion);

                Connection = DataServices.OpenConnection(empresaAdamInfo.Nombre);
                
                ADAMService service = new ADAMService(sessionID, Connection, Transaction);
                dataTable = service.LoadClaseNominaAdam();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dataTable;
        }

        public DataTable LoadTipoNominaAdam(Guid sessionID, int idEmpresaAdam, string claseNomina)
        {
            ValidateSession(sessionID);

            DataTable dataTable = new DataTable();

            try
            {
                EmpresaAdamFacade facade = new EmpresaAdamFacade();
                EmpresaAdamInfo empresaAdamInfo = facade.GetDetail(sessionID, idEmpresaAdam, true);

                LoadConnectionAdam(empresaAdamInfo.Nombre, empresaAdamInfo.CadenaConexion);

                Connection = DataServices.OpenConnection(empresaAdamInfo.Nombre);
                
                ADAMService service = new ADAMService(sessionID, Connection, Transaction);
                dataTable = service.LoadTipoNominaAdam(claseNomina);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dataTable;
        }

        /// <summary>
        /// Returns the years from dbo.fxAnioCBO for one company and payroll type, read over the
        /// ADAM company's own connection.
        /// </summary>
        public DataTable LoadAnios(Guid sessionID, int idEmpresaAdam, string compania, string tipoNomina) {
            ValidateSession(sessionID);
            DataTable dataTable = new DataTable();
            try
            {
                EmpresaAdamFacade facade = new EmpresaAdamFacade();
                EmpresaAdamInfo empresaAdamInfo = facade.GetDetail(sessionID, idEmpresaAdam, true);
                LoadConnectionAdam(empresaAdamInfo.Nombre, empresaAdamInfo.CadenaConexion);
                Connection = DataServices.OpenConnection(empresaAdamInfo.Nombre);
                ADAMService service = new ADAMService(sessionID, Connection, Transaction);
                dataTable = service.LoadAnios(compania, tipoNomina);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dataTable;
        }

        /// <summary>
        /// Returns the periods from dbo.fxPeriodo for one company, payroll type and year; the year
        /// arrives as an int and is sent as an Int32.
        /// </summary>
        public DataTable LoadPeriodos(Guid sessionID, int idEmpresaAdam, string compania, string tipoNomina, int anio) {
            ValidateSession(sessionID);
            DataTable dataTable = new DataTable();
            try
            {
                EmpresaAdamFacade facade = new EmpresaAdamFacade();
                EmpresaAdamInfo empresaAdamInfo = facade.GetDetail(sessionID, idEmpresaAdam, true);
                LoadConnectionAdam(empresaAdamInfo.Nombre, empresaAdamInfo.CadenaConexion);
                Connection = DataServices.OpenConnection(empresaAdamInfo.Nombre);
                ADAMService service = new ADAMService(sessionID, Connection, Transaction);
                dataTable = service.LoadPeriodos(compania, tipoNomina, anio);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dataTable;
        }
        
    }
}
