/*
 * Exposes payroll-class catalog operations, plus reading and saving vacation ranges for a payroll
 * class. Each method validates the session, opens a connection, builds a ClaseNominaService bound
 * to it, and calls the service. Any failure goes to HandlException, and the connection is closed
 * in finally.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class ClaseNominaFacade : CatalogFacade<ClaseNominaInfo, ClaseNominaService>{
        #region Constructors
        public ClaseNominaFacade() : base(new ClaseNominaService()) { }
        #endregion

        #region "Methods"
        /// <summary>
        /// This read begins no transaction, so the service receives whatever this.Transaction
        /// currently holds. The method returns null if the service call fails and HandlException
        /// does not throw.
        /// </summary>
        public List<RangoVacacionalItem> GetRangosVacacionales(Guid sessionID, Int32 IdClaseNomina) {
            this.ValidateSession(sessionID);

            List<RangoVacacionalItem> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                this.Service = new ClaseNominaService(sessionID, this.Connection, this.Transaction);

                result = this.Service.GetRangosVacacionales(IdClaseNomina);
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

        public void SaveRangosVacacionales(Guid sessionID, List<RangoVacacionalItem> Rangos) {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    // The save runs in its own transaction. It commits only after the service
                    // finishes; on any failure it rolls back and rethrows, so the outer catch
                    // hands the error to HandlException.
                    this.Transaction = this.Connection.BeginTransaction();

                    ClaseNominaService service = new ClaseNominaService(sessionID, this.Connection, this.Transaction);

                    service.SaveRangosVacacionales(Rangos, false);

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

            return;
        }
        #endregion
    }
}
