using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Defines a service class that provides methods to access the <see cref="TipoNominaInfo"/> objects.
    /// </summary>
    /// <remarks>This class provides methods to retrieve data from the data layer.</remarks>
    public class TipoNominaService : CatalogService<TipoNominaInfo>
    {
        /// <summary>
        /// Loads the concepts linked to a payroll type and fills each one's code and description
        /// from the cached concept catalog.
        /// </summary>
        public List<TipoNominaConceptoItem> GetConceptos(int idTipoNomina)
        {
            try
            {
                FunctionSQL Function = new FunctionSQL("RH", "fxTiposNominasConceptos", Connection, Transaction);
                Function.Parameters.Add("@IdTipoNomina", DbType.Int32).Value = idTipoNomina;
                DataTable dtConceptos = Function.GetTable();
                List<TipoNominaConceptoItem> lista = DataTableUtils.ToList<TipoNominaConceptoItem>(dtConceptos);
                lista.ForEach(concepto =>
                {
                    // A new service is made for each concept, but the lookup is served from the
                    // cache, so repeated concepts do not hit the database again.
                    ConceptoAdamService conceptoService = new ConceptoAdamService(SessionID, Connection, Transaction);
                    ConceptoAdamInfo conceptoAdam = conceptoService.GetDetailFromCache(concepto.IdConcepto);
                    concepto.Codigo = conceptoAdam.Code;
                    concepto.Concepto = conceptoAdam.Descripcion;
                    // _clientID takes the concept's identity.
                    concepto._clientID = conceptoAdam.Identity;
                });
                return lista;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los conceptos del tipo de nómina", ex);
            }
        }

        /// <summary>
        /// Inserts the concept when ID is new, or updates it otherwise; the stored procedure
        /// returns the final ID through the in/out parameter.
        /// </summary>
        public void UpdateConcepto(int idTipoNomina, TipoNominaConceptoItem concepto)
        {
            try
            {
                StoredProcedure STP = new StoredProcedure("RH", "TiposNominasConceptosINS", Connection, Transaction);
                STP.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = concepto.ID;
                STP.Parameters.Add("@IdTipoNomina", DbType.Int32).Value = idTipoNomina;
                STP.Parameters.Add("@IdConcepto", DbType.Int32).Value = concepto.IdConcepto;
                STP.Execute();
                // The ID is written back to the item, so a new concept keeps its database key
                // after saving.
                concepto.ID = (int)STP.Parameters["@ID"].Value;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el concepto del tipo de nomina", ex);
            }
        }

        /// <summary>
        /// Deletes one concept link using the link's own ID, not the concept ID.
        /// </summary>
        public void DeleteConcepto(int idTipoNominaConcepto)
        {
            try
            {
                StoredProcedure STP = new StoredProcedure("RH", "TiposNominasConceptosDEL", Connection, Transaction);
                STP.Parameters.Add("@ID", DbType.Int32).Value = idTipoNominaConcepto;
                STP.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el concepto del tipo de nomina", ex);
            }
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TipoNominaService"/> class using the session identifier, connection and transaction.
        /// </summary>
        /// <param name="sessionID">The identifier of the user's session.</param>
        /// <param name="connection">The database connection.</param>
        /// <param name="transaction">The database transaction.</param>
        public TipoNominaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "TiposNominas", sessionID)
        {
            // Connection and transaction may be null; the caller must set them before any database
            // call.
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TipoNominaService"/> class using the session identifier and connection.
        /// </summary>
        /// <param name="sessionID">The identifier of the user's session.</param>
        /// <param name="connection">The database connection.</param>
        public TipoNominaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TipoNominaService"/> class using the session identifier.
        /// </summary>
        /// <param name="sessionID">The identifier of the user's session.</param>
        public TipoNominaService(Guid sessionID) : this(sessionID, null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TipoNominaService"/> class.
        /// </summary>
        internal TipoNominaService() : this(Guid.Empty) { }
        #endregion

        #region Overrides Services Methods
        /// <summary>
        /// Retrieves an existing <see cref="TipoNominaInfo"/> for the given identifier completed from the database.
        /// </summary>
        /// <param name="idTipoNomina">The <see cref="TipoNominaInfo"/> identifier to use to obtain information for.</param>
        /// <param name="tipoNomina">An <see cref="TipoNominaInfo"/> to use to set values from the database.</param>
        /// <param name="checkStatus">true to include the status in the select, false otherwise.</param>
        public override void GetDetail(int idTipoNomina, TipoNominaInfo tipoNomina, bool checkStatus)
        {
            base.GetDetail(idTipoNomina, tipoNomina, checkStatus);
            tipoNomina.Nombre = this.ItemInfo["Nombre"].ToString();
            tipoNomina.Descripcion = this.ItemInfo["Descripcion"].ToString();
            tipoNomina.IdCompania = (int)this.ItemInfo["IdCompania"];
            tipoNomina.IdPeriodicidadPago = (int)this.ItemInfo["IdPeriodicidadPago"];
            // Concepts are always reloaded from the database, so detail loads replace any edits
            // held in memory.
            tipoNomina.Conceptos = GetConceptos(idTipoNomina);
        }

        /// <summary>
        /// Insert or update an existing <see cref="TipoNominaInfo"/> into/from the database.
        /// </summary>
        /// <param name="tipoNomina">An <see cref="TipoNominaInfo"/> to use to set values from the database.</param>
        public override TipoNominaInfo Update(TipoNominaInfo tipoNomina)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoNomina.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = tipoNomina.Descripcion;
            SPUpdate.Parameters.Add("@IdCompania", DbType.Int32).Value = tipoNomina.IdCompania;
            SPUpdate.Parameters.Add("@IdPeriodicidadPago", DbType.Int32).Value = tipoNomina.IdPeriodicidadPago;
            // The header is saved first so a new payroll type has an identity before its concepts
            // are linked to it.
            TipoNominaInfo tipoNominaIns = base.Update(tipoNomina);
            tipoNomina.Conceptos.ForEach(concepto => 
           {
               // DELETED items are removed, UNCHANGED items are skipped, and every other state is
               // inserted or updated.
               if (concepto.State == "DELETED")
                   DeleteConcepto(concepto.ID);
               else if (concepto.State != "UNCHANGED")
                   UpdateConcepto(tipoNominaIns.Identity, concepto);
               
           });
            // The concepts are reloaded to pick up generated IDs and catalog data, then the cache
            // entry is cleared so cached reads do not return the old list.
            tipoNominaIns.Conceptos = GetConceptos(tipoNominaIns.Identity);
            ClearCache(tipoNominaIns.Identity);
            return tipoNominaIns;
        }

        /// <summary>
        /// Compare the values from an <see cref="TipoNominaInfo"/> with database.
        /// </summary>
        /// <param name="tipoNomina">An <see cref="TipoNominaInfo"/> to use to compare with database.</param>
        protected override bool ValidateInfo(TipoNominaInfo tipoNomina)
        {
            return base.ValidateInfo(tipoNomina);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="TipoNominaInfo"/> class.
        /// </summary>
        public override TipoNominaInfo Create()
        {
            return new TipoNominaInfo();
        }
        #endregion
    }
}
