/*
 * Catalog service for PropiedadInfo rows in dbo.Propiedades. It adds the Nombre, Propiedad and
 * DataType columns to the base catalog's load and update.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;

namespace Miratix.Business.Security
{
    #region PropiedadService

    public class PropiedadService : CatalogService<PropiedadInfo>
    {
        /// <summary>
        /// Every other constructor chains down to this one, passing null for a connection or
        /// transaction it doesn't have.
        /// </summary>
        public PropiedadService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("dbo", "Propiedades", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public PropiedadService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        public PropiedadService(Guid sessionID) : this(sessionID, null)
        {
        }

        internal PropiedadService() : this(Guid.Empty)
        {
        }

        public override void GetDetail(Int32 idPropiedad, PropiedadInfo propiedad, Boolean checkStatus)
        {
            // The base call fills ItemInfo, so it must run before the three columns are read from
            // it as strings.
            base.GetDetail(idPropiedad, propiedad, checkStatus);

            propiedad.Nombre = ItemInfo["Nombre"].ToString();
            propiedad.Propiedad = ItemInfo["Propiedad"].ToString();
            propiedad.DataType = ItemInfo["DataType"].ToString();
        }

        public override PropiedadInfo Update(PropiedadInfo propiedad)
        {
            // These parameters go onto SPUpdate before delegating to base.Update, so they are
            // already on the command when the base update uses it.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = propiedad.Nombre;
            SPUpdate.Parameters.Add("@Propiedad", DbType.String).Value = propiedad.Propiedad;
            SPUpdate.Parameters.Add("@DataType", DbType.String).Value = propiedad.DataType;

            return base.Update(propiedad);
        }

        /// <summary>
        /// Adds no rules of its own, so validity is whatever the base class decides.
        /// </summary>
        protected override Boolean ValidateInfo(PropiedadInfo propiedad)
        {
            return base.ValidateInfo(propiedad);
        }

        /// <summary>
        /// Returns a new, unfilled PropiedadInfo for the caller to populate.
        /// </summary>
        public override PropiedadInfo Create()
        {
            return new PropiedadInfo();
        }
    }

    #endregion

}
