/*
 * Exposes company-level accounting operations, such as fiscal regimes, exercises and periods, by
 * opening a connection on each call and delegating to EmpresaService. Read methods replace the
 * inherited Service property with a service bound to the new connection and return its table or
 * list. Write methods build a local service bound to a transaction from
 * DataServices.BeginTransaction, commit it, and then report true. A failure during a write is
 * rolled back and rethrown to the outer catch, so HandlException sees each error once, and the
 * connection is closed in finally on every path.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Represents the remote with business description information for "EmpresaInfo" Entities.
    /// </summary>
    public class EmpresaFacade : CatalogFacade<EmpresaInfo, EmpresaService>
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public EmpresaFacade() : base(new EmpresaService()) { }



        public List<RegimenFiscal> LoadRegimenesFiscales(Guid sessionID, int idEmpresa)
        {
            
            // This is checked outside the try block, so anything it throws reaches the caller
            // without passing through HandlException or the finally.
            ValidateSession(sessionID);
            // Remains null when loading fails and HandlException returns normally.
            List<RegimenFiscal> lista = null;
            try
            {
                Connection = DataServices.OpenConnection();
                // Service is replaced with an instance bound to this call's connection, because an
                // EmpresaService built by its parameterless constructor carries an empty session
                // and a null connection.
                Service = new EmpresaService(sessionID, Connection);
                // The list may come from the cache kept by EmpresaService rather than from a fresh
                // query.
                lista = Service.LoadRegimenesFiscales(idEmpresa);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return lista;
        }

        public DataTable getPeriodoActual(Guid sessionID, int IdEmpresa)
        {
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new EmpresaService(sessionID, Connection);
                // Returns whatever table fxPeriodoByEmpresa yields for the company, or null on a
                // handled failure.
                tabla = Service.getPeriodoActual(IdEmpresa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tabla;
        }

        /// <summary>
        /// SoloAbiertos is passed unchanged to fxEjerciciosList, and the rows come back sorted by
        /// FechaIni.
        /// </summary>
        public DataTable EjerciciosList(Guid sessionID, int IdEmpresa, bool SoloAbiertos){
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new EmpresaService(sessionID, Connection);
                tabla = Service.EjerciciosList(IdEmpresa, SoloAbiertos);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tabla;
       
        }

        /// <summary>
        /// IdPeriodo is a string and reaches PeriodoAbrir as a string parameter.
        /// </summary>
        public bool abrirPeriodo(Guid sessionID, string IdPeriodo){
            ValidateSession(sessionID);
            // Becomes true only after Commit succeeds, so any earlier failure leaves false, which
            // the caller gets if HandlException returns.
            bool result = false;
            try {
                Connection = DataServices.OpenConnection();
                try
                {
                    // The service is created after the transaction and receives it, so the stored
                    // procedure runs inside it.
                    Transaction = DataServices.BeginTransaction(Connection);
                    EmpresaService service = new EmpresaService(sessionID, Connection, Transaction);
                    service.abrirPeriodo(IdPeriodo);

                    Transaction.Commit();
                    result = true;
                }
                catch (Exception)
                {
                    // Rollback undoes partial work, then throw passes the original exception with
                    // its stack trace to the outer catch, so it is handled once.
                    Transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Receives both OpenConnection failures and the exceptions rethrown by the inner
                // catch.
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return result; 
        }

        /// <summary>
        /// Uses the same commit-or-rollback pattern as abrirPeriodo, calling PeriodoCerrar instead.
        /// </summary>
        public bool cerrarPeriodo(Guid sessionID, string IdPeriodo)
        {
            ValidateSession(sessionID);
            bool result = false;
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    EmpresaService service = new EmpresaService(sessionID, Connection, Transaction);
                    service.cerrarPeriodo(IdPeriodo);

                    Transaction.Commit();
                    result = true;
                }
                catch (Exception)
                {
                    Transaction.Rollback();
                    throw;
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
            return result;
        }

        /// <summary>
        /// Adds a new exercise for the company through EjercicioADD inside a transaction; true
        /// means it was committed.
        /// </summary>
        public bool nuevoEjercicio(Guid sessionID, int IdEmpresa) {
            ValidateSession(sessionID);
            bool result = false;
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    EmpresaService service = new EmpresaService(sessionID, Connection, Transaction);
                    service.nuevoEjercicio(IdEmpresa);

                    Transaction.Commit();
                    result = true;
                }
                catch (Exception)
                {
                    Transaction.Rollback();
                    throw;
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
            return result;
        }

        /// <summary>
        /// Opens an exercise by its string id through EjercicioAbrir, using the same
        /// commit-or-rollback pattern.
        /// </summary>
        public bool abrirEjercicio(Guid sessionID, string IdEjercicio)
        {
            ValidateSession(sessionID);
            bool result = false;
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    EmpresaService service = new EmpresaService(sessionID, Connection, Transaction);
                    service.abrirEjercicio(IdEjercicio);

                    Transaction.Commit();
                    result = true;
                }
                catch (Exception)
                {
                    Transaction.Rollback();
                    throw;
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
            return result;
        }

        /// <summary>
        /// Closes an exercise through EjercicioCerrar; the result stays false if the procedure or
        /// the commit fails.
        /// </summary>
        public bool cerrarEjercicio(Guid sessionID, string IdEjercicio)
        {
            ValidateSession(sessionID);
            bool result = false;
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    EmpresaService service = new EmpresaService(sessionID, Connection, Transaction);
                    service.cerrarEjercicio(IdEjercicio);

                    Transaction.Commit();
                    result = true;
                }
                catch (Exception)
                {
                    Transaction.Rollback();
                    throw;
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
            return result;
        }

        /// <summary>
        /// Loads an exercise's periods ordered by Orden, with SoloAbiertos narrowing the query; the
        /// table is null after a handled failure.
        /// </summary>
        public DataTable cargaPeriodo(Guid sessionID, string IdEjercicio, bool SoloAbiertos)
        {
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new EmpresaService(sessionID, Connection);
                tabla = Service.cargaPeriodo(IdEjercicio,SoloAbiertos);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tabla;
        }
    }

}
