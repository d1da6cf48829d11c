using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Define un tipo de descuento del sistema.
    /// </summary>
    /// <remarks>This class provides methods to retrieve data from the data layer.</remarks>
    public class TiposDescuentosService : CatalogService<TiposDescuentosInfo>
    {
        /// <summary>
        /// Searches discount types by type and keyword within a branch. This query uses only the
        /// connection and does not join the current transaction.
        /// </summary>
        public List<TiposDescuentoItem> BuscarTipoDescuento(string tipo, string keyWord, int idBranch)
        {
            List<TiposDescuentoItem> TiposDescuentoItem = null;
            try
            {
                FunctionSQL SpTipoDescuento = new FunctionSQL("RH", "fxTiposDescuentosSearch", Connection);
                SpTipoDescuento.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                SpTipoDescuento.Parameters.Add("@Keyword", DbType.String).Value = keyWord;
                SpTipoDescuento.Parameters.Add("@Tipo", DbType.String).Value = tipo;
                // The empty table made here is replaced at once by the query result.
                DataTable dtTipoDescuentoItem = new DataTable();
                dtTipoDescuentoItem = SpTipoDescuento.GetTable();

                // Rows are mapped by column name into items; the list is returned only when the
                // query and the mapping both succeed.
                TiposDescuentoItem = DataTableUtils.ToList<TiposDescuentoItem>(dtTipoDescuentoItem);
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al buscar Tipos de Descuentos", ex);
            }
            return TiposDescuentoItem;
        }

        /// <summary>
        /// Returns the raw discount rows for an employee in a branch, inside the current
        /// transaction.
        /// </summary>
        public DataTable InfoDescuentosEmpleadoADAM(int idEmpleado, int idSucursal)
        {
            DataTable dtDescuentos = null;
            try
            {
                StoredProcedure spInfoDescuentos = new StoredProcedure("RH", "InfoDescuentosEmpleadoADAM", Connection, Transaction);
                spInfoDescuentos.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
                spInfoDescuentos.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                dtDescuentos = spInfoDescuentos.GetTable();
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al buscar los descuentos del empleado", ex);
            }
            return dtDescuentos;
        }

        #region Constructors
        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="TiposDescuentosService"/> utilizando el identificador de sesión, conexión y transacción.
        /// </summary>
        /// <param name="sessionID">El identificador de la sesión del usuario.</param>
        /// <param name="connection">La conexión con la base de datos.</param>
        /// <param name="transaction">La transacción a la base de datos.</param>
        /// <exception cref="AzDbArgumentException">Uno de los argumentos esta en blanco o es inválido.</exception>
        public TiposDescuentosService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "TiposDescuentos", sessionID)
        {
            // Connection and transaction may be null; the caller must set them before any database
            // call.
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="TiposDescuentosService"/> utilizando el identificador de sesión y conexión.
        /// </summary>
        /// <param name="sessionID">El identificador de la sesión del usuario.</param>
        /// <param name="connection">La conexión con la base de datos.</param>
        /// <exception cref="AzDbArgumentException">Uno de los argumentos esta en blanco o es inválido.</exception>
        public TiposDescuentosService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="TiposDescuentosService"/> utilizando el identificador de sesión.
        /// </summary>
        /// <param name="sessionID">El identificador de la sesión del usuario.</param>
        /// <exception cref="AzDbArgumentException">Uno de los argumentos esta en blanco o es inválido.</exception>
        public TiposDescuentosService(Guid sessionID) : this(sessionID, null) { }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="TiposDescuentosService"/>.
        /// </summary>
        internal TiposDescuentosService() : this(Guid.Empty) { }
        #endregion

        #region Overriden Methods
        ///<summary>
        ///Obtiene un objeto <see cref="TiposDescuentosInfo"/> que contiene los datos de un tipo de descuento específico existente en la base de datos.
        ///</summary>
        ///<param name="idTiposDescuentos">El identificador del elemento que se desea obtener.</param>
        ///<exception cref="AzDbSuperNotFoundException">El sistema no pudo encontrar el elemento.</exception>
        public override void GetDetail(int idTiposDescuentos, TiposDescuentosInfo tiposDescuentos, bool checkStatus)
        {
            // The base class fills ItemInfo first. The cast on Secuencia throws if the column is
            // DBNull.
            base.GetDetail(idTiposDescuentos, tiposDescuentos, checkStatus);
            tiposDescuentos.Nombre = this.ItemInfo["Nombre"].ToString();
            tiposDescuentos.Secuencia = (int)this.ItemInfo["Secuencia"];
            tiposDescuentos.Tipo = this.ItemInfo["Tipo"].ToString();

        }

        ///<summary>
        ///Actualiza la informacion de un tipo de descuento a su repositorio.
        ///</summary>
        ///<seealso cref="CatalogService{TiposDescuentosInfo}.Update(TiposDescuentosInfo)"/>
        ///<param name="tiposDescuentos">El objeto <see cref="TiposDescuentosInfo"/> del cual se desea actualizar la información en el repositorio.</param>
        ///<exception cref="AzDbException">Ocurrió un error al intentar actualizar la información.</exception>
        public override TiposDescuentosInfo Update(TiposDescuentosInfo tiposDescuentos)
        {
            // Parameters are added before base.Update runs the stored procedure.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tiposDescuentos.Nombre;
            this.SPUpdate.Parameters.Add("@Secuencia", DbType.Int32).Value = tiposDescuentos.Secuencia;
            this.SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = tiposDescuentos.Tipo;

            return base.Update(tiposDescuentos);
        }

        ///<summary>
        ///Valida los datos del objeto <see cref="TiposDescuentosInfo"/> antes de efectuar operaciones de inserción o actualización.
        ///</summary>
        ///<seealso cref="CatalogService{TiposDescuentosInfo}.ValidateInfo(TiposDescuentosInfo)"/>
        ///<param name="tiposDescuentos">El tipo de descuento a validar.</param>
        protected override bool ValidateInfo(TiposDescuentosInfo tiposDescuentos)
        {
            // Always accepts the record and skips the base validation entirely.
            return true;
        }

        /// <summary>
        /// Crea una nueva instancia de la clase <see cref="TiposDescuentosInfo"/>.
        /// </summary>
        public override TiposDescuentosInfo Create()
        {
            return new TiposDescuentosInfo();
        }
        #endregion
    }
}
