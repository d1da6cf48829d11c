/*
 * Loads, validates and saves role records in dbo.Roles on top of the generic catalog service, and
 * exposes them through a facade.
 */
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Kernel.Security
{
    public class RolService : CatalogService<RolInfo>
    {
        internal RolService() : this(Guid.Empty) { }
        public RolService(Guid sessionID) : this(sessionID, null) { }
        public RolService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public RolService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "Roles", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        /// <summary>
        /// After the base load, copies Nombre and Url from the row.
        /// </summary>
        public override void GetDetail(int idGrupo, RolInfo rol, bool checkStatus)
        {
            base.GetDetail(idGrupo, rol, checkStatus);
            rol.Nombre = base.ItemInfo["Nombre"].ToString();
            rol.Url = base.ItemInfo["Url"].ToString();
        }
        public override RolInfo Update(RolInfo rol)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = rol.Nombre;
            SPUpdate.Parameters.Add("@Url", DbType.String).Value = rol.Url;
            return base.Update(rol);
        }
        /// <summary>
        /// Both fields are trimmed, so blank or space-only values stop the save; Nombre is checked
        /// first.
        /// </summary>
        protected override bool ValidateInfo(RolInfo info)
        {
            if (info.Nombre.Trim() == string.Empty)
                throw new BusinessException("El nombre del rol es un campo requerido.");
            if (info.Url.Trim() == string.Empty)
                throw new BusinessException("El Url del rol es un campo requerido.");
            return base.ValidateInfo(info);
        }
        public override RolInfo Create()
        {
            return new RolInfo();
        }
        /// <summary>
        /// Only forwards to the base JSON creation.
        /// </summary>
        public override RolInfo Create(string json)
        {
            return base.Create(json);
        }
    }
    /// <summary>
    /// The facade builds its service with the internal parameterless constructor, which gives an
    /// empty session id and no connection or transaction.
    /// </summary>
    public class RolFacade : CatalogFacade<RolInfo, RolService>
    {
        public RolFacade() : base(new RolService()) { }
    }
}
