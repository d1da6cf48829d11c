/*
 * Catalog service for the DocumentosTipos table in the RH schema, with Nombre and Proceso added to
 * the base load and save. BuscarDocumentoTipo searches by branch and keyword in the database, then
 * keeps only the rows whose Proceso matches. The constructors chain down to the three-argument
 * form.
 */
using System.Data.SqlClient;
using Miratix.Kernel.Business;
using System;
using Miratix.Data;
using System.Data;
using System.Collections.Generic;
using Miratix.Kernel.Common;
using System.Linq;

namespace Miratix.Business.RH
{

    public class DocumentoTipoService : CatalogService<DocumentoTipoInfo>
    {


        /// <summary>
        /// The branch and keyword filters run in the database; the proceso filter runs afterward in
        /// memory.
        /// </summary>
        public List<DocumentoTipoInfo> BuscarDocumentoTipo(string proceso, string keyWord, int idBranch)
        {
            List<DocumentoTipoInfo> retVal = null;
            try
            {
                // Only the connection is passed here, not the service's Transaction.
                FunctionSQL fn = new FunctionSQL("RH", "fxDocumentosTiposSearch", Connection);
                fn.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                fn.Parameters.Add("@Keyword", DbType.String).Value = keyWord;
                DataTable dt = new DataTable();
                dt = fn.GetTable();
                retVal =DataTableUtils.ToList<DocumentoTipoInfo>(dt);
            }
            catch (Exception ex)
            {
                // A failed search is wrapped, so the in-memory filter below only runs on a list
                // that was loaded.
                throw new BusinessException("Error al buscar Tipos de Descuentos", ex);
            }

            // Matching uses ordinal ==, so case and spacing must match exactly. For example, with
            // proceso "Alta", rows with Proceso "Alta" stay and rows with "alta" are dropped.
            List<DocumentoTipoInfo> retVal2 = retVal.Where(x => x.Proceso == proceso).ToList();
            return retVal2;
        }



        public DocumentoTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "DocumentosTipos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public DocumentoTipoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {

        }

        public DocumentoTipoService(Guid sessionID) : this(sessionID, null)
        {

        }

        internal DocumentoTipoService() : this(Guid.Empty)
        {
        }

        /// <summary>
        /// Reads Nombre and Proceso from the row that the base call loads into ItemInfo.
        /// </summary>
        public override void GetDetail(int idDocumentoTipo, DocumentoTipoInfo documentoTipo, bool checkStatus)
        {
            base.GetDetail(idDocumentoTipo, documentoTipo, checkStatus);
            documentoTipo.Nombre = ItemInfo["Nombre"].ToString();
            documentoTipo.Proceso = ItemInfo["Proceso"].ToString();
        }

        /// <summary>
        /// Both columns go onto SPUpdate before base.Update runs it.
        /// </summary>
        public override DocumentoTipoInfo Update(DocumentoTipoInfo documentoTipo)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = documentoTipo.Nombre;
            SPUpdate.Parameters.Add("@Proceso", DbType.String).Value = documentoTipo.Proceso;
            return base.Update(documentoTipo);
        }

        protected override bool ValidateInfo(DocumentoTipoInfo documentoTipo)
        {
            return base.ValidateInfo(documentoTipo);
        }

        public override DocumentoTipoInfo Create()
        {
            return new DocumentoTipoInfo();
        }
    }
}
