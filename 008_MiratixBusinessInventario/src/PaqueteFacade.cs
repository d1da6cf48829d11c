/*
 * Exposes package operations as session-scoped calls that each manage their own database work.
 * Each method opens a connection through DataServices, stores it in the inherited Connection
 * field, builds a PaqueteService bound to it and delegates a single call. Generar, SaveComponente
 * and DeleteComponente also open a transaction, commit after the service returns and roll back on
 * error. Errors go to the inherited HandlException, and each method closes the connection in
 * finally. Connection and Transaction are instance fields reassigned by every call, as is Service
 * in all but LoadList, so one facade instance holds the state of whichever call ran last.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business 	;
using System.Data;


using Miratix.Business.Contabilidad;


namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Paquete de Articulos
    /// </summary>
    public class PaqueteFacade : CatalogFacade<PaqueteInfo, PaqueteService>
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public PaqueteFacade()
            : base(new PaqueteService())
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Genera un paquete de Inventario
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idPaquete"></param>
        /// <param name="idAlmacen"></param>
        /// <param name="cantidad"></param>
        /// <returns></returns>
        public bool Generar(Guid sessionID, int idPaquete, int idAlmacen, decimal cantidad)
        {
            // Stays false if an error is passed to HandlException and that handler returns instead
            // of throwing.
            bool ret = false;
            try
            {

                // The outer try covers only opening the connection; the inner try owns the
                // transaction.
                Connection = DataServices.OpenConnection();
                try
                {
                    // This method starts its transaction through DataServices, while
                    // SaveComponente and DeleteComponente call BeginTransaction on the connection
                    // directly.
                    Transaction = DataServices.BeginTransaction(Connection);
                    Service = new PaqueteService(sessionID, Connection, Transaction);
                    ret = Service.Generar(idPaquete, idAlmacen, cantidad);
                    ret = true;
                    // Commit runs only after the service call returns, so a failure inside Generar
                    // leaves nothing committed.
                    Transaction.Commit();
                }
                catch (Exception exc)
                {
                    // Rollback runs before the handler, so the work is undone even if
                    // HandlException rethrows.
                    this.Transaction.Rollback();
                    this.HandlException(exc);
                }

            }
            catch (Exception exc)
            {
                this.HandlException(exc);
            }
            finally
            {
                // Runs on success and failure alike, so the connection opened above is released
                // either way.
                DataServices.CloseConnection(this.Connection);
            }
            return ret;
        }


        /// <summary>
        /// Obtiene los componentes para generar el paquete
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idPaquete"></param>
        /// <param name="idAlmacen"></param>
        /// <param name="cantidad"></param>
        /// <returns></returns>
        public DataTable CalcularComponentes(Guid sessionID, int idPaquete, int idAlmacen, decimal cantidad)
        {
            // The session is checked before a connection is opened, so an invalid session costs no
            // database work.
            ValidateSession(sessionID);
            DataTable dt = new DataTable();
            try
            {

                Connection = DataServices.OpenConnection();                
                // No transaction: calculating components only reads data.
                Service = new PaqueteService(sessionID, Connection);
                dt = Service.CalcularComponentes(idPaquete, idAlmacen, cantidad);

            }
            catch (Exception exc)
            {
                this.HandlException(exc);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dt;

        }


        /// <summary>
        /// Verifica si un componente existe en un paquete
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idPaquete"></param>
        /// <param name="idArticuloStock"></param>
        /// <returns></returns>
        public bool ComponenteExists(Guid sessionID, int idPaquete, int idArticuloStock)
        {
            // Returns false both when the component is absent and when an error is handled without
            // being rethrown.
            bool ret = false;
            try
            {

                Connection = DataServices.OpenConnection();
                Service = new PaqueteService(sessionID, Connection);
                ret = Service.ComponenteExists(idPaquete, idArticuloStock);

            }
            catch (Exception exc)
            {
                HandlException(exc);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return ret;
        }

        
        /// <summary>
        /// Guarda los componentes de un paquete
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idPaquete"></param>
        /// <param name="idArticuloStock"></param>
        /// <param name="cantidad"></param>
        /// <param name="idUnidadMedida"></param>
        public void SaveComponente(Guid sessionID, int idPaquete, int idArticuloStock, decimal cantidad, int idUnidadMedida)
        {
            // Validation happens outside both try blocks, so its exception reaches the caller
            // directly.
            this.ValidateSession(sessionID);
            try
            {
              this.Connection = DataServices.OpenConnection();
              try
              {
                  Transaction = Connection.BeginTransaction();
                  this.Service = new PaqueteService(sessionID, this.Connection, this.Transaction);                

                  // Saves one component line with its quantity and unit inside the transaction
                  // opened just above.
                  Service.SaveComponente(idPaquete, idArticuloStock, cantidad, idUnidadMedida);

                  Transaction.Commit();
             
            }
              catch(Exception exc)
              {
                  HandlException(exc);
                  Transaction.Rollback();
              }
                        
        }
            catch(Exception exc)
        {
            this.HandlException(exc);
        }
            finally
            {
                DataServices.CloseConnection(this.Connection);
             
            }

        }


        /// <summary>
        /// Obtiene los componentes de un paquete
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idPaquete"></param>
        /// <returns></returns>
        public DataTable LoadComponentes(Guid sessionID, int idPaquete)
        {
            // Read-only call; the empty table created here is returned when an error is handled
            // without rethrowing.
            this.ValidateSession(sessionID);
            DataTable dt = new DataTable();
            try
            {

                this.Connection = DataServices.OpenConnection();                
                this.Service = new PaqueteService(sessionID, this.Connection);               
                dt = this.Service.LoadComponentes(idPaquete);

            }
            catch (Exception exc)
            {
                this.HandlException(exc);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);

            }
            return dt;

        }

        /// <summary>
        /// Same transaction pattern as SaveComponente, removing one component identified by package
        /// and article.
        /// </summary>
        public void DeleteComponente(Guid sessionID, int idPaquete, int idArticuloStock)
        {
            this.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    this.Service = new PaqueteService(sessionID, this.Connection, this.Transaction);

                    Service.DeleteComponente(idPaquete, idArticuloStock);

                    Transaction.Commit();

                }
                catch (Exception exc)
                {
                    HandlException(exc);
                    Transaction.Rollback();
                }

            }
            catch (Exception exc)
            {
                this.HandlException(exc);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);

            }

        }


        /// <summary>
        /// Regresa la lista de paquetes
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        public DataTable LoadList(Guid sessionID)
        {
            this.ValidateSession(sessionID);
            DataTable dt = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                

                // A local variable named Service is used here, so the inherited Service field
                // keeps the value left by an earlier call.
                PaqueteService Service = new PaqueteService(sessionID, this.Connection);
                dt = Service.LoadList();


            }
            catch (Exception exc)
            {
                HandlException(exc);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            // Returns null, not an empty table, when an error is handled without rethrowing.
            return dt;
        }
        #endregion
    }
}
