/*
 * Exposes the device-configuration query and the change notification by opening a database
 * connection, delegating to DispositivosConfiguracionService with it and the inherited
 * Transaction, and closing it in a finally block. Each method opens and closes its own connection,
 * so no connection stays open between calls.
 */
using Miratix.Business.Mantenimiento.Catalogos.Services;
using Miratix.Data;
using Miratix.Kernel;
using System;

namespace Miratix.Business.Mantenimiento.Catalogos.Facades
{
    public class DispositivosConfiguracionFacade : Facade
    {
    

        /// <summary>
        /// Obtiene las configuraciones de los dispositivos.
        /// </summary>
        /// <param name="dispositivo">Aplicación de los dispositivos.</param>
        /// <returns>Tabla con las configuraciones.</returns>
        public System.Data.DataTable DispositivosConfiguracionGET(string dispositivo)
        {
            System.Data.DataTable Result_DT;

            try
            {
                // The connection goes into the inherited Connection member before the service
                // call, because the service receives that member and the finally block closes the
                // same one.
                Connection = DataServices.OpenConnection();
                DispositivosConfiguracionService dispositivosConfiguracionService = new DispositivosConfiguracionService();

                Result_DT = dispositivosConfiguracionService.DispositivosConfiguracionGET(dispositivo, Connection, Transaction);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                // Runs whether the service returned or threw, so the connection is released on
                // both paths.
                DataServices.CloseConnection(Connection);
            }

            return Result_DT;
        }

     
        /// <summary>
        /// Envia Notificacion 
        /// </summary>
        /// <param name="dispositivo">Aplicación de los dispositivos.</param>
        /// <returns>Verdadero si la notificación fue enviada.</returns>
        public bool EnviaNotificacion(string dispositivo)
        {
            bool Result_SP;

            try
            {
                Connection = DataServices.OpenConnection();
                DispositivosConfiguracionService dispositivosConfiguracionService = new DispositivosConfiguracionService();

                // True only when the service finished without throwing; a failure arrives here as
                // an exception, not as false.
                Result_SP = dispositivosConfiguracionService.EnviaNotificacion(dispositivo, Connection, Transaction);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return Result_SP;
        }
        
    }
}
