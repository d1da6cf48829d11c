/*
 * Facade for ListaNegra entries with three jobs. It loads entries from comma-separated text in one
 * transaction, toggles whether a listed entry is allowed, and purges signature files together with
 * their records. Both loaders split the text on line feeds and each line on commas. They pass
 * fields 1 to 3 of every line with more than three fields to the service, then commit once or roll
 * back everything. The purge works on a separately named connection. EliminarFirmas gets rows from
 * GetFirmasEliminar, then deletes each row's file and calls DeleteFirma. Both helpers open and
 * close the inherited Connection themselves.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using static Miratix.Kernel.Server;

namespace Miratix.Business.Contabilidad
{
    public class ListaNegraFacade : CatalogFacade<ListaNegraInfo, ListaNegraService>
    {
        public ListaNegraFacade() : base(new ListaNegraService()) { }

        /// <summary>
        /// Guarda un contenido .csv como una lista negra
        /// </summary>
        public void ListaNegraFromFile(Guid sessionID, string file, int idEmpresa, int idSucursal)
        {
            ValidateSession(sessionID);

            try
            {
                // Rows are split on '\n' only, so a carriage return before it stays at the end of
                // that row's last field.
                string[] filas = file.Split(new Char[] { '\n' });

                Connection = DataServices.OpenConnection();

                try
                {
                    // One transaction covers the whole file.
                    Transaction = DataServices.BeginTransaction(Connection);

                    foreach (string fila in filas)
                    {
                        // A new service per row, all sharing one connection and transaction, so
                        // every row belongs to the same commit.
                        ListaNegraService service = new ListaNegraService(sessionID, Connection, Transaction);
                        // For example, the row x,a,b,c gives the service a, b and c; field 0 is
                        // never read and any fields after the fourth are ignored.
                        string[] campos = fila.Split(new Char[] { ',' });

                        // Rows with three or fewer fields, such as an empty trailing line, are
                        // skipped silently.
                        if (campos.Length > 3)
                            service.ListaNegraFromFile(campos[1], campos[2], campos[3], idEmpresa, idSucursal);
                    }

                    // Committed once after the loop, so a failure on any row undoes every row of
                    // the file.
                    Transaction.Commit();

                }
                catch (Exception ex)
                {
                    // Undoes all rows and rethrows so the outer catch passes the error to
                    // HandlException, while the outer finally closes the connection.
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
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Guarda un contenido .csv como una lista negra
        /// </summary>
        public void ListaNegraJob(Guid sessionID, string content, int idEmpresa, int idSucursal)
        {
            ValidateSession(sessionID);

            try
            {
                // Row handling below matches ListaNegraFromFile: split on '\n' then ',', fields 1
                // to 3 passed on, one commit for all rows.
                string[] filas = content.Split(new Char[] { '\n' });

                Connection = DataServices.OpenConnection();

                try
                {
                    int indice = Convert.ToInt32(Configuration.GetValue("Configuracion/Contabilidad/EFO", "IndiceFila"));

                    Transaction = DataServices.BeginTransaction(Connection);

                    foreach (string fila in filas)
                    {
                        ListaNegraService service = new ListaNegraService(sessionID, Connection, Transaction);
                        string[] campos = fila.Split(new Char[] { ',' });

                        if (campos.Length > 3)
                            service.ListaNegraFromFile(campos[1], campos[2], campos[3], idEmpresa, idSucursal);
                    }

                    Transaction.Commit();

                }
                catch (Exception ex)
                {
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
                DataServices.CloseConnection(Connection);
            }
        }

        public void PermitirEFO(Guid sessionID, int IdListaNegra, int IdUsuario, int IdEmpresa, bool Status)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    // The status change for IdListaNegra commits on its own; a failure rolls it
                    // back and reaches HandlException.
                    Transaction = DataServices.BeginTransaction(Connection);
                    ListaNegraService service = new ListaNegraService(sessionID, Connection, Transaction);

                    service.PermitirEFO(IdListaNegra, IdUsuario, IdEmpresa, Status);
                    Transaction.Commit();

                }
                catch (Exception ex)
                {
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
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Elimina los archivos de firmas y sus registros
        /// </summary>
        /// <param name="sessionID">Session</param>
        public void EliminarFirmas(Guid sessionID)
        {
            // Unlike the loaders, errors here are wrapped in a BusinessException and thrown
            // instead of going to HandlException.
            try
            {
                DataTable result = new DataTable();
                result = GetFirmasEliminar(sessionID);

                foreach(DataRow row in result.Rows)
                {
                    // Firma holds a file path. A missing file is skipped and a failed delete is
                    // ignored; either way the record is still removed below.
                    if (System.IO.File.Exists(row["Firma"].ToString()))
                    {
                        try
                        {
                            System.IO.File.Delete(row["Firma"].ToString());
                        }
                        catch (Exception)
                        {
                            //Excepcion en eliminar archivo
                        }
                    }

                    // Values are passed as strings. Each call opens its own connection and commits
                    // its own transaction, so rows purged before a later failure stay purged.
                    DeleteFirma(sessionID, row["IdPedidoTit"].ToString(), row["FechaPedido"].ToString());
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar las firmas ", ex);
            }
        }

        /// <summary>
        ///     Obtiene las firmas a eliminar en una conexion a la db de Dorrivan
        /// </summary>
        /// <param name="session">Session</param>
        public DataTable GetFirmasEliminar(Guid session)
        {
            DataTable tableName = new DataTable();

            try
            {
                // Opens a named connection instead of the default one and closes it in finally,
                // also after the successful return.
                Connection = DataServices.OpenConnection("DorrivanZalteza");
                ListaNegraService serv = new ListaNegraService(session, Connection);

                tableName = serv.GetFirmasEliminar();

                return tableName;
            }
            catch (Exception ex)
            {
                throw new BusinessException("No se obtuvieron las firmas a eliminar", ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Elimina las firmas segun las especificaciones
        /// </summary>
        /// <param name="session"></param>
        /// <param name="IdPedidoTit"></param>
        /// <param name="Fecha"></param>
        public void DeleteFirma(Guid session, string IdPedidoTit, string Fecha)
        {
            try
            {
                Connection = DataServices.OpenConnection("DorrivanZalteza");

                try
                {
                    // Each DeleteFirma call gets its own transaction, committed through
                    // DataServices.CommitTransaction.
                    Transaction = Connection.BeginTransaction();
                    ListaNegraService serv = new ListaNegraService(session, Connection, Transaction);

                    serv.DeleteFirma(IdPedidoTit, Fecha);

                    DataServices.CommitTransaction(Transaction);
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al abrir la conexión con Dorrivan", ex);
                }
                finally
                {
                    // Closes the named connection whether the delete succeeded or not; both
                    // catches wrap errors in BusinessException.
                    DataServices.CloseConnection(Connection);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al abrir la conexión con Dorrivan", ex);
            }
        }
    }
}
