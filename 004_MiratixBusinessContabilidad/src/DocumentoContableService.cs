/*
 * Reads and writes accounting documents together with their entity and amount detail rows.
 * GetDetail loads the header through the base class, then the document type through
 * DocumentTypeService, then both detail lists through table functions. Update saves the header
 * first through the base stored procedure. It then handles each detail list in two passes: first
 * deleting stored rows, then inserting and modifying. Every command uses the connection and
 * transaction held by the service, so a caller that supplies a transaction gets header and details
 * in one unit of work.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Serialization;

using Miratix.Data;

using Newtonsoft.Json;


namespace Miratix.Business.Contabilidad
{
    public class DocumentoContableService : CatalogService<DocumentoContableInfo>
    {
        #region Combobox Datatable methods

        /// <summary>
        /// Returns the table from fxCatalogosList, which takes no parameters. Failures become
        /// BusinessException.
        /// </summary>
        public DataTable CatalogosList()
        {
            try
            {
                FunctionSQL function = new FunctionSQL("Accounting", "fxCatalogosList", Connection, Transaction);
                DataTable result = function.GetTable();

                return result;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener los datos de los catalogos.", e);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// This is the full constructor. The shorter ones chain into it, supplying a null
        /// transaction, then a null connection, then Guid.Empty.
        /// </summary>
        public DocumentoContableService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Accounting", "DocumentosContables", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public DocumentoContableService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public DocumentoContableService(Guid sessionID) : this(sessionID, null) { }
        
        internal DocumentoContableService() : this(Guid.Empty) { }

        #endregion

        #region Overrides

        public override void GetDetail(int idDocumentoContable, DocumentoContableInfo documentoContable, bool checkStatus)
        {
            base.GetDetail(idDocumentoContable, documentoContable, checkStatus);

            // IdDocumentoTipo throws if its column is null. The string columns go through
            // ToString, which gives an empty string for DBNull.
            documentoContable.IdDocumentoTipo = (int)ItemInfo["IdDocumentoTipo"];
            documentoContable.Schema = ItemInfo["Schema"].ToString();
            documentoContable.Objeto = ItemInfo["Objeto"].ToString();
            documentoContable.IdObjeto = ItemInfo["IdObjeto"].ToString();
            documentoContable.Referencia = ItemInfo["Referencia"].ToString();

            DocumentTypeService documentType = new DocumentTypeService(SessionID, Connection, Transaction);
            // Fills the document's own _Documento instance, so the read-only Documento property
            // shows the loaded type. Status checking is turned off for this lookup.
            documentType.GetDetail(documentoContable.IdDocumentoTipo, documentoContable._Documento, false);

            // Both detail lists are replaced wholesale with the rows read from the database.
            fillEntidades(idDocumentoContable, documentoContable);
            fillImportes(idDocumentoContable, documentoContable);
        }

        public override DocumentoContableInfo Update(DocumentoContableInfo documentoContable)
        {
            // These parameters must be added before base.Update executes SPUpdate.
            SPUpdate.Parameters.Add("@IdDocumentoTipo", System.Data.DbType.Int32).Value = documentoContable.IdDocumentoTipo;
            SPUpdate.Parameters.Add("@Schema", System.Data.DbType.String).Value = documentoContable.Schema;
            SPUpdate.Parameters.Add("@Objeto", System.Data.DbType.String).Value = documentoContable.Objeto;
            SPUpdate.Parameters.Add("@IdObjeto", System.Data.DbType.String).Value = documentoContable.IdObjeto;
            SPUpdate.Parameters.Add("@Referencia", System.Data.DbType.String).Value = documentoContable.Referencia;

            // The detail writes below use result rather than the incoming object, so they take the
            // document identity from what the header save returned.
            DocumentoContableInfo result = base.Update(documentoContable);
            try
            {
                foreach (EntidadItem docDetail in documentoContable.Entidades)
                {
                    // A DELETED item with ID 0 or less is skipped. For items DELETED/5, DELETED/0
                    // and ADDED/0, only ID 5 is deleted, and the ADDED item is written in the next
                    // loop.
                    if (docDetail.State == "DELETED" && docDetail.ID > 0)
                    {
                        DeleteEntidad(result, docDetail);
                    }
                }

                // All deletions finish before any write starts. State is compared as exact
                // strings, and any value other than DELETED, ADDED or MODIFIED is ignored.
                foreach (EntidadItem docDetail in documentoContable.Entidades)
                {
                    if (docDetail.State == "ADDED" || docDetail.State == "MODIFIED")
                    {
                        UpdateEntidad(result, docDetail);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure in either pass is wrapped here, and by then the header update has
                // already run.
                throw new BusinessException("Error al actualizar el detalle de las Entidades", e);
            }
            try
            {
                // Amount details follow the same delete-then-write order as entities.
                foreach (ImporteItem docDetail in documentoContable.Importes)
                {
                    if (docDetail.State == "DELETED" && docDetail.ID > 0)
                    {
                        DeleteImporte(result, docDetail);
                    }
                }

                foreach (ImporteItem docDetail in documentoContable.Importes)
                {
                    if (docDetail.State == "ADDED" || docDetail.State == "MODIFIED")
                    {
                        UpdateImporte(result, docDetail);
                    }
                }
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al actualizar el detalle de las Importes", e);
            }



            return result;
        }
        /// <summary>
        /// Adds no checks beyond the base validation.
        /// </summary>
        protected override bool ValidateInfo(DocumentoContableInfo documentoContable)
        {
            return base.ValidateInfo(documentoContable);
        }

        public override DocumentoContableInfo Create()
        {
            return new DocumentoContableInfo();
        }
        #endregion

        #region DocumentoContable detail methods
        private void DeleteEntidad(DocumentoContableInfo document, EntidadItem docDetail)
        {
            // Deletes by both the document identity and the detail ID, within the current
            // transaction.
            DbCommand command = new DbCommand("Accounting.EntidadesDEL", Connection, Transaction);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.Add("@IdDocumentoContable", DbType.Int32).Value = document.Identity;
            command.Parameters.Add("@ID", DbType.Int32).Value = docDetail.ID;
            command.ExecuteNonQuery();
        }
        private void DeleteImporte(DocumentoContableInfo document, ImporteItem docDetail)
        {
            DbCommand command = new DbCommand("Accounting.ImportesDEL", Connection, Transaction);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.Add("@IdDocumentoContable", DbType.Int32).Value = document.Identity;
            command.Parameters.Add("@ID", DbType.Int32).Value = docDetail.ID;
            command.ExecuteNonQuery();
        }
        private void UpdateEntidad(DocumentoContableInfo document, EntidadItem detail)
        {
            StoredProcedure spUpdate = new StoredProcedure("Accounting", "EntidadesUPD", Connection, Transaction);

            // ID is declared InputOutput and sent with the item's current value, alongside the
            // owning document's identity.
            spUpdate.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = detail.ID;
            spUpdate.Parameters.Add("@IdDocumentoContable", DbType.Int32).Value = document.Identity;
            spUpdate.Parameters.Add("@Descripcion", DbType.String).Value = detail.Descripcion;
            spUpdate.Parameters.Add("@Catalogo", DbType.String).Value = detail.Catalogo;
            spUpdate.Parameters.Add("@Llave", DbType.String).Value = detail.Llave;
            spUpdate.Execute();
        }
        private void UpdateImporte(DocumentoContableInfo document, ImporteItem detail)
        {
            StoredProcedure spUpdate = new StoredProcedure("Accounting", "ImportesUPD", Connection, Transaction);

            // For an amount, only ID, the owner's identity and Nombre are sent.
            spUpdate.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = detail.ID;
            spUpdate.Parameters.Add("@IdDocumentoContable", DbType.Int32).Value = document.Identity;
            spUpdate.Parameters.Add("@Nombre", DbType.String).Value = detail.Nombre;
            spUpdate.Execute();
        }

        private void fillEntidades(int idDocumentoContable, DocumentoContableInfo info)
        {
            FunctionSQL function = new FunctionSQL("Accounting", "fxEntidadesSEL", this.Connection, Transaction);
            function.Parameters.Add("@IdDocumentoContable", DbType.Int32).Value = idDocumentoContable;
            DataTable spDoc = function.GetTable();
            // DataTableUtils.ToList maps the returned rows into EntidadItem objects, replacing
            // whatever list was there.
            info.Entidades = DataTableUtils.ToList<EntidadItem>(spDoc);

        }
        public EntidadItem CreateEntidad(string json)
        {
            // Plain JSON deserialization with default settings, with no database access and no
            // session data.
            EntidadItem item = JsonConvert.DeserializeObject<EntidadItem>(json);
            
            return item;
        }

        private void fillImportes(int idDocumentoContable, DocumentoContableInfo info)
        {
            FunctionSQL function = new FunctionSQL("Accounting", "fxImportesSEL", this.Connection, Transaction);
            function.Parameters.Add("@IdDocumentoContable", DbType.Int32).Value = idDocumentoContable;
            DataTable spDoc = function.GetTable();
            info.Importes = DataTableUtils.ToList<ImporteItem>(spDoc);
        }
        public ImporteItem CreateImporte(string json)
        {
            // Unlike CreateEntidad, dates here are parsed through a JavascriptDateConverter built
            // with the session ID.
            ImporteItem item = JsonConvert.DeserializeObject<ImporteItem>(json
                , new JavascriptDateConverter(SessionID));
            return item;
        }
        #endregion
    }
}
