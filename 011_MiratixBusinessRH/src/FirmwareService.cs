using System;
using System.Data;
using System.Reflection;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Custom;

namespace Miratix.Business.RH
{
	/// <summary>
	/// Define a service class that provides methods to access the <see cref="FirmwareInfo"/> objects.
	/// </summary>
	/// <remarks>This class provides methods to retrieve data from the data layer.</remarks>
    public class FirmwareService : CatalogService<FirmwareInfo>
    {
        /// <summary>
        /// Recupera una referencia al driver cargado del ensamblado o al driver que está en caché.
        /// </summary>
        /// <param name="firmware">información del driver</param>
        /// <returns>
        /// Llega la implementación del driver.
        /// </returns>
        public IDevice GetDriver(FirmwareInfo firmware)
        {
            // A missing assembly is looked up once from the cache and kept on the firmware object,
            // so later calls for the same object skip the lookup.
            try
            {
                //Validamos que exista el dato del ensamblado
                if (firmware.Ensamblado == null)
                {
                    EnsambladoService ensambladoService = new EnsambladoService(SessionID, Connection, Transaction);
                    firmware.Ensamblado = ensambladoService.GetDetailFromCache(firmware.IdEnsamblado);
                }
                // The cache key joins the assembly name and the class, so two firmwares naming the
                // same assembly with different classes get separate entries, each holding the same
                // loaded assembly.
                string nombreEnsamblado = firmware.Ensamblado.AssemblyName + "_" + firmware.Clase;
                Assembly assembly;
                // Loaded assemblies are kept in the server cache for one day; the device instance
                // itself is never cached, and every call builds a new one.
                if (Kernel.Server.Cache.Contains(nombreEnsamblado))
                {
                    assembly = (Assembly)Kernel.Server.Cache[nombreEnsamblado];
                }
                else
                {
                    assembly = Assembly.Load(firmware.Ensamblado.AssemblyName);
                    Kernel.Server.Cache.Add(nombreEnsamblado, assembly, TimeSpan.FromDays(1));
                }
                // The class name is matched ignoring case. If no such type exists, CreateInstance
                // returns null and this method returns null rather than throwing.
                IDevice device = (IDevice)assembly.CreateInstance(firmware.Clase, true);
                return device;
            }
            catch (BusinessException ex)
            {
                // Business exceptions pass through unchanged so their message reaches the caller;
                // any other failure is wrapped with a driver-loading message.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el driver del disposito", ex);
            }
        }

        /// <summary>
        /// Retrieves a DataTable containing the list of firmware
        /// </summary>
        public DataTable LoadList(int idBranch)
        {
            try
            {
                // Builds the firmware list for a combo box, filtered by branch, inside the current
                // connection and transaction.
                FunctionSQL function = new FunctionSQL("RH", "fxFirmwaresCBO", Connection, Transaction);
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de ensamblados.", ex);
            }
        }

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="FirmwareService"/> class using the session identifier, connection and transaction.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
		/// <param name="connection">The database connection.</param>
		/// <param name="transaction">The database transaction.</param>
        public FirmwareService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "Firmwares", sessionID)
        {
            // Connection and transaction may be null when the shorter constructors are used; the
            // caller must set them before any database call.
            Connection = connection;
            Transaction = transaction;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="FirmwareService"/> class using the session identifier and connection.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
		/// <param name="connection">The database connection.</param>
        public FirmwareService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="FirmwareService"/> class using the session identifier.
		/// </summary>
		/// <param name="sessionID">The identifier of the user's session.</param>
        public FirmwareService(Guid sessionID) : this(sessionID, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="FirmwareService"/> class.
		/// </summary>
        internal FirmwareService() : this(Guid.Empty) { }
        #endregion

		#region Overrides Services Methods
		/// <summary>
		/// Retrieves an existing <see cref="FirmwareInfo"/> for the given identifier completed from the database.
		/// </summary>
		/// <param name="idFirmware">The <see cref="FirmwareInfo"/> identifier to use to obtain information for.</param>
		/// <param name="firmware">An <see cref="FirmwareInfo"/> to use to set values from the database.</param>
		/// <param name="checkStatus">true to include the status in the select, false otherwise.</param>
        public override void GetDetail(int idFirmware, FirmwareInfo firmware, bool checkStatus)
        {
            // The base class fills the common fields and ItemInfo first, so the extra columns here
            // must be read after it returns.
            base.GetDetail(idFirmware, firmware, checkStatus);
            firmware.Nombre = ItemInfo["Nombre"].ToString();
            firmware.Clase = ItemInfo["Clase"].ToString();
            // Unboxing with a cast throws if the column is DBNull, so IdEnsamblado must never be
            // null in the data.
            firmware.IdEnsamblado = (int)ItemInfo["IdEnsamblado"];
        }

		/// <summary>
		/// Insert or update an existing <see cref="FirmwareInfo"/> into/from the database.
		/// </summary>
		/// <param name="firmware">An <see cref="FirmwareInfo"/> to use to set values from the database.</param>
        public override FirmwareInfo Update(FirmwareInfo firmware)
        {
            // Extra parameters must be added before base.Update runs the stored procedure that
            // uses them.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = firmware.Nombre;
			SPUpdate.Parameters.Add("@Clase", DbType.String).Value = firmware.Clase;
			SPUpdate.Parameters.Add("@IdEnsamblado", DbType.Int32).Value = firmware.IdEnsamblado;
            return base.Update(firmware);
        }

		/// <summary>
		/// Compare the values from an <see cref="FirmwareInfo"/> with database.
		/// </summary>
		/// <param name="firmware">An <see cref="FirmwareInfo"/> to use to compare with database.</param>
        protected override bool ValidateInfo(FirmwareInfo firmware)
        {
            return base.ValidateInfo(firmware);
        }

		/// <summary>
		/// Creates a new instance of the <see cref="FirmwareInfo"/> class.
		/// </summary>
        public override FirmwareInfo Create()
        {
            return new FirmwareInfo();
        }
        #endregion
    }
}
