/*
 * Reads and writes incident-type catalog records through CatalogService, giving the base the names
 * "RH" and "TiposIncidencias". LoadList runs fxTiposIncidenciasCBO on the service's current
 * connection and transaction and returns its table. GetDetail lets the base fill ItemInfo and then
 * copies Nombre from it. Update adds Nombre to SPUpdate before delegating to the base.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Defines a service class that provides methods to access the <see cref="TipoIncidenciaInfo"/> objects.
    /// </summary>
    /// <remarks>This class provides methods to retrieve data from the data layer.</remarks>
    public class TipoIncidenciaService : CatalogService<TipoIncidenciaInfo>
    {
        /// <summary>
        /// Retrieves a DataTable containing the list of incident types
        /// </summary>
        public DataTable LoadList()
        {
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxTiposIncidenciasCBO", Connection, Transaction);
                DataTable dt = function.GetTable();
                return dt;
            }
            catch (Exception ex)
            {
                // Every exception is rewrapped in a BusinessException that carries the original as
                // its inner exception.
                throw new BusinessException("Error al cargar la lista de Tipos de incidencias.", ex);
            }
        }

        #region Constructors
        internal TipoIncidenciaService() : this(Guid.Empty) { }
        public TipoIncidenciaService(Guid sessionID) : this(sessionID, null) { }
        public TipoIncidenciaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        /// <summary>
        /// The shorter constructors chain here, with null standing in for a missing connection or
        /// transaction.
        /// </summary>
        public TipoIncidenciaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "TiposIncidencias", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }
        #endregion

        #region Overrides Services Methods
        public override void GetDetail(int idTipoIncidencia, TipoIncidenciaInfo tipoIncidencia, bool checkStatus)
        {
            base.GetDetail(idTipoIncidencia, tipoIncidencia, checkStatus);
            // A DBNull value turns into an empty string through ToString, so a null name never
            // reaches the object.
            tipoIncidencia.Nombre = this.ItemInfo["Nombre"].ToString();
        }
        public override TipoIncidenciaInfo Update(TipoIncidenciaInfo tipoIncidencia)
        {
            // Nombre is set on SPUpdate before base.Update is called.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoIncidencia.Nombre;

            return base.Update(tipoIncidencia);
        }
        public override TipoIncidenciaInfo Create()
        {
            return new TipoIncidenciaInfo();
        }
        #endregion
    }
}
