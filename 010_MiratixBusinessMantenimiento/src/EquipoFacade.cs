/*
 * Session-checked entry points for equipment: reads of documents, photos and searches, building
 * photo and document objects from JSON, and transactional adds, removals and line refreshes. Every
 * method validates the session first and keeps its connection in the inherited Connection member,
 * which the finally block closes. Read methods bind an EquipoService to that connection only;
 * write methods also begin a transaction on it, commit after the service call, and on any failure
 * roll back and rethrow to the outer catch, which hands the error to HandlException.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using FileInfo = Miratix.Kernel.Business.FileInfo;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
  public class EquipoFacade : CatalogFacade<EquipoInfo, EquipoService>
  {
    public List<Documento> LoadDocumentos(Guid sessionID, int idEquipo)
    {
      ValidateSession(sessionID);
      List<Documento> documentos = null;
      try
      {
        try
        {
          Connection = DataServices.OpenConnection();
          var svc = new EquipoService(sessionID, Connection);
          documentos = svc.LoadDocumentos(idEquipo);
        }
        catch (Exception ex)
        {
          HandlException(ex);
        }
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }

      // Null if the load failed and HandlException returned rather than threw.
      return documentos;
    }

    /// <summary>
    /// Builds a photo object from JSON on a connection with no transaction; within this facade, the
    /// photo row is inserted only by AgregarFotografia.
    /// </summary>
    public FotografiaEquipo CrearFotografia(Guid sessionID, string json)
    {
      ValidateSession(sessionID);
      FotografiaEquipo fotografias = null;
      try
      {
        try
        {
          Connection = DataServices.OpenConnection();
          var svc = new EquipoService(sessionID, Connection);
          fotografias = svc.CrearFotografia(json);
        }
        catch (Exception ex)
        {
          HandlException(ex);
        }
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }

      return fotografias;
    }

    /// <summary>
    /// Same pattern as CrearFotografia, returning the file description built from the whole JSON
    /// text; AgregarDocumento is the method that stores it.
    /// </summary>
    public FileInfo CrearDocumento(Guid sessionID, string json)
    {
      ValidateSession(sessionID);
      FileInfo documento = null;
      try
      {
        try
        {
          Connection = DataServices.OpenConnection();
          var svc = new EquipoService(sessionID, Connection);
          documento = svc.CrearDocumento(json);
        }
        catch (Exception ex)
        {
          HandlException(ex);
        }
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }

      return documento;
    }

    public List<FotografiaEquipo> CargarFotografias(Guid sessionID, int idEquipo)
    {
      ValidateSession(sessionID);
      List<FotografiaEquipo> fotografias = null;
      try
      {
        try
        {
          Connection = DataServices.OpenConnection();
          var svc = new EquipoService(sessionID, Connection);
          fotografias = svc.CargarFotografias(idEquipo);
        }
        catch (Exception ex)
        {
          HandlException(ex);
        }
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }

      return fotografias;
    }

    /// <summary>
    /// Searches equipment in a branch by keyword and service type; null comes back on a handled
    /// failure.
    /// </summary>
    public List<EquipoItem> BuscarEquipos(Guid sessionID, int idBranch, string keyword, int idServicioTipo)
    {
      ValidateSession(sessionID);
      List<EquipoItem> equipos = null;
      try
      {
        try
        {
          Connection = DataServices.OpenConnection();
          var svc = new EquipoService(sessionID, Connection);
          equipos = svc.BuscarEquipos(idBranch, keyword, idServicioTipo);
        }
        catch (Exception ex)
        {
          HandlException(ex);
        }
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }

      return equipos;
    }

    public void AgregarFotografia(Guid sessionID, int idEquipo, FotografiaEquipo foto)
    {
      ValidateSession(sessionID);
      try
      {
        // Opened outside the inner try, so a failure to connect skips the rollback and goes
        // straight to HandlException.
        Connection = DataServices.OpenConnection();
        try
        {
          // The service passes this transaction on to its file service and stored procedure, so
          // the commit applies the file save and the photo row together and a rollback undoes
          // both.
          Transaction = DataServices.BeginTransaction(Connection);

          var svc = new EquipoService(sessionID, Connection, Transaction);
          svc.AgregarFotografia(idEquipo, foto);

          Transaction.Commit();
        }
        catch (Exception ex)
        {
          // Rolls back whatever the service did before failing, then rethrows so the outer catch
          // reports it.
          Transaction.Rollback();
          throw ex;
        }
      }
      catch (Exception ex)
      {
        HandlException(ex);
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }
    }

    public void AgregarDocumento(Guid sessionID, int idEquipo, int idTipoDocumento, FileInfo documento)
    {
      ValidateSession(sessionID);
      try
      {
        Connection = DataServices.OpenConnection();
        try
        {
          Transaction = DataServices.BeginTransaction(Connection);

          var svc = new EquipoService(sessionID, Connection, Transaction);
          // Saves the file and inserts the document link inside this one transaction.
          svc.AgregarDocumento(idEquipo, idTipoDocumento, documento);

          Transaction.Commit();
        }
        catch (Exception ex)
        {
          Transaction.Rollback();
          throw ex;
        }
      }
      catch (Exception ex)
      {
        HandlException(ex);
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }
    }

    public void EliminarFotografia(Guid sessionID, int idEquipo, Guid idArchivo)
    {
      ValidateSession(sessionID);
      try
      {
        Connection = DataServices.OpenConnection();
        try
        {
          Transaction = DataServices.BeginTransaction(Connection);

          var svc = new EquipoService(sessionID, Connection, Transaction);
          // Deletes the photo row and then the file; a failure in either rolls both back here.
          svc.EliminarFotografia(idEquipo, idArchivo);

          Transaction.Commit();
        }
        catch (Exception ex)
        {
          Transaction.Rollback();
          throw ex;
        }
      }
      catch (Exception ex)
      {
        HandlException(ex);
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }
    }

    public void EliminarDocumento(Guid sessionID, int idEquipo, int idTipoDocumento, Guid idArchivo)
    {
      ValidateSession(sessionID);
      try
      {
        Connection = DataServices.OpenConnection();
        try
        {
          Transaction = DataServices.BeginTransaction(Connection);

          var svc = new EquipoService(sessionID, Connection, Transaction);
          // Deletes the link by equipment and document type, then the file by idArchivo, inside
          // this transaction.
          svc.EliminarDocumento(idEquipo, idTipoDocumento, idArchivo);

          Transaction.Commit();
        }
        catch (Exception ex)
        {
          Transaction.Rollback();
          throw ex;
        }
      }
      catch (Exception ex)
      {
        HandlException(ex);
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }
    }

    /// <summary>
    /// Refresca las líneas de los equipos de una sucursal en su propia transacción.
    /// </summary>
    public void RefreshLinea(Guid sessionID, int idSucursal)
    {
      ValidateSession(sessionID);
      try
      {
        Connection = DataServices.OpenConnection();
        try
        {
          Transaction = DataServices.BeginTransaction(Connection);

          var svc = new EquipoService(sessionID, Connection, Transaction);
          // A failure in the procedure reaches the rollback below before HandlException sees it.
          svc.RefreshLinea(idSucursal);

          Transaction.Commit();
        }
        catch (Exception ex)
        {
          Transaction.Rollback();
          throw ex;
        }
      }
      catch (Exception ex)
      {
        HandlException(ex);
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }
    }

    /// <summary>
    /// Hands the base a service with an empty session id and no connection; every method above
    /// builds its own session-bound service.
    /// </summary>
    public EquipoFacade()
      : base(new EquipoService())
    { }
  }
}
