/*
 * Manages software-licence records together with the documents attached to them. GetDetail reads
 * the licence columns through ItemInfo and then fills the linked Sistema, TipoLicencia and
 * document list, all through services and SQL functions that share this service's session,
 * connection and transaction. Update writes the licence through base.Update and then applies the
 * document list's pending changes with DocumentosUpdate, keyed by the returned Identity. Files
 * themselves go through the kernel FileService: CrearDocumento builds a file from JSON,
 * AgregarDocumento saves a file and links it to a licence and document type, and EliminarDocumento
 * removes that link before deleting the file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Service layer for Licencia entity.
    /// </summary>
    public class LicenciaService : CatalogService<LicenciaInfo>
    {
        #region Metodos

        /// <summary>
        /// Applies the State marker on each LicenciaDocumento. All "DELETED" entries are removed
        /// first, then every "ADDED" or "MODIFIED" entry is written, so a type that is deleted and
        /// re-added in the same list ends up present. Other states, and any other casing, are
        /// skipped. A null list throws inside the try and surfaces as a BusinessException.
        /// </summary>
        public void DocumentosUpdate(int idLicencia, List<LicenciaDocumento> documentos)
        {
            try
            {
                documentos.FindAll(i => i.State == "DELETED").ForEach((i) =>
                {
                    // Each document gets its own stored procedure object, and deletion is keyed
                    // only by licence and document type, so the document value is not needed here.
                    StoredProcedure onStoredProcedure = new StoredProcedure("Maintenance", "LicenciasDocumentosDEL", this.Connection, this.Transaction);
                    onStoredProcedure.Parameters.Add("@IdLicencia", DbType.Int32).Value = idLicencia;
                    onStoredProcedure.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = i.IdTipoDocumeno;
                    onStoredProcedure.Execute();
                });

                documentos.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED").ForEach((i) =>
                {
                    // Added and modified entries both go through this same UPD procedure with
                    // identical parameters.
                    StoredProcedure onStoredProcedure = new StoredProcedure("Maintenance", "LicenciasDocumentosUPD", this.Connection, this.Transaction);

                    onStoredProcedure.Parameters.Add("@IdLicencia", DbType.Int32).Value = idLicencia;
                    onStoredProcedure.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = i.IdTipoDocumeno;
                    onStoredProcedure.Parameters.Add("@Documento", DbType.String).Value = i.Documento;
                    // The audit fields come from the current session: the user's Identity, and the
                    // workstation as text.
                    onStoredProcedure.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                    onStoredProcedure.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation.ToString();

                    onStoredProcedure.Execute();
                });
            }
            catch (Exception onException)
            {
                // A failure stops the loop midway; calls that have already executed stay applied
                // unless the caller rolls back the transaction it passed in.
                throw new BusinessException("Error al actualizar los documentos de la licencia.", onException);
            }
        }

        /// <summary>
        /// Returns the licence's documents in the LicenciaDocumento shape that DocumentosUpdate
        /// consumes; GetDetail uses this method to fill licencia.Documentos.
        /// </summary>
        public List<LicenciaDocumento> getDocumentos(int idLicencia)
        {
            List<LicenciaDocumento> lst = new List<LicenciaDocumento>();
            try
            {
                FunctionSQL onFunction = new FunctionSQL("Maintenance", "fxLicenciasDocumentos", this.Connection, this.Transaction);
                onFunction.Parameters.Add("@IdLicencia", DbType.Int32).Value = idLicencia;
                DataTable documentos = new DataTable();
                onFunction.Fill(documentos);
                lst = DataTableUtils.ToList<LicenciaDocumento>(documentos);
            }
            catch (Exception onException)
            {
                throw new BusinessException("Error al listar documentos de la licencia.", onException);
            }
            return lst;
        }

        /// <summary>
        /// Unlike getDocumentos, this reads fxDocumentosLicenciasLST and maps the rows to Documento
        /// objects. The null initial value is never returned, because a failure throws.
        /// </summary>
        public List<Documento> LoadDocumentos(int idLicencia)
        {
            List<Documento> documentos = null;
            try
            {
                FunctionSQL onFunction = new FunctionSQL("Maintenance", "fxDocumentosLicenciasLST", this.Connection, this.Transaction);
                onFunction.Parameters.Add("@IdLicencia", DbType.Int32).Value = idLicencia;
                DataTable dtDocumentos = new DataTable();
                onFunction.Fill(dtDocumentos);
                documentos = DataTableUtils.ToList<Documento>(dtDocumentos);
            }
            catch (Exception onException)
            {
                throw new BusinessException("Error al cargar los documentos de la licencia de Software.", onException);
            }
            return documentos;
        }

        /// <summary>
        /// JObject.Parse accepts only a JSON object, so an array, malformed text or null fails and
        /// is rethrown as a BusinessException. The parsed object is turned back into text before
        /// FileService.Create sees it.
        /// </summary>
        public FileInfo CrearDocumento(string json)
        {
            FileInfo documento = new FileInfo();
            try
            {
                Miratix.Kernel.Business.FileService onFileService = new Miratix.Kernel.Business.FileService(this.SessionID, this.Connection, this.Transaction);
                JObject obj = JObject.Parse(json);

                documento = onFileService.Create(obj.ToString());

                // ContentType and Owner are set on the returned object after Create, and nothing
                // in this method saves them.
                documento.ContentType = "images";
                documento.Owner = "Maintenance-licencias";
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear el documento desde JSON", ex);
            }

            return documento;
        }

        public void AgregarDocumento(int idLicencia, int idTipoDocumento, FileInfo documento)
        {
            try
            {
                documento.Owner = "mantenimiento-licencias";
                Miratix.Kernel.Business.FileService onFileService = new Miratix.Kernel.Business.FileService(this.SessionID, this.Connection, this.Transaction);

                // The saved object replaces the local reference, so documento.ID below is the
                // value returned by Save.
                documento = onFileService.Save(documento);

                StoredProcedure onStoredProcedure = new StoredProcedure("Maintenance", "LicenciasDocumentosINS", this.Connection, this.Transaction);

                onStoredProcedure.Parameters.Add("@IdLicencia", DbType.Int32).Value = idLicencia;
                onStoredProcedure.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;
                onStoredProcedure.Parameters.Add("@Documento", DbType.Guid).Value = documento.ID;
                onStoredProcedure.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
                onStoredProcedure.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;

                onStoredProcedure.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el documento", ex);
            }
        }

        /// <summary>
        /// Removes the link row for the licence and document type first and only then deletes the
        /// stored file by idArchivo; if the first call throws, the file is left in place.
        /// </summary>
        public void EliminarDocumento(int idLicencia, int idTipoDocumento, Guid idArchivo)
        {
            try
            {
                StoredProcedure onStoredProcedure = new StoredProcedure("Maintenance", "LicenciasDocumentosDEL", this.Connection, this.Transaction);

                onStoredProcedure.Parameters.Add("@IdLicencia", DbType.Int32).Value = idLicencia;
                onStoredProcedure.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;

                onStoredProcedure.Execute();
                Miratix.Kernel.Business.FileService onFileService = new Miratix.Kernel.Business.FileService(this.SessionID, this.Connection, this.Transaction);
                onFileService.Delete(idArchivo);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el documento", ex);
            }
        }

        #endregion Metodos

        #region Constructores

        /// <summary>
        /// The shorter constructors chain here: null connection or transaction values are stored as
        /// given, and the internal constructor uses Guid.Empty as the session.
        /// </summary>
        public LicenciaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Licencias", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public LicenciaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public LicenciaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal LicenciaService()
            : this(Guid.Empty)
        {
        }

        #endregion Constructores

        /// <summary>
        /// Each DateTime cast needs a non-null column, so a licence whose four dates include one
        /// that is empty in the database throws here. Text columns such as NumSerie become empty
        /// strings on DBNull instead.
        /// </summary>
        public override void GetDetail(int idLicencia, LicenciaInfo licencia, bool checkStatus)
        {
            base.GetDetail(idLicencia, licencia, checkStatus);
            licencia.IdSistema = (int)ItemInfo["IdSistema"];
            licencia.IdTipoLicencia = (int)ItemInfo["IdTipoLicencia"];
            licencia.Adquisicion = (DateTime)ItemInfo["Adquisicion"];
            licencia.Activacion = (DateTime)ItemInfo["Activacion"];
            licencia.Vencimiento = (DateTime)ItemInfo["Vencimiento"];
            licencia.IdSubMarca = (int)ItemInfo["IdSubMarca"];
            licencia.NumSerie = ItemInfo["NumSerie"].ToString();
            licencia.Clabe = ItemInfo["Clabe"].ToString();
            licencia.CantActivacion = (int)ItemInfo["CantActivacion"];
            licencia.IdPropietario = (int)ItemInfo["IdPropietario"];
            licencia.IdComprobante = ItemInfo["IdComprobante"].ToString();
            licencia.FechaComprobante = (DateTime)ItemInfo["FechaComprobante"];

            // Sistema and TipoLicencia are both loaded with checkStatus false, independent of the
            // caller's value.
            SistemaService onSistema = new SistemaService(this.SessionID, this.Connection, this.Transaction);
            onSistema.GetDetail(licencia.IdSistema, licencia.Sistema, false);

            TipoLicenciaService onTipoLicencia = new TipoLicenciaService(this.SessionID, this.Connection, this.Transaction);
            onTipoLicencia.GetDetail(licencia.IdTipoLicencia, licencia.TipoLicencia, false);

            // Documents are read with idLicencia, the requested key, rather than with a value
            // taken from ItemInfo.
            licencia.Documentos = getDocumentos(idLicencia);
        }

        /// <summary>
        /// All licence columns go onto SPUpdate before base.Update. Documents are saved afterwards
        /// with info.Identity, so a licence inserted now gets its new key, say 305, before any
        /// LicenciasDocumentosUPD row refers to it.
        /// </summary>
        public override LicenciaInfo Update(LicenciaInfo licencia)
        {
            SPUpdate.Parameters.Add("@IdSistema", DbType.Int32).Value = licencia.IdSistema;
            SPUpdate.Parameters.Add("@IdTipoLicencia", DbType.Int32).Value = licencia.IdTipoLicencia;
            SPUpdate.Parameters.Add("@Adquisicion", DbType.DateTime).Value = licencia.Adquisicion;
            SPUpdate.Parameters.Add("@Activacion", DbType.DateTime).Value = licencia.Activacion;
            SPUpdate.Parameters.Add("@Vencimiento", DbType.DateTime).Value = licencia.Vencimiento;
            SPUpdate.Parameters.Add("@IdSubMarca", DbType.Int32).Value = licencia.IdSubMarca;
            SPUpdate.Parameters.Add("@NumSerie", DbType.String).Value = licencia.NumSerie;
            SPUpdate.Parameters.Add("@Clabe", DbType.String).Value = licencia.Clabe;
            SPUpdate.Parameters.Add("@CantActivacion", DbType.Int32).Value = licencia.CantActivacion;
            SPUpdate.Parameters.Add("@IdPropietario", DbType.Int32).Value = licencia.IdPropietario;
            SPUpdate.Parameters.Add("@IdComprobante", DbType.String).Value = licencia.IdComprobante;
            SPUpdate.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = licencia.FechaComprobante;

            LicenciaInfo info = new LicenciaInfo();
            info = base.Update(licencia);
            DocumentosUpdate(info.Identity, licencia.Documentos);

            return info;
        }

        protected override bool ValidateInfo(LicenciaInfo licencia)
        {
            return base.ValidateInfo(licencia);
        }

        public override LicenciaInfo Create()
        {
            return new LicenciaInfo();
        }
    }
}
