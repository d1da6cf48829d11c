/*
 * Reads and saves location types kept in the LocalizacionesTipos table of the Maintenance schema,
 * on top of the generic catalog service. LoadList runs the fxLocalizacionesTiposCBO function for
 * one branch and maps the filled DataTable to LocalizacionTipoItem. GetDetail reads Nombre and
 * IdCuenta after the base read, and Update binds the same two columns before the base save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class LocalizacionTipoService : CatalogService<LocalizacionTipoInfo>
    {
        #region Funciones de Negocio
        /// <summary>
        /// Obtiene la lista de tipos de localización
        /// </summary>
        public List<LocalizacionTipoItem> LoadList(int idSucursal)
        {
            // Starts empty and is replaced by the mapped rows on success; any failure throws, so
            // this initial list is never what the caller receives.
            var listLocalizacionTipo = new List<LocalizacionTipoItem>();
            try
            {
                var dtLocalizacionTipo = new DataTable();

                var fLocalizacionTipo = new FunctionSQL("Maintenance", "fxLocalizacionesTiposCBO", Connection, Transaction);
                fLocalizacionTipo.Parameters.Add("@idSucursal", DbType.Int32).Value = idSucursal;
                fLocalizacionTipo.Fill(dtLocalizacionTipo);

                listLocalizacionTipo = dtLocalizacionTipo.ToList<LocalizacionTipoItem>();
            }
            catch (Exception ex)
            {
                // Wraps any exception from building the function, filling or mapping in a
                // BusinessException that keeps the original as its inner exception.
                throw new BusinessException("Error al obtener la lista de Tipos de localización.", ex);
            }

            return listLocalizacionTipo;
        }
        #endregion Funciones de Negocio

        #region Constructores
        /// <summary>
        /// The shorter constructors chain here, e.g. LocalizacionTipoService(id) becomes (id, null,
        /// null), so Connection and Transaction are null unless the caller passes them.
        /// </summary>
        public LocalizacionTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "LocalizacionesTipos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public LocalizacionTipoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null){}

        public LocalizacionTipoService(Guid sessionID) : this(sessionID, null){}

        internal LocalizacionTipoService() : this(Guid.Empty){}
        #endregion Constructores
        
        #region Métodos y Funciones

        public override void GetDetail(int idLocalizacionTipo, LocalizacionTipoInfo localizacionTipo, bool checkStatus)
        {
            base.GetDetail(idLocalizacionTipo, localizacionTipo, checkStatus);

            localizacionTipo.Nombre = ItemInfo["Nombre"].ToString();
            // The (int) cast throws InvalidCastException if IdCuenta is DBNull, whereas Nombre
            // goes through ToString.
            localizacionTipo.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override LocalizacionTipoInfo Update(LocalizacionTipoInfo localizacionTipo)
        {
            // The two columns read by GetDetail are the ones bound here, added to SPUpdate before
            // base.Update is called.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = localizacionTipo.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = localizacionTipo.IdCuenta;

            return base.Update(localizacionTipo);
        }

        protected override bool ValidateInfo(LocalizacionTipoInfo localizacionTipo)
        {
            return base.ValidateInfo(localizacionTipo);
        }

        public override LocalizacionTipoInfo Create()
        {
            return new LocalizacionTipoInfo();
        }

        #endregion Métodos y Funciones
    }
}
