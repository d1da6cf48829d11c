/*
 * Exposes control (ControlInfo) operations to callers with a session. It covers catalog actions
 * plus the links between controls and data types. The two write methods open a connection, start a
 * transaction, run a ControlService on both, and commit on success or roll back after
 * HandlException. The three read methods use a plain connection with no transaction. Every method
 * closes its connection in a finally block.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Kernel.BPM
{
    public class ControlFacade : CatalogFacade<ControlInfo, ControlService>
    {
        public ControlFacade() : base(new ControlService())
        {
        }

        /// <summary>
        /// Deletes a control/data-type link by ID inside its own transaction.
        /// </summary>
        public void TipoDatoDEL(Guid sessionID, int ID)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    // This write path assigns the inherited Service property, while the read
                    // methods use a local service. The transaction must be passed in so the stored
                    // procedure joins it and the Commit or Rollback below covers that work.
                    this.Service = new ControlService(sessionID, this.Connection, this.Transaction);
                    this.Service.TipoDatoDEL(ID);

                    // Commit is reached only if TipoDatoDEL returned without throwing.
                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    this.HandlException(ex);
                    this.Transaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                // The outer handler catches failures that happen before the transaction exists,
                // such as opening the connection.
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

        }

        /// <summary>
        /// Links control IdControl to data type IdTipoDato, using the same open, begin, call,
        /// commit/rollback and close sequence as TipoDatoDEL.
        /// </summary>
        public void TipoDatoINS(Guid sessionID,int IdControl, int IdTipoDato)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    this.Transaction = this.Connection.BeginTransaction();
                    this.Service = new ControlService(sessionID, this.Connection, this.Transaction);
                    this.Service.TipoDatoINS(IdControl, IdTipoDato);
                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    this.HandlException(ex);
                    this.Transaction.Rollback();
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
        /// Returns the data types linked to a control as a raw DataTable. This is read-only, so no
        /// transaction is started.
        /// </summary>
        public DataTable LoadTiposDato(Guid sessionID, int IdControl)
        {
            this.ValidateSession(sessionID);

            DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                ControlService cs = new ControlService(sessionID, this.Connection);
                result = cs.LoadTiposDato(IdControl);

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

        /// <summary>
        /// Returns every control as a DataTable, sorted by Nombre in the service.
        /// </summary>
        public DataTable LoadList(Guid sessionID)
        {
            this.ValidateSession(sessionID);

            DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                ControlService service = new ControlService(sessionID, this.Connection);
                result = service.LoadList();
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

        /// <summary>
        /// Returns the controls that can display data type idTipoDato, already mapped to
        /// ControlItem objects.
        /// </summary>
        public List<ControlItem> LoadListByTipoDato(Guid sessionID, int idTipoDato)
        {
            this.ValidateSession(sessionID);

            List<ControlItem> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                ControlService service = new ControlService(sessionID, this.Connection);
                result = service.LoadListByTipoDato(idTipoDato);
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
    }
}
