/*
 * Manages the dbo.Formatos catalog, in which each format points to a stored file through a GUID
 * kept as text in IdArchivo. GetDetail reads the row and, when that GUID is not empty, loads the
 * file record and its content through FileService. Update saves a new file first, so that its ID
 * can be sent as @Formato together with the type and the name.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    /// <summary>
    /// Catálogo de formatos (dbo.Formatos): cada formato es un archivo (RDLC o XML de impresión) de un tipo de formato.
    /// </summary>
    public class FormatoService : CatalogService<FormatoInfo>
    {
        public FormatoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "Formatos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public FormatoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public FormatoService(Guid sessionID) : this(sessionID, null) { }

        internal FormatoService() : this(Guid.Empty) { }

        #region Methods

        public override void GetDetail(int idFormato, FormatoInfo formato, bool checkStatus)
        {
            base.GetDetail(idFormato, formato, checkStatus);
            formato.Nombre = ItemInfo["Nombre"].ToString();
            formato.IdFormatoTipo = (int)ItemInfo["IdFormatoTipo"];
            formato.IdArchivo = ItemInfo["IdArchivo"].ToString();
            // IdArchivo must parse as a GUID, or Guid.Parse throws FormatException. Guid.Empty
            // marks a format without a file and leaves Archivo as it was.
            if (Guid.Parse(formato.IdArchivo) != Guid.Empty)
            {
                FileService fileService = new FileService(SessionID, Connection, Transaction);
                // Load returns the file record, and GetContent is a separate call whose result is
                // stored in Content.
                formato.Archivo = fileService.Load(Guid.Parse(formato.IdArchivo));
                // Quien imprime lee la definición del reporte de Archivo.Content.
                formato.Archivo.Content = fileService.GetContent(formato.Archivo.ID);
            }
        }

        /// <summary>
        /// El archivo nuevo se guarda primero para pasar su ID en @Formato (como FormatoTipoService.SaveFormato).
        /// </summary>
        public override FormatoInfo Update(FormatoInfo formato)
        {
            // Only a new file is saved. An existing file keeps its ID, and in either case that ID
            // is then copied into IdArchivo.
            if (formato.Archivo.IsNew())
            {
                // Owner tags the saved file with this catalog's schema and table name.
                formato.Archivo.Owner = "dbo-Formatos";
                FileService fileService = new FileService(SessionID, Connection, Transaction);
                formato.Archivo = fileService.Save(formato.Archivo);
            }
            formato.IdArchivo = formato.Archivo.ID.ToString();

            SPUpdate.Parameters.Add("@IdFormatoTipo", DbType.Int32).Value = formato.IdFormatoTipo;
            // @Formato carries the file ID as a string, not the format's name; the name goes in
            // @Nombre.
            SPUpdate.Parameters.Add("@Formato", DbType.String).Value = formato.IdArchivo;
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = formato.Nombre;
            return base.Update(formato);
        }

        public override FormatoInfo Create()
        {
            return new FormatoInfo();
        }

        #endregion
    }
}
