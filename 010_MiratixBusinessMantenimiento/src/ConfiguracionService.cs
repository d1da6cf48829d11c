/*
 * Catalog service for Configuraciones records, plus a search by branch, keyword and tipo.
 * GetDetail fills Nombre, KeyConfiguracion, DefaultValue, Descripcion, Tipo and DataType, which
 * AplicacionService reads when it loads an application's configurations and builds the
 * configuration QR payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;

namespace Miratix.Business.Mantenimiento
{
    public class ConfiguracionService : CatalogService<ConfiguracionInfo>
    {
        /// <summary>
        /// Runs fxConfiguracionesSearch with the three filters as given and maps the rows to
        /// ConfiguracionItem objects; the SQL function decides what each filter matches. Any
        /// failure is wrapped in a BusinessException, so the null initial value is never returned.
        /// </summary>
        public List<ConfiguracionItem> BuscarConfiguraciones(int idBranch, string keyword, string tipo)
        {
            List<ConfiguracionItem> configuraciones = null;

            try
            {
                var function = new FunctionSQL("Maintenance", "fxConfiguracionesSearch", this.Connection, this.Transaction);

                function.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                function.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                function.Parameters.Add("@tipo", DbType.String).Value = tipo;

                var table = new DataTable();
                function.Fill(table);

                configuraciones = DataTableUtils.ToList<ConfiguracionItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar la configuración.", ex);
            }

            return configuraciones;
        }

        #region Constructors

        /// <summary>
        /// Binds the catalog to Maintenance and Configuraciones; the shorter constructors pass null
        /// for the transaction and then the connection.
        /// </summary>
        public ConfiguracionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Configuraciones", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public ConfiguracionService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public ConfiguracionService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        #endregion

        #region Constructors for mock

        /// <summary>
        /// Mock constructor with an empty session GUID and no connection.
        /// </summary>
        internal ConfiguracionService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region CatalogService<ConfiguracionInfo> Members

        public override void GetDetail(int idConfiguracion, ConfiguracionInfo configuracion, bool checkStatus)
        {
            // All six columns are read with ToString, so a DBNull column becomes an empty string
            // rather than an error.
            base.GetDetail(idConfiguracion, configuracion, checkStatus);
            configuracion.Nombre = ItemInfo["Nombre"].ToString();
            configuracion.KeyConfiguracion = ItemInfo["KeyConfiguracion"].ToString();
            configuracion.DefaultValue = ItemInfo["DefaultValue"].ToString();
            configuracion.Descripcion = ItemInfo["Descripcion"].ToString();
            configuracion.Tipo = ItemInfo["Tipo"].ToString();
            // DataType is used by AplicacionService.GetValue, which accepts only string, int,
            // double, long, float and boolean. Any other text, including an empty one, makes
            // configuration QR generation fail.
            configuracion.DataType = ItemInfo["DataType"].ToString();
        }

        public override ConfiguracionInfo Update(ConfiguracionInfo configuracion)
        {
            // The six columns are added to SPUpdate before base.Update is called with the same
            // object.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = configuracion.Nombre;
            SPUpdate.Parameters.Add("@KeyConfiguracion", DbType.String).Value = configuracion.KeyConfiguracion;
            SPUpdate.Parameters.Add("@DefaultValue", DbType.String).Value = configuracion.DefaultValue;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = configuracion.Descripcion;
            SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = configuracion.Tipo;
            SPUpdate.Parameters.Add("@DataType", DbType.String).Value = configuracion.DataType;

            return base.Update(configuracion);
        }

        protected override bool ValidateInfo(ConfiguracionInfo configuracion)
        {
            return base.ValidateInfo(configuracion);
        }

        public override ConfiguracionInfo Create()
        {
            return new ConfiguracionInfo();
        }

        #endregion
    }
}
