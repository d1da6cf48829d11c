/*
 * Maps document type records between the Maintenance TiposDocumento catalog and DocumentoTipoInfo,
 * reading extra columns after the base detail load and adding extra parameters before the base
 * update.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using FileInfo = Miratix.Kernel.Business.FileInfo;

namespace Miratix.Business.Mantenimiento
{
  public class DocumentoTipoService : CatalogService<DocumentoTipoInfo>
  {
    /// <summary>
    /// Every shorter constructor chains here, passing null for the transaction and, for the
    /// internal one, also a null connection and an empty session id.
    /// </summary>
    public DocumentoTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
      : base("Maintenance", "TiposDocumento", sessionID)
    {
      Connection = connection;
      Transaction = transaction;
    }

    public DocumentoTipoService(Guid sessionID, IDbConnection connection)
      : this(sessionID, connection, null)
    { }

    public DocumentoTipoService(Guid sessionID)
      : this(sessionID, null)
    { }

    internal DocumentoTipoService()
      : this(Guid.Empty)
    { }

    public override void GetDetail(int idDocumentoTipo, DocumentoTipoInfo documentoTipo, bool checkStatus)
    {
      // Runs first because the lines below read the ItemInfo it leaves; a DBNull in IdServicioTipo
      // or IdCuenta makes the int casts throw.
      base.GetDetail(idDocumentoTipo, documentoTipo, checkStatus);
      documentoTipo.Nombre = ItemInfo["Nombre"].ToString();
      documentoTipo.MimeType = ItemInfo["MimeType"].ToString();
      documentoTipo.IdServicioTipo = (int)ItemInfo["IdServicioTipo"];
      documentoTipo.IdCuenta = (int)ItemInfo["IdCuenta"];
    }

    public override DocumentoTipoInfo Update(DocumentoTipoInfo documentoTipo)
    {
      // The four type-specific parameters must be on SPUpdate before base.Update runs it.
      SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = documentoTipo.Nombre;
      SPUpdate.Parameters.Add("@MimeType", DbType.String).Value = documentoTipo.MimeType;
      SPUpdate.Parameters.Add("@IdServicioTipo", DbType.Int32).Value = documentoTipo.IdServicioTipo;
      SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = documentoTipo.IdCuenta;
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
