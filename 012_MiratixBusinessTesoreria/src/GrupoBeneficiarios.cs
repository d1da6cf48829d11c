/*
 * Declares a facade, record and service for GrupoBeneficiarios in namespace
 * Miratix.Business.tesoreria, which C# keeps apart from Miratix.Business.Tesoreria because names
 * are case-sensitive. The service is built with the same Treasury and GruposBeneficiario names as
 * GrupoBeneficiarioService and moves Nombre and IdCuenta the same way.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Data;

namespace Miratix.Business.tesoreria
{
    public class GrupoBeneficiariosFacade : CatalogFacade<GrupoBeneficiariosInfo, GrupoBeneficiariosService>
    {
        public GrupoBeneficiariosFacade()
            : base(new GrupoBeneficiariosService())
        {
        }
    }

    /// <summary>
    /// Every public property is serialized by Newtonsoft.Json; Nombre starts empty.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class GrupoBeneficiariosInfo : CatalogInfo
    {
        public GrupoBeneficiariosInfo()
        {
            Nombre = String.Empty;
        }
        public string Nombre
        {
            get;
            set;
        }
        public int IdCuenta
        {
            get;
            set;
        }
    }

    public class GrupoBeneficiariosService : CatalogService<GrupoBeneficiariosInfo>
    {
        #region Constructors
        /// <summary>
        /// Every other constructor chains here; null connection and transaction are allowed.
        /// </summary>
        public GrupoBeneficiariosService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Treasury", "GruposBeneficiario", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public GrupoBeneficiariosService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public GrupoBeneficiariosService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal GrupoBeneficiariosService()
            : this(Guid.Empty) { }

        #endregion

        #region Methods
        /// <summary>
        /// Maps the two fields out of ItemInfo after base.GetDetail has run.
        /// </summary>
        public override void GetDetail(int idGrupoBeneficiarios, GrupoBeneficiariosInfo grupoBeneficiarios, bool checkStatus)
        {
            base.GetDetail(idGrupoBeneficiarios, grupoBeneficiarios, checkStatus);
            grupoBeneficiarios.Nombre = ItemInfo["Nombre"].ToString();
            grupoBeneficiarios.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// Parameters go onto SPUpdate before base.Update executes it.
        /// </summary>
        public override GrupoBeneficiariosInfo Update(GrupoBeneficiariosInfo grupoBeneficiarios)
        {
            
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = grupoBeneficiarios.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = grupoBeneficiarios.IdCuenta;
            return base.Update(grupoBeneficiarios);
        }

        /// <summary>
        /// Adds no rules; only the base checks apply.
        /// </summary>
        protected override bool ValidateInfo(GrupoBeneficiariosInfo grupoBeneficiarios)
        {

            return base.ValidateInfo(grupoBeneficiarios);
        }

        #endregion

        #region Overrides
        public override GrupoBeneficiariosInfo Create()
        {
            return new GrupoBeneficiariosInfo();
        }

        #endregion

    }
}
