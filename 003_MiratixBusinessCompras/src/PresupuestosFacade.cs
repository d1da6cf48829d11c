/*
 * Exposes budget operations. Each public method validates the session, opens a connection, runs
 * one kind of PresupuestosService call on it, closes the connection in finally, and passes
 * exceptions to HandlException. The category and list loaders assign the inherited Service field,
 * while Lock, Unlock, Cambiar and GenerarPdf use a local service. Cambiar is the only method that
 * begins its own transaction: it commits after the change and rolls back on a BusinessException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System.Data;
using Miratix.Data;

namespace Miratix.Business.Compras
{
    public class PresupuestosFacade : DocumentFacade<PresupuestosInfo, PresupuestosDetail,
        PresupuestosService>
    {
        public PresupuestosFacade()
            : base(new PresupuestosService())
        {
        }

        /// <summary>
        /// Metodo para cargar las categorias presupuestales que contiene el producto respectivo en el presupuesto asignado
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="IdPresupuesto"></param>
        /// <param name="IdArticulo"></param>
        /// <returns></returns>
        public DataTable LoadCategoriasConArticulo(Guid sessionID, string IdPresupuesto, int IdArticulo)
        {
            ValidateSession(sessionID);
            // Starts empty, so the caller gets an empty table instead of null if HandlException
            // returns without throwing.
            DataTable Table  = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new PresupuestosService(sessionID, Connection);
                // The columns and filtering come from the service; this facade only passes
                // IdPresupuesto and IdArticulo through.
                Table = Service.LoadCategoriasConArticulo(IdPresupuesto, IdArticulo);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return Table;
        }


        /// <summary>
        /// Metodo para cargar las categorias presupuestales que contiene el servicio respectivo en el presupuesto asignado
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="IdPresupuesto"></param>
        /// <param name="IdServicio"></param>
        /// <returns></returns>
        public DataTable LoadCategoriasConServicio(Guid sessionID, string IdPresupuesto, int IdServicio)
        {
            ValidateSession(sessionID);
            // Falls back to an empty table on failure, as LoadCategoriasConArticulo does.
            DataTable Table = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new PresupuestosService(sessionID, Connection);
                Table = Service.LoadCategoriasConServicio(IdPresupuesto, IdServicio);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return Table;
        }

        /// <summary>
        /// Metodo para cargar la las categorias presupuestales en base al departamento y el presupuesto
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="IdDepartamento"></param>
        /// <param name="IdPresupuesto"></param>
        /// <returns></returns>
        public DataTable LoadCategoriasPresupuestales(Guid sessionID, int IdDepartamento, string IdPresupuesto)
        {
            ValidateSession(sessionID);
            DataTable Table = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new PresupuestosService(sessionID, Connection);
                // Filtering by department and budget happens in the service; this method returns
                // its table unchanged.
                Table = Service.LoadCategoriasPresupuestales(IdDepartamento, IdPresupuesto);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return Table;
        }

        /// <summary>
        /// Metodo que obtiene los articulos de una categoria presupuestal
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="categorias"></param>
        /// <param name="IdPresupuesto"></param>
        /// <returns></returns>
        public List<PresupuestoCategoriaPresupuestalItem> LoadArticulosServicios(Guid sessionID, List<PresupuestoCategoriaPresupuestalItem> categorias, string IdPresupuesto)
        {
            // Fills the categories in place and returns the same list instance; an empty list
            // still opens and closes a connection but makes no service calls.
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();

                // Each item's ID is passed as the category key to both loaders, together with the
                // same IdPresupuesto.
                foreach (PresupuestoCategoriaPresupuestalItem item in categorias)
                {
                    // A new service is built for each category on the same connection, and
                    // DataTableUtils.ToList converts its tables into the item's Articulos and
                    // Servicios, replacing any earlier lists.
                    Service = new PresupuestosService(sessionID, Connection);

                    item.Articulos = DataTableUtils.ToList<Articulos>(Service.LoadArticulosCategoria(item.ID, IdPresupuesto));
                    item.Servicios = DataTableUtils.ToList<Servicios>(Service.LoadServiciosCategoria(item.ID, IdPresupuesto));
                }
            }
            catch (Exception ex)
            {
                // If one category fails, the earlier items keep their loaded lists and the later
                // ones stay untouched, and the partly filled list is still returned if
                // HandlException returns.
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return categorias;
        }

        /// <summary>
        /// Metodo para cargar la lista de presupuesto por departamento
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idDepartamento"></param>
        /// <returns></returns>
        public List<PresupuestoItem> LoadListByDepartamento(Guid sessionID, int idDepartamento)
        {
            ValidateSession(sessionID);
            // Returned empty if loading fails and HandlException returns.
            List<PresupuestoItem> list = new List<PresupuestoItem>();

            try
            {
                Connection = DataServices.OpenConnection();
                // Unlike the category loaders, this returns typed PresupuestoItem rows rather than
                // a DataTable.
                Service = new PresupuestosService(sessionID, Connection);

                list = Service.PresupuestosLoadListByDepartamento(idDepartamento);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return list;
        }

        /// <summary>
        /// Metodo para desbloquear presupuestos
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="IdPresupuesto"></param>
        public void Unlock(Guid sessionID, string IdPresupuesto)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                // Lock and Unlock begin no transaction themselves; they pass the facade's current
                // Transaction field to the service.
                PresupuestosService Service = new PresupuestosService(sessionID, Connection, Transaction);
                Service.Unlock(IdPresupuesto);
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
        /// Metodo para bloquear presupuesto
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="IdPresupuesto"></param>
        public void Lock(Guid sessionID, string IdPresupuesto)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                PresupuestosService Service = new PresupuestosService(sessionID, Connection, Transaction);
                Service.Lock(IdPresupuesto);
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
        /// Applies a change to a budget inside its own transaction, which is committed only after
        /// Service.Cambiar returns.
        /// </summary>
        public void Cambiar(Guid sessionID, PresupuestosInfo Presupuesto)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = Connection.BeginTransaction();

                    PresupuestosService Service = new PresupuestosService(sessionID, Connection, Transaction);
                    Service.Cambiar(Presupuesto);

                    Transaction.Commit();
                }
                catch (BusinessException ex)
                {
                    // A BusinessException rolls back the change and is rethrown, reaching
                    // HandlException through the outer catch.
                    Transaction.Rollback();

                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // The connection closes here whether or not the commit ran.
                DataServices.CloseConnection(Connection);
            }
        }

        // Metodo para generar el pdf del Presupuesto
        public FileLink GenerarPdf(Guid sessionID, string IdPresupuesto)
        {

            ValidateSession(sessionID);
            // Works like the read methods: no transaction is used, and the result stays null if
            // generation fails and HandlException returns.
            FileLink file = null;

            try
            {
                Connection = DataServices.OpenConnection();
                PresupuestosService service = new PresupuestosService(sessionID, Connection);
                file = service.GenerarPdf(IdPresupuesto);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return file;
        }
    }
}
