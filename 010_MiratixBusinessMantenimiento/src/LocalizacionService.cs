using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Servicio de localizaciones.
    /// </summary>
    public class LocalizacionService : HierarchyService<LocalizacionInfo>
    {
        #region Constructors

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="LocalizacionService"></see>.
        /// </summary>
        internal LocalizacionService() : this(Guid.Empty) { }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="LocalizacionService"></see>.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        public LocalizacionService(Guid sessionID) : this(sessionID, null) { }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="LocalizacionService"></see>.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        /// <param name="connection">Conexión a la base de datos.</param>
        public LocalizacionService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="LocalizacionService"></see>.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        /// <param name="connection">Conexión a la base de datos.</param>
        /// <param name="transaction">Transacción.</param>
        public LocalizacionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Localizaciones", sessionID)
        {
            // Stored as given; the parameterless and session-only forms pass null for both values.
            this.Connection = connection;
            this.Transaction = transaction;
        }

        #endregion

        #region Methods

        public override LocalizacionInfo Create()
        {
            return new LocalizacionInfo();
        }
        /// <summary>
        /// Creates and immediately saves a placeholder node under idParent for the given company.
        /// </summary>
        public override LocalizacionInfo Create(int idParent, int idCompany)
        {
            try
            {
                LocalizacionInfo node = new LocalizacionInfo();
                node.IdPadre = idParent;
                // Default name and location type given to every new node until the user edits it.
                node.Nombre = "Nuevo nodo";
                node.IdLocalizacionTipo = 1;
                node.IdCompany = idCompany;
                // A separate instance on the same session, connection and transaction saves the
                // node.
                LocalizacionService localizacionService = new LocalizacionService(this.SessionID, this.Connection, this.Transaction);
                // The catalog Update dispatches to this class's override, which adds
                // @IdLocalizacionTipo.
                node = localizacionService.Update(node);
                return node;
            }
            catch (Exception e)
            {
                // Wraps any failure, including a failed save, in a BusinessException.
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Localizacion)", e);
            }
        }
        public override void GetDetail(int itemID, LocalizacionInfo localizacion, bool checkStatus)
        {
            base.GetDetail(itemID, localizacion, checkStatus);
            localizacion.IdLocalizacionTipo = (int)this.ItemInfo["IdLocalizacionTipo"];
            // The equipment count is read only here on detail load; MapData does not set it.
            localizacion._CantidadEquipos = (int)this.ItemInfo["CantidadEquipos"];
        }
        public override LocalizacionInfo Update(LocalizacionInfo localizacion)
        {
            // Added before base.Update so the stored procedure receives the location type.
            this.SPUpdate.Parameters.Add("@IdLocalizacionTipo", DbType.Int32).Value = localizacion.IdLocalizacionTipo;
            return base.Update(localizacion);
        }
        /// <summary>
        /// Row mapping adds only the location type on top of the base columns.
        /// </summary>
        protected override void MapData(LocalizacionInfo Info)
        {
            base.MapData(Info);
            Info.IdLocalizacionTipo = (int)this.ItemInfo["IdLocalizacionTipo"];
        }

        #endregion
    }
}
