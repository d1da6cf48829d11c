/*
 * Reads and writes event-type catalog records through CatalogService, giving the base the names
 * "RH" and "TiposEventos". LoadList runs the fxTiposEventosCBO function on the service's current
 * connection and transaction and returns its table. GetDetail lets the base load the record into
 * ItemInfo, then copies Nombre and IdTipoIncidencia onto the object. Update adds those same two
 * values as SPUpdate parameters before handing over to the base.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Defines a service class that provides methods to access the <see cref="TipoEventoInfo"/> objects.
    /// </summary>
    /// <remarks>This class provides methods to retrieve data from the data layer.</remarks>
    public class TipoEventoService : CatalogService<TipoEventoInfo>
    {
        /// <summary>
        /// Retrieves a DataTable containing the list of event types
        /// </summary>
        public DataTable LoadList()
        {
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxTiposEventosCBO", Connection, Transaction);
                DataTable dt = function.GetTable();
                return dt;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing or closed connection, is rewrapped so callers
                // only have to catch BusinessException.
                throw new BusinessException("Error al cargar la lista de Tipos de eventos.", ex);
            }
        }

        #region Constructors
        internal TipoEventoService() : this(Guid.Empty) { }
        public TipoEventoService(Guid sessionID) : this(sessionID, null) { }
        public TipoEventoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        /// <summary>
        /// The shorter constructors all chain here, passing null for a missing connection or
        /// transaction.
        /// </summary>
        public TipoEventoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "TiposEventos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }
        #endregion

        #region Overrides Services Methods
        public override void GetDetail(int idTipoEvento, TipoEventoInfo tipoEvento, bool checkStatus)
        {
            base.GetDetail(idTipoEvento, tipoEvento, checkStatus);
            tipoEvento.Nombre = this.ItemInfo["Nombre"].ToString();
            // The unboxing cast throws if the column is DBNull or holds a type other than int.
            tipoEvento.IdTipoIncidencia = (int)this.ItemInfo["IdTipoIncidencia"];
        }
        public override TipoEventoInfo Update(TipoEventoInfo tipoEvento)
        {
            // The parameters are added before base.Update is called, so they are already in place
            // when that call runs.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoEvento.Nombre;
            this.SPUpdate.Parameters.Add("@IdTipoIncidencia", DbType.Int32).Value = tipoEvento.IdTipoIncidencia;

            return base.Update(tipoEvento);
        }
        public override TipoEventoInfo Create()
        {
            return new TipoEventoInfo();
        }
        #endregion
    }
}
