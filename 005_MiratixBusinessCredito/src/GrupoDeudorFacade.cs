using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel;


namespace Miratix.Business.Credito
{
    /// <summary>
    /// Fachada de grupo de deudores
    /// </summary>
    public class GrupoDeudorFacade : CatalogFacade<GrupoDeudorInfo, GrupoDeudorService>
    {
        /// <summary>
        /// Guardar grupo de deudores
        /// </summary>
        /// <param name="sessionID">ID de la sesion</param>
        /// <param name="idGrupoDeudor">ID del grupo de deudores</param>
        /// <param name="idDeudor">ID del deudor</param>
        public void saveDeudor(Guid sessionID, int idGrupoDeudor, int idDeudor)
        {
            //Valida la sesion
            ValidateSession(sessionID);

            // The outer try covers opening the connection and the inner one covers the
            // transaction. The finally passes Connection to CloseConnection on every path, even
            // when opening fails. Nothing is committed unless Service.saveDeudor returns normally,
            // and an error inside the transaction goes to HandlException before the rollback.
            try
            {
                //Abre la coneccion
                Connection = DataServices.OpenConnection();

                //Instancia el servicio
                try
                {
                    //Inicia la transaccion
                    Transaction = Connection.BeginTransaction();

                    //Inicializa el servicio
                    Service = new GrupoDeudorService(sessionID, Connection, Transaction);

                    //Ejecuta la operacion en el servicio
                    Service.saveDeudor(idGrupoDeudor, idDeudor);
                        
                    //Realiza la transaccion
                    Transaction.Commit();

                }
                catch (Exception ex)
                {
                    //Manda el mensaje a la base
                    HandlException(ex);

                    //Hace el rollback
                    Transaction.Rollback();
                }
            }
            catch (Exception eEx)
            {
                //Manda el mensaje a la base
                HandlException(eEx);
            }
            finally
            {
                // Cierra la coneccion
                DataServices.CloseConnection(Connection);
            }

        }

        /// <summary>
        /// Cargar los deudores de un grupo de deudores
        /// </summary>
        /// <param name="sessionID">ID de la sesion</param>
        /// <param name="idGrupoDeudor">ID del grupo de deudores</param>
        public DataTable loadDeudores(Guid sessionID, int idGrupoDeudor)
        {
            //Valida la sesion
            ValidateSession(sessionID);

            //Inicializa la tabla
            DataTable dtDeudores = null;

            // This is read-only: the service gets no transaction, so there is nothing to commit or
            // roll back.
            try
            {
                //Abre la coneccion
                Connection = DataServices.OpenConnection();

                //Instancia el servicio
                GrupoDeudorService deudorService = new GrupoDeudorService(sessionID, Connection);

                //Cargar los deudores en base al grupo de deudores
                dtDeudores = deudorService.loadDeudores(idGrupoDeudor);
            }
            catch (Exception eEx)
            {
                //Manda el mensaje a la base
                HandlException(eEx);
            }
            finally
            {
                // Cierra la coneccion
                DataServices.CloseConnection(Connection);
            }

            // If an error is handled here without being rethrown, the caller receives null.
            return dtDeudores;

        }

        /// <summary>
        /// Listado de deudores de un grupo de deudores en especifico
        /// </summary>
        /// <param name="sessionID">Identificador de la sesion</param>
        /// <param name="idGrupoDeudor">Identificador del grupo de deudor</param>
        public List<DeudorItem> DeudoresLST(Guid sessionID, int idGrupoDeudor)
        {
            //Valida la sesion
            ValidateSession(sessionID);

            // This starts as an empty list, so a handled error returns an empty list rather than
            // null, unlike loadDeudores and GetGrupoDeudor.
            List<DeudorItem> LDeudores = new List<DeudorItem>();

            // This method begins no transaction, so the service receives whatever the Transaction
            // field currently holds.
            try
            {
                //Abre la coneccion
                Connection = DataServices.OpenConnection();

                //Inicia el servicio de deudor
                GrupoDeudorService deudorService = new GrupoDeudorService(sessionID, Connection, Transaction);

                // Busca los deudores del grupo
                LDeudores = deudorService.DeudoresLST(idGrupoDeudor);
          
            }
            catch (Exception ex)
            {
                // Manda el mensaje a la base
                HandlException(ex);
            }
            finally
            {
                //Cierra la coneccion
                DataServices.CloseConnection(Connection);
            }

            return LDeudores;
        }

        /// <summary>
        /// Obtener la informacion del grupo de deudores
        /// </summary>
        /// <param name="sessionID">Identidicdor de la sesion</param>
        /// <returns>Regresa la colección del grupo de deudor</returns>
        public DataTable GetGrupoDeudor(Guid sessionID)
        {

            //Valida la sesion
            ValidateSession(sessionID);

            //Inicializa la variable de colecion
            DataTable dtGrupoDeudor = null;

            // This is a read-only query on a connection without a transaction, and the table lists
            // every debtor group.
            try
            {
                //Abre la coneccion
                Connection = DataServices.OpenConnection();

                //Inicia el servicio de grupo de deudor
                GrupoDeudorService grupodeudorService = new GrupoDeudorService(sessionID, Connection);

                //Ejecuta la funcion de grab
                dtGrupoDeudor = grupodeudorService.GetGrupoDeudor();

            }
            catch (Exception ex)
            {
                //Manda el mensaje a la base
                HandlException(ex);
            }
            finally
            {
                //Cierra la coneccion
                DataServices.CloseConnection(Connection);
            }

            // This is null when an error was handled without being rethrown.
            return dtGrupoDeudor;
        }

        /// <summary>
        /// Inicializa una nueva instancia de <see cref="GrupoDeudorFacade"/>
        /// </summary>
        public GrupoDeudorFacade() : base(new GrupoDeudorService())
        {
        }

 
    }
}
