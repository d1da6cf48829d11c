/*
 * Records position transactions for a registered device and lists its stored positions, alongside
 * the inherited catalog operations. Both methods first resolve the device id from the IMEI and
 * employee code through DispositivoNixtlaService, and they stop with an exception when no device
 * matches.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Data;

namespace Miratix.Business.RH
{
    public class DispositivoNixtlaFacade : CatalogFacade<DispositivoNixtlaInfo, DispositivoNixtlaService>{
        #region "Constructors"
        public DispositivoNixtlaFacade() : base(new DispositivoNixtlaService()) { }
        #endregion

        #region "Methods"
        /// <summary>
        /// Writes one position (date, time, latitude, longitude) for the device matched by imei and
        /// codEmpleado. The lookup and the write share one transaction, so a failure at either step
        /// rolls both back before the outer catch passes the error to HandlException.
        /// </summary>
        public void UpdateTransaccion(Guid sessionID, String imei, String codEmpleado, DateTime fecha, DateTime hora, Decimal lat, Decimal lng)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    this.Service = new DispositivoNixtlaService(sessionID, this.Connection, this.Transaction);

                    Int32 idDispositivo = this.Service.GetDispositivo(imei, codEmpleado);

                    // Zero means no device matched. Throwing here sends control to the rollback,
                    // so UpdateTransaccion never runs for an unknown device.
                    if (idDispositivo == 0)
                        throw new Exception("No se encontró un dispositivo registrado con el imei " + imei);

                    this.Service.UpdateTransaccion(sessionID, idDispositivo, fecha, hora, lat, lng);

                    this.Transaction.Commit();
                }
                catch (System.Exception ex)
                {
                    this.Transaction.Rollback();

                    throw ex;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

        /// <summary>
        /// Returns the positions table for the matched device without opening a transaction. An
        /// unknown device becomes an exception passed to HandlException, which leaves the result
        /// null unless that handler throws.
        /// </summary>
        public DataTable LoadPosiciones(Guid sessionID, String imei, String codEmpleado)
        {
            this.ValidateSession(sessionID);

            DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                this.Service = new DispositivoNixtlaService(sessionID, this.Connection, this.Transaction);

                Int32 idDispositivo = this.Service.GetDispositivo(imei, codEmpleado);

                if (idDispositivo == 0)
                    throw new Exception("No se encontró un dispositivo registrado con el imei " + imei);

                result = this.Service.LoadPosiciones(idDispositivo);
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
