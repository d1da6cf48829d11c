/*
 * Adds a session-checked query to the CatalogFacade base (built over a CajeroService) that asks
 * whether the session belongs to a cashier.
 */
using System;

using Miratix.Kernel.Business;
using Miratix.Data;


namespace Miratix.Business.Credito
{
    /// <summary>
    /// Implementación del Facades sobre Cajero
    /// </summary>
    public class CajeroFacade : CatalogFacade<CajeroInfo, CajeroService>
    {
        #region CajeroFacade
        /// <summary>
        /// Constructor de CajeroFacade
        /// </summary>
        public CajeroFacade()
            : base(new CajeroService()) { }
        #endregion CajeroFacade

        #region IsCajero
        public bool IsCajero(Guid sessionID)
        {
            ValidateSession(sessionID);
            bool result = false;
            try
            {
                // Service is assigned anew for this call, bound to the connection just opened. The
                // finally block closes that connection even when the query throws. If
                // HandlException returns instead of rethrowing, the method returns false.
                Connection = DataServices.OpenConnection();
                Service = new CajeroService(sessionID, this.Connection);
                result = Service.IsCajero();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }
        #endregion
    }
}
