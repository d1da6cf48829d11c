/*
 * Catalog service for driver records, which tell DatasetService which assembly and class to create
 * as a connector. GetDetail reads the name, assembly id and class name from the loaded row and,
 * for a positive assembly id, attaches the assembly record through EnsambladoService on the same
 * connection and transaction. Update sends those three values to the update procedure, and
 * ValidateInfo rejects an assembly id of zero before running the base checks.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Custom;
using System;
using System.Data;

namespace Miratix.Business.Translator
{
    /// <summary>Clase de acceso a datos para la gestión de drivers</summary>
    public class DriverService : CatalogService<DriverInfo>
    {
        #region Constructores
        /// <summary>Constructor de la clase de datos</summary>
        public DriverService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("Translator", "Drivers", sessionID)
        {
            // Stored so the nested assembly lookup runs in the same unit of work.
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>Constructor de la clase de datos</summary>
        public DriverService(Guid sessionID, IDbConnection connection) :
            this(sessionID, connection, null)
        { }

        /// <summary>Constructor de la clase de datos</summary>
        public DriverService(Guid sessionID) :
            this(sessionID, null)
        { }

        /// <summary>Constructor de la clase de datos</summary>
        internal DriverService() :
            this(Guid.Empty)
        { }
        #endregion

        #region CatalogService<DriverInfo>
        /// <summary>Regresa el detalle de información</summary>
        public override void GetDetail(int idDriver, DriverInfo driver, bool checkStatus)
        {
            // Must run first, since it fills ItemInfo with the driver row.
            base.GetDetail(idDriver, driver, checkStatus);

            driver.Nombre = ItemInfo["Nombre"].ToString();
            // The unboxing cast fails with InvalidCastException if the column is null or not an
            // int.
            driver.IdEnsamblado = (int)ItemInfo["IdEnsamblado"];
            driver.Clase = ItemInfo["Clase"].ToString();

            // An id of zero or below leaves Ensamblado unset.
            if (driver.IdEnsamblado > 0)
            {
                // Shares this service's session, connection and transaction.
                var ensambladoService = new EnsambladoService(SessionID, Connection, Transaction);
                driver.Ensamblado = ensambladoService.GetDetailFromCache(driver.IdEnsamblado);
            }
        }

        /// <summary>Actualizar información</summary>
        public override DriverInfo Update(DriverInfo driver)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = driver.Nombre;
            SPUpdate.Parameters.Add("@IdEnsamblado", DbType.Int32).Value = driver.IdEnsamblado;
            SPUpdate.Parameters.Add("@Clase", DbType.String).Value = driver.Clase;

            return base.Update(driver);
        }

        /// <summary>Valida la información</summary>
        protected override Boolean ValidateInfo(DriverInfo driver)
        {
            // Zero is refused here before the base validation runs.
            if (driver.IdEnsamblado == 0)
                throw new BusinessException("No se ha especifiacado el ensamblado del driver");

            return base.ValidateInfo(driver);
        }

        /// <summary>Constructor de información</summary>
        public override DriverInfo Create()
        {
            // Starts with empty name and class strings.
            return new DriverInfo();
        }
        #endregion
    }
}
