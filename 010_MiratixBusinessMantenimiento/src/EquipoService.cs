/*
 * Data access for equipment in the Maintenance schema: table functions fill a DataTable that
 * DataTableUtils turns into lists, stored procedures insert and delete photo and document links
 * and refresh lines, and FileService creates, saves and deletes the files behind them. Every
 * method runs on the Connection and Transaction given to the constructor, so a facade can commit
 * or roll back file and row changes together. The added operations wrap any failure in a
 * BusinessException with a Spanish message and the original as inner exception. GetDetail and
 * Update extend the catalog base with the equipment-specific columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FileInfo = Miratix.Kernel.Business.FileInfo;

namespace Miratix.Business.Mantenimiento
{
  public class EquipoService : CatalogService<EquipoInfo>
  {
    public List<Documento> LoadDocumentos(int idEquipo)
    {
      List<Documento> documentos = null;
      try
      {
        FunctionSQL function = new FunctionSQL("Maintenance", "fxDocumentosEquipoLST", Connection, Transaction);
        function.Parameters.Add("@IdEquipo", DbType.Int32).Value = idEquipo;
        DataTable table = new DataTable();
        // The DataTable filled here is converted by DataTableUtils.ToList; any exception, from the
        // query or the conversion, is wrapped below.
        function.Fill(table);
        documentos = DataTableUtils.ToList<Documento>(table);
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al cargar los documentos del equipo.", ex);
      }

      return documentos;
    }

    public List<FotografiaEquipo> CargarFotografias(int idEquipo)
    {
      List<FotografiaEquipo> fotografias = null;
      try
      {
        FunctionSQL function = new FunctionSQL("Maintenance", "fxEquipoFotografias", Connection, Transaction);
        function.Parameters.Add("@IdEquipo", DbType.Int32).Value = idEquipo;
        DataTable table = new DataTable();
        function.Fill(table);
        fotografias = DataTableUtils.ToList<FotografiaEquipo>(table);
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al cargar las fotografías del equipo.", ex);
      }

      return fotografias;
    }

    public List<EquipoItem> BuscarEquipos(int idBranch, string keyword, int idServicioTipo)
    {
      List<EquipoItem> equipos = null;
      try
      {
        FunctionSQL function = new FunctionSQL("Maintenance", "fxEquiposSearch", Connection, Transaction);
        function.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
        // The keyword is passed as given, so null or empty text reaches the database function
        // unchanged.
        function.Parameters.Add("@Keyword", DbType.String).Value = keyword;
        function.Parameters.Add("@IdServicioTipo", DbType.Int32).Value = idServicioTipo;
        DataTable table = new DataTable();
        function.Fill(table);
        equipos = DataTableUtils.ToList<EquipoItem>(table);
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al buscar el equipo.", ex);
      }

      return equipos;
    }

    public FotografiaEquipo CrearFotografia(string json)
    {
      var fotografia = new FotografiaEquipo();
      try
      {
        // Deserializes the whole JSON with a session-bound date converter, then overrides Fecha
        // with today's date, so any date in the JSON is discarded.
        fotografia = JsonConvert.DeserializeObject<FotografiaEquipo>(json, new JavascriptDateConverter(SessionID));
        fotografia.Fecha = DateTime.Today;

        // The JSON is parsed a second time to hand only the Archivo property's text to
        // FileService.Create; if that property is missing, the indexer yields null and ToString
        // throws, which ends up as the BusinessException below.
        JObject jsonObject = JObject.Parse(json);
        var fileService = new FileService(SessionID, Connection, Transaction);
        fotografia.Archivo = fileService.Create(jsonObject["Archivo"].ToString());
        // Owner is set after Create, so it replaces whatever Create assigned.
        fotografia.Archivo.Owner = "Maintenance-Equipos";
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al crear la fotografía de equipo desde JSON", ex);
      }

      return fotografia;
    }

    public FileInfo CrearDocumento(string json)
    {
      var documento = new FileInfo();
      try
      {
        var fileService = new FileService(SessionID, Connection, Transaction);
        // Parsing first rejects malformed JSON; the reformatted text of the whole object, not one
        // property, goes to FileService.Create.
        JObject jsonObject = JObject.Parse(json);
        documento = fileService.Create(jsonObject.ToString());
        // ContentType and Owner are fixed here regardless of the JSON content.
        documento.ContentType = "images";
        documento.Owner = "Maintenance-Equipos";
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al crear el documento desde JSON", ex);
      }

      return documento;
    }
    
    public void AgregarFotografia(int idEquipo, FotografiaEquipo foto)
    {
      try
      {
        var fileService = new FileService(SessionID, Connection, Transaction);
        // Owner is set before the save and replaces the value CrearFotografia assigned.
        foto.Archivo.Owner = "mantenimiento-equipos";
        // Saving first yields the Archivo whose ID the insert below records; the saved instance
        // replaces the original on foto.
        foto.Archivo = fileService.Save(foto.Archivo);

        StoredProcedure sp = new StoredProcedure("Maintenance", "EquipoFotografiaINS", Connection, Transaction);
        sp.Parameters.Add("@IdArchivo", DbType.Guid).Value = foto.Archivo.ID;
        sp.Parameters.Add("@IdEquipo", DbType.Int32).Value = idEquipo;
        sp.Parameters.Add("@Fecha", DbType.DateTime).Value = foto.Fecha;
        sp.Parameters.Add("@Descripcion", DbType.String).Value = foto.Descripcion;
        // Audit columns come from the current session's workstation and user identity.
        sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
        sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
        sp.Execute();
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al guardar la fotografía", ex);
      }
    }

    public void AgregarDocumento(int idEquipo, int idTipoDocumento, FileInfo documento)
    {
      try
      {
        documento.Owner = "mantenimiento-equipos";
        var fileService = new FileService(SessionID, Connection, Transaction);
        // Reassigns the local parameter to the saved file so its ID feeds @Documento; the caller's
        // reference still points to the object passed in.
        documento = fileService.Save(documento);

        StoredProcedure sp = new StoredProcedure("Maintenance", "EquiposDocumentosINS", Connection, Transaction);
        sp.Parameters.Add("@IdEquipo", DbType.Int32).Value = idEquipo;
        sp.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;
        sp.Parameters.Add("@Documento", DbType.Guid).Value = documento.ID;
        sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
        sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
        sp.Execute();
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al guardar el documento", ex);
      }
    }

    public void EliminarDocumento(int idEquipo, int idTipoDocumento, Guid idArchivo)
    {
      try
      {
        // The link is deleted by equipment and document type only; idArchivo is used just for the
        // file deletion after it.
        StoredProcedure sp = new StoredProcedure("Maintenance", "EquiposDocumentosDEL", Connection, Transaction);
        sp.Parameters.Add("@IdEquipo", DbType.Int32).Value = idEquipo;
        sp.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = idTipoDocumento;
        sp.Execute();

        // The file goes after its row, through a file service on the same connection and
        // transaction, so the facade's rollback covers both steps.
        var fileService = new FileService(SessionID, Connection, Transaction);
        fileService.Delete(idArchivo);
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al eliminar el documento", ex);
      }
    }

    public void EliminarFotografia(int idEquipo, Guid idArchivo)
    {
      try
      {
        // Here the row is matched by both equipment and file id before the file itself is deleted.
        StoredProcedure sp = new StoredProcedure("Maintenance", "EquipoFotografiaDEL", Connection, Transaction);
        sp.Parameters.Add("@IdEquipo", DbType.Int32).Value = idEquipo;
        sp.Parameters.Add("@IdArchivo", DbType.Guid).Value = idArchivo;
        sp.Execute();

        var fileService = new FileService(SessionID, Connection, Transaction);
        fileService.Delete(idArchivo);
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al eliminar la fotografía del equipo.", ex);
      }
    }

    /// <summary>
    /// Refresca las líneas de los equipos de la sucursal.
    /// </summary>
    public void RefreshLinea(int idSucursal)
    {
      try
      {
        StoredProcedure sp = new StoredProcedure("Maintenance", "EquiposRefreshLinea", Connection, Transaction);
        sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
        sp.Execute();
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al refrescar las líneas de los equipos.", ex);
      }
    }

    public List<FotografiaEquipo> LoadFotografias(int idEquipo)
    {
      return null;
    }

    /// <summary>
    /// All other constructors chain here with a null transaction, and the internal one also with a
    /// null connection and empty session id; the base receives the Maintenance schema and Equipos
    /// catalog names.
    /// </summary>
    public EquipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
      : base("Maintenance", "Equipos", sessionID)
    {
      Connection = connection;
      Transaction = transaction;
    }

    public EquipoService(Guid sessionID, IDbConnection connection)
      : this(sessionID, connection, null)
    { }

    public EquipoService(Guid sessionID)
      : this(sessionID, null)
    { }

    internal EquipoService()
      : this(Guid.Empty)
    { }

    public override void GetDetail(int idEquipo, EquipoInfo equipo, bool checkStatus)
    {
      // The base call must run first: every line below reads columns from the ItemInfo it leaves,
      // and a DBNull in any cast column such as FechaCompra or FechaUltServicio makes the cast
      // throw.
      base.GetDetail(idEquipo, equipo, checkStatus);
      equipo.NumEconomico = ItemInfo["NumEconomico"].ToString();
      equipo.NumSerie = ItemInfo["NumSerie"].ToString();
      equipo.IdEquipoGrupo = (int)ItemInfo["IdEquipoGrupo"];
      equipo.FechaCompra = (DateTime) ItemInfo["FechaCompra"];
      // The stored value is unboxed straight into the ServicioTipo enum.
      equipo.IdServicioTipo = (ServicioTipo) ItemInfo["IdServicioTipo"];
      equipo.FechaUltServicio = (DateTime) ItemInfo["FechaUltServicio"];
      equipo.UltOrdenServicio = ItemInfo["UltOrdenServicio"].ToString();
      equipo.IdPerfil = (int)ItemInfo["IdPerfil"];
      equipo.IdLocalizacion = (int)ItemInfo["IdLocalizacion"];
      equipo.IdCuenta = (int)ItemInfo["IdCuenta"];
      equipo._Nombre = ItemInfo["Nombre"].ToString();

      // The group detail is loaded into equipo.Grupo on the same connection and transaction, with
      // checkStatus false whatever the caller passed.
      var svc = new GrupoEquiposService(SessionID, Connection, Transaction);
      svc.GetDetail(equipo.IdEquipoGrupo, equipo.Grupo, false);
    }

    public override EquipoInfo Update(EquipoInfo equipo)
    {
      // All ten equipment parameters must be on SPUpdate before base.Update runs it;
      // IdServicioTipo goes in as the enum value on an Int32 parameter.
      SPUpdate.Parameters.Add("@NumEconomico", DbType.String).Value = equipo.NumEconomico;
      SPUpdate.Parameters.Add("@NumSerie", DbType.String).Value = equipo.NumSerie;
      SPUpdate.Parameters.Add("@IdEquipoGrupo", DbType.Int32).Value = equipo.IdEquipoGrupo;
      SPUpdate.Parameters.Add("@IdServicioTipo", DbType.Int32).Value = equipo.IdServicioTipo;
      SPUpdate.Parameters.Add("@FechaCompra", DbType.DateTime).Value = equipo.FechaCompra;
      SPUpdate.Parameters.Add("@FechaUltServicio", DbType.DateTime).Value = equipo.FechaUltServicio;
      SPUpdate.Parameters.Add("@UltOrdenServicio", DbType.String).Value = equipo.UltOrdenServicio;
      SPUpdate.Parameters.Add("@IdPerfil", DbType.Int32).Value = equipo.IdPerfil;
      SPUpdate.Parameters.Add("@IdLocalizacion", DbType.Int32).Value = equipo.IdLocalizacion;
      SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = equipo.IdCuenta;
      return base.Update(equipo);
    }

    protected override bool ValidateInfo(EquipoInfo equipo)
    {
      return base.ValidateInfo(equipo);
    }

    /// <summary>
    /// Returns a fresh EquipoInfo for the base to fill; nothing is read from the database here.
    /// </summary>
    public override EquipoInfo Create()
    {
      return new EquipoInfo();
    }
  }
}
