/*
 * Catalog service for Complementos records that links each one to a software record and a license
 * record. GetDetail loads both nested objects through their own services. Update saves the license
 * first, so the complemento row is written with the license's current identity. The nested
 * services share this service's connection and transaction.
 */
using System;

using System.Data;

using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class ComplementoService : CatalogService<ComplementoInfo>
    {
        #region Constructors

        /// <summary>
        /// Binds the catalog to Maintenance and Complementos; the shorter constructors below pass
        /// null for the transaction and then the connection.
        /// </summary>
        public ComplementoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Complementos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public ComplementoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public ComplementoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        #endregion

        #region Constructors for mock

        internal ComplementoService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region CatalogService<ComplementoInfo> Members

        public override void GetDetail(int idComplemento, ComplementoInfo complemento, bool checkStatus)
        {
            // IdSoftware and IdLicencia are cast from ItemInfo, so a DBNull in either throws
            // before the nested loads run.
            base.GetDetail(idComplemento, complemento, checkStatus);
            complemento.Nombre = ItemInfo["Nombre"].ToString();
            complemento.IdSoftware = (int)ItemInfo["IdSoftware"];
            complemento.IdLicencia = (int)ItemInfo["IdLicencia"];
            complemento.Descripcion = ItemInfo["Descripcion"].ToString();
            complemento.NoVersion = ItemInfo["NoVersion"].ToString();

            SoftwareService softwareService = new SoftwareService(this.SessionID, this.Connection, this.Transaction);

            // Software and Licencia are filled in place, with status checking off, using the IDs
            // just read.
            softwareService.GetDetail(complemento.IdSoftware, complemento.Software, false);

            LicenciaService licenciaService = new LicenciaService(this.SessionID, this.Connection, this.Transaction);

            licenciaService.GetDetail(complemento.IdLicencia, complemento.Licencia, false);
        }

        public override ComplementoInfo Update(ComplementoInfo complemento)
        {
            // Actualizar primero la licencia
            LicenciaService licenciaService = new LicenciaService(this.SessionID, this.Connection, this.Transaction);
            
            // The license is saved before the complemento so that IdLicencia, sent to SPUpdate
            // below, holds the identity Update returned, including a newly assigned one for a new
            // license.
            complemento.Licencia = licenciaService.Update(complemento.Licencia);            
            complemento.IdLicencia = complemento.Licencia.Identity;

            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = complemento.Nombre;
            SPUpdate.Parameters.Add("@IdSoftware", DbType.Int32).Value = complemento.IdSoftware;
            SPUpdate.Parameters.Add("@IdLicencia", DbType.Int32).Value = complemento.IdLicencia;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = complemento.Descripcion;
            SPUpdate.Parameters.Add("@NoVersion", DbType.String).Value = complemento.NoVersion;

            return base.Update(complemento);
        }

        protected override bool ValidateInfo(ComplementoInfo complemento)
        {
            return base.ValidateInfo(complemento);
        }

        public override ComplementoInfo Create()
        {
            return new ComplementoInfo();
        }

        #endregion
    }
}
