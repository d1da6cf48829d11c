using System;
using System.Data;
using System.Windows;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Custom;

using Miratix.Data;

namespace Miratix.Business.Contabilidad
{

    /// <summary>
    /// Catalog service for posting schemes; detail loading also resolves the linked assembly and
    /// document type through their own cached services.
    /// </summary>
    public class EsquemaService : CatalogService<EsquemaInfo>
    {


        #region Constructors

        /// <summary>
        /// Creates a new instance of EsquemaService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        /// <param name="connection">Current database connection.</param>
        /// <param name="transaction">Current database transaction.</param>
        public EsquemaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Accounting", "Esquemas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Creates a new instance of EsquemaService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        /// <param name="connection">Current database connection.</param>
        public EsquemaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Creates a new instance of EsquemaService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        public EsquemaService(Guid sessionID) : this(sessionID, null) { }

        internal EsquemaService() : this(Guid.Empty) { }

        #endregion

        #region Overriden Methods
        /// <summary>
        /// This method is used to get detail information for EsquemaInfo holder class.
        /// </summary>
        /// <param name="idEsquema">Id of the scheme to be fetched.</param>
        /// <param name="esquema">Object holder of the scheme information.</param>
        /// <param name="checkStatus">Indicates whether to check or not the status code for individual requests.</param>
        public override void GetDetail(int idEsquema, EsquemaInfo esquema, bool checkStatus)
        {
            // Fills ItemInfo; every field read below depends on this call happening first.
            base.GetDetail(idEsquema, esquema, checkStatus);
            esquema.Nombre = ItemInfo["Nombre"].ToString();
            esquema.Origen = ItemInfo["Origen"].ToString();
            esquema.IdTipoDocumento = (int)ItemInfo["IdTipoDocumento"];
            esquema.IdEnsamblado = (int)ItemInfo["IdEnsamblado"];
            esquema.Clase = ItemInfo["Clase"].ToString();

            // Zero or a negative id means no assembly is linked, so Ensamblado stays unset instead
            // of triggering a failing cache lookup.
            if (esquema.IdEnsamblado > 0)
            {
                // Shares this service's session, connection and transaction so the lookup sees the
                // same uncommitted data.
                EnsambladoService ensambladoSvc = new EnsambladoService(SessionID, Connection, Transaction);
                esquema.Ensamblado = ensambladoSvc.GetDetailFromCache(esquema.IdEnsamblado);
            }

            // Same rule as the assembly: a non-positive document type id leaves DocumentType
            // unset.
            if (esquema.IdTipoDocumento > 0)
            {
                DocumentTypeService documentTypeSvc = new DocumentTypeService(SessionID, Connection, Transaction);
                esquema.DocumentType = documentTypeSvc.GetDetailFromCache(esquema.IdTipoDocumento);
            }
        }

        /// <summary>
        /// This method is used to insert or update the scheme information.
        /// </summary>
        /// <param name="esquema">Object holder containing the attributes new values.</param>
        /// <returns>Object holder with modifications.</returns>
        public override EsquemaInfo Update(EsquemaInfo esquema)
        {
            // Ensamblado and DocumentType objects are not saved; only their ids are written.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = esquema.Nombre;
            SPUpdate.Parameters.Add("@Origen", DbType.String).Value = esquema.Origen;
            SPUpdate.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = esquema.IdTipoDocumento;
            SPUpdate.Parameters.Add("@IdEnsamblado", DbType.Int32).Value = esquema.IdEnsamblado;
            SPUpdate.Parameters.Add("@Clase", DbType.String).Value = esquema.Clase;

            return base.Update(esquema);
        }

        /// <summary>
        /// Validates the scheme information.
        /// </summary>
        /// <param name="esquema">An EsquemaInfo holder object containing scheme information.</param>
        /// <returns>True or False whether the scheme information is valid or not.</returns>
        protected override bool ValidateInfo(EsquemaInfo esquema)
        {
            return base.ValidateInfo(esquema);
        }

        /// <summary>
        /// Creates a default row of EsquemaInfo type.
        /// </summary>
        /// <returns>An EsquemaInfo object.</returns>
        public override EsquemaInfo Create()
        {
            return new EsquemaInfo();
        }

        #endregion
    }

}
