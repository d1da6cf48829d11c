/*
 * Moves stock between two warehouses through reserve, transit and apply steps. It creates and
 * advances an outgoing movement from the origin warehouse and, when applying, an incoming movement
 * at the destination, then writes both movement ids onto the transfer header. Each public step
 * reloads the transfer with GetDetail, runs Lotificar to check warehouse permissions and assign
 * lots, then runs the private step, wrapping failures in BusinessException. Every helper service
 * is built with this instance's session, connection and transaction. The class also maps,
 * validates and totals transfer rows, ties the APPLY activity to Aplicar, and undoes both
 * movements when that activity is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario {
  public class TraspasoService : DocumentService<TraspasoInfo, TraspasoDetail> {
    #region StepTags
    /// <summary>
    /// Reverses the inventory effect of a transfer. The outgoing movement is loaded before its
    /// effect is cancelled, so the branch is chosen from the status it had beforehand. With status
    /// "A" the outgoing movement is deactivated and the reserve stamp is rewritten with a null
    /// hour. With "P" the incoming movement is cancelled and deactivated and the apply stamp is
    /// rewritten with a null hour. With "T" or any other value nothing more happens after the
    /// cancellation.
    /// </summary>
    public void CancelarAfectacion(String idTraspaso) {
      try {
        // The transfer is read through a separate service instance that shares this instance's
        // session, connection and transaction.
        TraspasoService traspasosSvc = new TraspasoService(base.SessionID, base.Connection, base.Transaction);
        TraspasoInfo traspaso = traspasosSvc.GetDetail(idTraspaso);
        SalidaService salidasSvc = new SalidaService(base.SessionID, base.Connection, base.Transaction);
        SalidaInfo salida = salidasSvc.GetDetail(traspaso.IdMovimientoOUT);
        EntradaService entradasSvc = new EntradaService(base.SessionID, base.Connection, base.Transaction);
        salidasSvc.CancelarAfectacion(traspaso.IdMovimientoOUT);
        if (salida.EstatusInventario == "A") {
          salidasSvc.Deactivate(traspaso.IdMovimientoOUT);
          // Passing null makes TraspasoApartar send DBNull as @Hora.
          TraspasoApartar(idTraspaso, null);
        } else if (salida.EstatusInventario == "T") {
        } else if (salida.EstatusInventario == "P") {
          entradasSvc.Cancelar(traspaso.IdMovimientoIN);
          entradasSvc.Deactivate(traspaso.IdMovimientoIN);
          TraspasoAplicar(idTraspaso, null);
        }
      } catch (Exception ex) {
        throw new BusinessException("Error al cancelar la afectación en inventario del traspaso: " + idTraspaso, ex);
      }
    }

    /// <summary>
    /// Reloads the transfer so that Lotificar and the reserve step work on the stored details, not
    /// on a caller's copy. Any inner BusinessException is wrapped again with the transfer id
    /// appended to the message.
    /// </summary>
    public void Apartar(String idTraspaso) {
      try {
        TraspasoService traspaskSvc = new TraspasoService(base.SessionID, base.Connection, base.Transaction);
        TraspasoInfo traspaso = traspaskSvc.GetDetail(idTraspaso);
        Lotificar(traspaso);
        Apartar(traspaso);
      } catch (Exception ex) {
        throw new BusinessException("Error al apartar el traspaso: " + idTraspaso, ex);
      }
    }

    /// <summary>
    /// Same reload-then-lotify sequence as Apartar, but it ends with the transit step.
    /// </summary>
    public void Transitar(String idTraspaso) {
      try {
        TraspasoService traspaskSvc = new TraspasoService(base.SessionID, base.Connection, base.Transaction);
        TraspasoInfo traspaso = traspaskSvc.GetDetail(idTraspaso);
        Lotificar(traspaso);
        Transitar(traspaso);
      } catch (Exception ex) {
        throw new BusinessException("Error al aplicar el traspaso: " + idTraspaso, ex);
      }
    }

    /// <summary>
    /// Same reload-then-lotify sequence, ending with the apply step, which creates the incoming
    /// movement.
    /// </summary>
    public void Aplicar(String idTraspaso) {
      try {
        TraspasoService traspaskSvc = new TraspasoService(base.SessionID, base.Connection, base.Transaction);
        TraspasoInfo traspaso = traspaskSvc.GetDetail(idTraspaso);
        Lotificar(traspaso);
        Aplicar(traspaso);
      } catch (Exception ex) {
        throw new BusinessException("Error al aplicar el traspaso: " + idTraspaso, ex);
      }
    }

    private Boolean ValidarTraspaso(TraspasoInfo traspaso) {
      return true;
    }

    /// <summary>
    /// Always creates a new outgoing movement in the reserved state; it does not look at
    /// IdMovimientoOUT. Only the outgoing id is recorded, and the incoming id is written as an
    /// empty string. The header is then stamped with the current time.
    /// </summary>
    private void Apartar(TraspasoInfo traspaso) {
      if (ValidarTraspaso(traspaso)) {
        try {
          String idSalida = String.Empty;
          String idEntrada = String.Empty;
          idSalida = GenerarSalida(traspaso, "APARTAR");
          ActualizarMovimientos(traspaso.Identity, idSalida, idEntrada);
          TraspasoApartar(traspaso.Identity, DateTime.Now);
        } catch (Exception caught) {
          throw new BusinessException("Error al apartar el traspaso entre almacenes", caught);
        }
      }
    }


    private void Transitar(TraspasoInfo traspaso) {
      if (ValidarTraspaso(traspaso)) {
        try {
          String idSalida = String.Empty;
          String idEntrada = String.Empty;
          // IdMovimientoOUT is filled by GetDetail through ToString, so a NULL column arrives as
          // an empty string and falls through to the else branch.
          if (traspaso.IdMovimientoOUT.Trim() != String.Empty) {
            TransitarSalida(traspaso.IdMovimientoOUT);
            idSalida = traspaso.IdMovimientoOUT;
          } else {
            idSalida = GenerarSalida(traspaso, "TRANSITAR");
          }
          ActualizarMovimientos(traspaso.Identity, idSalida, idEntrada);        

          StoredProcedure sp = new StoredProcedure("Inventory", "TraspasoTransitar", base.Connection, base.Transaction);
          sp.Parameters.Add("@ID", DbType.String).Value = traspaso.Identity;
          sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = base.Session.User.Identity;
          sp.Parameters.Add("@PCUpdate", DbType.String).Value = base.Session.WorkStation;
          sp.Execute();
        } catch (Exception caught) {
          throw new BusinessException("Error al transitar el traspaso entre almacenes", caught);
        }
      }

    }

    /// <summary>
    /// Reuses an existing outgoing movement by applying it, or creates and applies a new one. An
    /// incoming movement at the destination is always generated and applied. Both ids are then
    /// written to the header before the apply stamp is set.
    /// </summary>
    private void Aplicar(TraspasoInfo traspaso) {
      Lotificar(traspaso);

      if (ValidarTraspaso(traspaso)) {
        try {

        String idSalida = String.Empty;
          String idEntrada = String.Empty;
          if (traspaso.IdMovimientoOUT.Trim() != String.Empty) {
            AplicarSalida(traspaso.IdMovimientoOUT);
            idSalida = traspaso.IdMovimientoOUT;
          } else {
            idSalida = GenerarSalida(traspaso, "APLICAR");
          }

          // The incoming movement is created only after the outgoing one is applied, so an error
          // here leaves the outgoing work inside the same transaction.
          idEntrada = GenerarEntrada(traspaso, "APLICAR");
          ActualizarMovimientos(traspaso.Identity, idSalida, idEntrada);

          TraspasoAplicar(traspaso.Identity, DateTime.Now);
        } catch (Exception caught) {
          throw new BusinessException("Error al aplicar el traspaso entre almacenes", caught);
        }
      }
    }
    #endregion

    #region CreateMovement

    /// <summary>
    /// Builds an outgoing movement for the origin warehouse, using the concept tagged
    /// INVENTORY_SAL_TRASPASO. It throws if that concept is missing. Each transfer detail is
    /// copied, with CantidadEnviada as the quantity and with its lot, location, unit, serial and
    /// cost. The movement is saved, activated, and then advanced according to stepTags.
    /// </summary>
    private String GenerarSalida(TraspasoInfo traspaso, String stepTags) {
      String idSalida = String.Empty;
      #region Mapear SALIDA

      //Generar salida
      SalidaService salidasSvc = new SalidaService(base.SessionID, base.Connection, base.Transaction);
      SalidaInfo salida = new SalidaInfo();
      salida.FechaReferencia = traspaso.FechaSys;
      salida.FechaTraspaso = traspaso.FechaSys;
      salida.Flete = traspaso.Flete;
      salida.IdAlmacen = traspaso.IdAlmacenOrigen;

      // 201809 se recupera el concepto de Traspaso que se va a usar en la salida.
      ConceptoService conceptosSvc = new ConceptoService(base.SessionID, base.Connection, base.Transaction);
      ConceptoInfo tempConcepto = conceptosSvc.GetDetailByTag("INVENTORY_SAL_TRASPASO");
      if (tempConcepto != null) {
        salida.IdConcepto = tempConcepto.Identity;
      } else {
        throw new BusinessException("No se configuró el concepto de inventario para la salida por traspaso.");
      }

      salida.IdSucursal = traspaso.IdSucursal;
      salida.IdTraspaso = traspaso.Identity;
      salida.Observaciones = traspaso.Observaciones;
      salida.Referencia = traspaso.Identity;

      foreach (TraspasoDetail detail in traspaso.Details) {
        SalidaDetail detailSalida = new SalidaDetail();
        detailSalida.Cantidad = detail.CantidadEnviada;
        detailSalida.CostoUnitario = detail.CostoUnitario;
        detailSalida.FechaCaducidad = detail.FechaCaducidad;
        detailSalida.Flete = detail.Flete;
        detailSalida.IdArticuloStock = detail.IdArticuloStock;
        detailSalida.IdLote = detail.IdLote;
        detailSalida.IdUbicacion = detail.IdUbicacion;
        detailSalida.IdUnidadMedida = detail.IdUnidadMedida;
        detailSalida.NumeroSerie = detail.NumSerie;
        salida.Details.Add(detailSalida);
      }

      foreach (SalidaDetail itemDetalle in salida.Details) {
        itemDetalle.SetModified();
      }

      SalidaInfo tempSalida = new SalidaInfo();
      // The id of the new movement comes from the info object returned by Update, not from the one
      // built here.
      tempSalida = salidasSvc.Update(salida);
      idSalida = tempSalida.Identity;
      salidasSvc.Activate(idSalida);

      // stepTags selects at most one step. A value other than APARTAR, TRANSITAR or APLICAR leaves
      // the movement saved and activated only.
      if (stepTags == "APARTAR") {
        salidasSvc.Apartar(idSalida);
      }

      if (stepTags == "TRANSITAR") {
        salidasSvc.Transitar(idSalida);
      }

      if (stepTags == "APLICAR") {
        salidasSvc.Aplicar(idSalida);
      }
      #endregion
      return idSalida;
    }

    /// <summary>
    /// Mirrors GenerarSalida for the destination warehouse, using the concept tagged
    /// INVENTORY_ENT_TRASPASO. Details in state DELETED are skipped. The movement is saved but not
    /// activated here, and it is applied only when stepTags is APLICAR.
    /// </summary>
    private String GenerarEntrada(TraspasoInfo traspaso, String stepTags) {
      String idEntrada = string.Empty;

      #region Mapear ENTRADA
      //Generar entrada
      EntradaService entradasSvc = new EntradaService(base.SessionID, base.Connection, base.Transaction);
      EntradaInfo entrada = new EntradaInfo();
      entrada.FechaReferencia = traspaso.FechaSys;
      entrada.FechaTraspaso = traspaso.FechaSys;
      entrada.Flete = traspaso.Flete;
      entrada.IdAlmacen = traspaso.IdAlmacenDestino;

      // 201809 Se recupera el concepto de Traspaso que se va a usar en la entrada.
      ConceptoService conceptosSvc = new ConceptoService(base.SessionID, base.Connection, base.Transaction);
      ConceptoInfo tempConcepto = conceptosSvc.GetDetailByTag("INVENTORY_ENT_TRASPASO");
      if (tempConcepto != null) {
        entrada.IdConcepto = tempConcepto.Identity;
      } else {
        throw new BusinessException("No se configuró el concepto de inventario para la entrada por traspaso.");
      }

      entrada.IdSucursal = traspaso.IdSucursal;
      entrada.IdTraspaso = traspaso.Identity;
      entrada.Observaciones = traspaso.Observaciones;
      entrada.Referencia = traspaso.Identity;

      foreach (TraspasoDetail detail in traspaso.Details) {
        // Validación para que solo se envíen los detalles no eliminados
        if (detail.State != "DELETED") {
          EntradaDetail detailEntrada = new EntradaDetail();
          detailEntrada.Cantidad = detail.CantidadEnviada;
          detailEntrada.CostoUnitario = detail.CostoUnitario;
          detailEntrada.FechaCaducidad = detail.FechaCaducidad;
          detailEntrada.Flete = detail.Flete;
          detailEntrada.IdArticuloStock = detail.IdArticuloStock;
          detailEntrada.IdLote = detail.IdLote;
          detailEntrada.IdUbicacion = detail.IdUbicacion;
          detailEntrada.IdUnidadMedida = detail.IdUnidadMedida;
          detailEntrada.NumeroSerie = detail.NumSerie;
          entrada.Details.Add(detailEntrada);
        }
      }

      foreach (EntradaDetail itemDetalle in entrada.Details) {
        itemDetalle.SetModified();
      }

      // The new incoming id is read from the info object returned by the save.
      idEntrada = entradasSvc.Update(entrada).Identity;
      if (stepTags == "APLICAR") {
        entradasSvc.Aplicar(idEntrada);
      }
      #endregion

      return idEntrada;
    }

    /// <summary>
    /// Writes the outgoing and incoming movement ids onto the transfer header in one procedure
    /// call. Callers pass an empty string for a movement that does not exist yet. GetDetail later
    /// reads these ids back, and CancelarAfectacion and CancelActivity depend on them.
    /// </summary>
    private void ActualizarMovimientos(String traspasoID, String salidaID, String entradaID) {
      StoredProcedure sp = new StoredProcedure("Inventory", "TraspasosMovimientosUPD", base.Connection, base.Transaction);
      sp.Parameters.Add("@IdTraspasoTit", DbType.String).Value = traspasoID;
      sp.Parameters.Add("@IdMovimientoOUT", DbType.String).Value = salidaID;
      sp.Parameters.Add("@IdMovimientoIN", DbType.String).Value = entradaID;
      sp.Execute();
    }

    /// <summary>
    /// Thin wrapper that advances an existing outgoing movement to transit using the shared
    /// connection and transaction.
    /// </summary>
    private void TransitarSalida(string salidaID) {
      SalidaService salidasSvc = new SalidaService(base.SessionID, base.Connection, base.Transaction);
      salidasSvc.Transitar(salidaID);
    }

    private void AplicarSalida(string salidaID) {
      SalidaService salidasSvc = new SalidaService(base.SessionID, base.Connection, base.Transaction);
      salidasSvc.Aplicar(salidaID);
    }
    #endregion

    #region Lotificar

    /// <summary>
    /// The concept is taken from cache by the transfer's IdConcepto. Permission checks run only
    /// when the concept is not automatic: the user needs exit rights on the origin warehouse and
    /// entry rights on the destination. Details are then lotified against the origin warehouse,
    /// using a factory that creates TraspasoDetail instances and the concept's ConsumirReserva
    /// flag. Finally the detail rows are saved back with UpdateDocumentDetail.
    /// </summary>
    private void Lotificar(TraspasoInfo traspaso) {

      ConceptoService conceptosSvc = new ConceptoService(base.SessionID, base.Connection, base.Transaction);
      ConceptoInfo concepto = conceptosSvc.GetDetailFromCache(traspaso.IdConcepto);
      if (!concepto.Automatico) {
        if (!PermiteSalidas(traspaso.IdAlmacenOrigen)) {
          throw new BusinessException("Sin permiso de aplicar salida de almacén");
        }
        // A destination id of 0 skips the entry-permission check; GetDetail also treats 0 as
        // having no destination warehouse.
        if (!PermiteEntradas(traspaso.IdAlmacenDestino) & traspaso.IdAlmacenDestino != 0) {
          throw new BusinessException("Sin permiso de aplicar entrada de almacén");
        }
      }

      InventoryManager<TraspasoDetail> invManagerSvc = new InventoryManager<TraspasoDetail>(base.SessionID, base.Connection, base.Transaction);
      invManagerSvc.Lotificar(traspaso.Details, traspaso.IdAlmacenOrigen, () => new TraspasoDetail(), concepto.ConsumirReserva);

      UpdateDocumentDetail(traspaso);
    }

    /// <summary>
    /// Both flags start false and are filled by reference, so the user is denied unless the loader
    /// sets the exit flag. Only the exit flag is returned.
    /// </summary>
    private Boolean PermiteSalidas(Int32 idAlmacen) {
      AlmacenService almacenSvc = new AlmacenService(base.SessionID, base.Connection, base.Transaction);
      Boolean entrada = false;
      Boolean salida = false;
      almacenSvc.LoadAlmacenAccessUser(base.Session.User.Identity, idAlmacen, ref entrada, ref salida);
      return salida;
    }

    /// <summary>
    /// Same lookup as PermiteSalidas, but it returns the entry flag.
    /// </summary>
    private Boolean PermiteEntradas(Int32 idAlmacen) {
      AlmacenService almacenSvc = new AlmacenService(base.SessionID, base.Connection, base.Transaction);
      Boolean entrada = false;
      Boolean salida = false;
      almacenSvc.LoadAlmacenAccessUser(base.Session.User.Identity, idAlmacen, ref entrada, ref salida);
      return entrada;
    }
    #endregion

    #region StoredProcedures

    /// <summary>
    /// Calls the TraspasoApartar procedure. A null hour is sent as DBNull; otherwise the given time
    /// is sent. The session user and workstation are always sent.
    /// </summary>
    public void TraspasoApartar(String idTraspaso, Nullable<DateTime> hora) {
      try {
        StoredProcedure spTraspasoApartar = new StoredProcedure("Inventory", "TraspasoApartar", base.Connection, base.Transaction);
        spTraspasoApartar.Parameters.Add("@ID", DbType.String).Value = idTraspaso;
        if (!(hora.HasValue)) {
          spTraspasoApartar.Parameters.Add("@Hora", DbType.DateTime).Value = DBNull.Value;
        } else {
          spTraspasoApartar.Parameters.Add("@Hora", DbType.DateTime).Value = hora.Value;
        }
        spTraspasoApartar.Parameters.Add("@UserUpdate", DbType.Int32).Value = base.Session.User.Identity;
        spTraspasoApartar.Parameters.Add("@PCUpdate", DbType.String).Value = base.Session.WorkStation;
        spTraspasoApartar.Execute();
      } catch (Exception caught) {
        throw new BusinessException("Error al apartar el traspaso", caught);
      }
    }

    /// <summary>
    /// Same pattern as TraspasoApartar, calling the TraspasoAplicar procedure. Aplicar passes the
    /// current time, and CancelarAfectacion passes null.
    /// </summary>
    public void TraspasoAplicar(String idTraspaso, Nullable<DateTime> hora) {
      try {
        StoredProcedure spTraspasoAplicar = new StoredProcedure("Inventory", "TraspasoAplicar", base.Connection, base.Transaction);
        spTraspasoAplicar.Parameters.Add("@ID", DbType.String).Value = idTraspaso;
        if (!(hora.HasValue)) {
          spTraspasoAplicar.Parameters.Add("@Hora", DbType.DateTime).Value = DBNull.Value;
        } else {
          spTraspasoAplicar.Parameters.Add("@Hora", DbType.DateTime).Value = hora.Value;
        }
        spTraspasoAplicar.Parameters.Add("@UserUpdate", DbType.Int32).Value = base.Session.User.Identity;
        spTraspasoAplicar.Parameters.Add("@PCUpdate", DbType.String).Value = base.Session.WorkStation;
        spTraspasoAplicar.Execute();
      } catch (Exception caught) {
        throw new BusinessException("Error al aplicar el traspaso", caught);
      }
    }

    /// <summary>
    /// Same pattern again, calling the TraspasoCargar procedure. The transfer id is included in the
    /// error message.
    /// </summary>
    public void TraspasoCargar(String idTraspaso, DateTime? hora) {
      try {
        StoredProcedure spTraspasoCargar = new StoredProcedure("Inventory", "TraspasoCargar", base.Connection, base.Transaction);
        spTraspasoCargar.Parameters.Add("@ID", DbType.String).Value = idTraspaso;
        if (!(hora.HasValue)) {
          spTraspasoCargar.Parameters.Add("@Hora", DbType.DateTime).Value = DBNull.Value;
        } else {
          spTraspasoCargar.Parameters.Add("@Hora", DbType.DateTime).Value = hora.Value;
        }
        spTraspasoCargar.Parameters.Add("@UserUpdate", DbType.Int32).Value = base.Session.User.Identity;
        spTraspasoCargar.Parameters.Add("@PCUpdate", DbType.String).Value = base.Session.WorkStation;
        spTraspasoCargar.Execute();
      } catch (Exception caught) {
        throw new BusinessException("Error al cargar el traspaso [" + idTraspaso + "]", caught);
      }
    }

    #endregion
    /// <summary>
    /// The base constructor binds the service to the Inventory header and detail tables, the
    /// INVENTORY_TRASPASO type tag and the IdTraspasoTit key column. Connection and transaction are
    /// assigned afterwards; the shorter constructors chain down to this one, passing null for
    /// whatever they do not receive.
    /// </summary>
    public TraspasoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
        : base("Inventory", "TraspasosTit", "TraspasosDet", "INVENTORY_TRASPASO", "IdTraspasoTit", sessionID) {
      base.Connection = connection;
      base.Transaction = transaction;
    }

    public TraspasoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) {
    }

    public TraspasoService(Guid sessionID) : this(sessionID, null) {
    }

    /// <summary>
    /// Internal parameterless form that ends up with Guid.Empty, no connection and no transaction.
    /// </summary>
    internal TraspasoService()
        : this(Guid.Empty) {
    }

    public override TraspasoInfo Create() {
      return new TraspasoInfo();
    }

    /// <summary>
    /// Rejects a transfer with no detail lines; that count includes lines marked DELETED. For each
    /// line the stock record is loaded from the origin warehouse. A serial number is blanked when
    /// the article is not serial-managed. Each quantity must be greater than zero. A serial is
    /// required when the article is serial-managed and its MetodoValuacion is "N". The method
    /// returns true or throws; it never returns false.
    /// </summary>
    private Boolean ValidateDetail(TraspasoInfo traspaso) {
      if (traspaso.Details.Count == 0) {
        throw new BusinessException("El traspaso debe contener al menos una partida.");
      }

      foreach (TraspasoDetail detail in traspaso.Details) {
        AlmacenService almacenSvc = new AlmacenService(base.SessionID, base.Connection, base.Transaction);
        StockItem stock = almacenSvc.LoadStock(traspaso.IdAlmacenOrigen, detail.IdArticuloStock);
        UnidadMedidaService unidadSvc = new UnidadMedidaService(base.SessionID, base.Connection, base.Transaction);
        UnidadMedidaInfo unidad = unidadSvc.GetDetailFromCache(detail.IdUnidadMedida);
        // Blanking the serial changes the detail in place, and it happens even if a later check on
        // the same line throws.
        if (!stock.ManejaSeries) {
          detail.NumSerie = String.Empty;
        }
        if (detail.CantidadEnviada <= 0.0M) {
          throw new BusinessException("Todas las partidas deben contener una cantidad mayor a cero.");
        }
        if (stock.ManejaSeries && detail.NumSerie.Trim() == String.Empty && stock.MetodoValuacion == "N") {
          throw new BusinessException("Debe especificar un número de serie cuando el control por series está habilitado.");
        }
      }

      // Groups lines that are not deleted and have a non-blank serial by article and serial. Only
      // blank-ness is judged after trimming; the grouping compares the raw serial text. Example:
      // two lines for article 15 with serial A1 form a group of 2 and are reported.
      var numerosSerieRepetidos = traspaso.Details
          .Where(d => d.NumSerie.Trim() != String.Empty && d.State != "DELETED")
          .GroupBy(d => new { d.IdArticuloStock, NumeroSerie = d.NumSerie })
          .Where(g => g.Count() > 1)
          .Select(g => new { Serie = g.Key, Elementos = g });

      // The first repeated group throws, so at most one duplicate is reported per call.
      foreach (var ns in numerosSerieRepetidos) {
        throw new BusinessException("El artículo " + ns.Serie.IdArticuloStock + " tiene repetida la serie " + ns.Serie.NumeroSerie);
      }

      return true;
    }

    /// <summary>
    /// ValidateDetail either throws or returns true, so in practice the result is whatever
    /// base.ValidateInfo returns.
    /// </summary>
    protected override Boolean ValidateInfo(TraspasoInfo info) {
      if (ValidateDetail(info)) {
        return base.ValidateInfo(info);
      }
      return true;
    }

    #region Get/Update
    /// <summary>
    /// Fills the transfer-specific header fields from the DocInfo row loaded by the base GetDetail.
    /// Hour fields are set only when the column is not DBNull. Text columns go through ToString, so
    /// NULL values become empty strings. The destination warehouse is loaded only when its id is
    /// not 0. Each detail gets its Stock from the origin warehouse, never from the destination.
    /// </summary>
    public override TraspasoInfo GetDetail(String documentId) {
      TraspasoInfo Traspaso = base.GetDetail(documentId);
      Traspaso.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
      if (DocInfo["HoraMovto"] != DBNull.Value) Traspaso.HoraMovto = (DateTime)DocInfo["HoraMovto"];
      if (DocInfo["HoraApartado"] != DBNull.Value) Traspaso.HoraApartado = (DateTime)DocInfo["HoraApartado"];
      if (DocInfo["HoraCarga"] != DBNull.Value) Traspaso.HoraCarga = (DateTime)DocInfo["HoraCarga"];
      if (DocInfo["HoraAplicado"] != DBNull.Value) Traspaso.HoraAplicado = (DateTime)DocInfo["HoraAplicado"];
      Traspaso.IdConcepto = (Int32)DocInfo["IdConcepto"];
      Traspaso.IdAlmacenOrigen = (Int32)DocInfo["IdAlmacenOrigen"];
      Traspaso.IdAlmacenDestino = (Int32)DocInfo["IdAlmacenDestino"];
      Traspaso.IdMovimientoIN = DocInfo["IdMovimientoIN"].ToString();
      Traspaso.IdMovimientoOUT = DocInfo["IdMovimientoOUT"].ToString();
      Traspaso.TotalCantidad = (Decimal)DocInfo["TotalCantidad"];
      Traspaso.TotalCosto = (Decimal)DocInfo["TotalCosto"];
      Traspaso.Flete = (Decimal)DocInfo["Flete"];
      Traspaso.Referencia = DocInfo["Referencia"].ToString();
      Traspaso.IdCorteCaptura = DocInfo["IdCorteCaptura"].ToString();
      Traspaso.IdCorteApartado = DocInfo["IdCorteApartado"].ToString();
      Traspaso.IdCorteMovto = DocInfo["IdCorteMovto"].ToString();
      Traspaso.IdCorteCarga = DocInfo["IdCorteCarga"].ToString();
      Traspaso.IdCorteAplicado = DocInfo["IdCorteAplicado"].ToString();
      Traspaso.Observaciones = DocInfo["Observaciones"].ToString();

      AlmacenService AlmacenSvc = new AlmacenService(base.SessionID, base.Connection, base.Transaction);
      Traspaso._AlmacenOrigen = AlmacenSvc.GetDetailFromCache(Traspaso.IdAlmacenOrigen);
      if (Traspaso.IdAlmacenDestino != 0) {
        Traspaso._AlmacenDestino = AlmacenSvc.GetDetailFromCache(Traspaso.IdAlmacenDestino);
      }
      Traspaso.Details.ForEach(delegate (TraspasoDetail docDetail) {
        docDetail.Stock = AlmacenSvc.LoadStock(Traspaso.IdAlmacenOrigen, docDetail.IdArticuloStock);
      });

      return Traspaso;
    }

    /// <summary>
    /// Totals are recalculated first so the header parameters reflect the current details. The
    /// parameters are added to SPUpdate before base.Update is called with the transfer.
    /// </summary>
    public override TraspasoInfo Update(TraspasoInfo traspaso) {
      CalcularTotales(traspaso);
      SPUpdate.Parameters.Add("@IdConcepto", DbType.Int32).Value = traspaso.IdConcepto;
      SPUpdate.Parameters.Add("@IdAlmacenOrigen", DbType.Int32).Value = traspaso.IdAlmacenOrigen;
      SPUpdate.Parameters.Add("@IdAlmacenDestino", DbType.Int32).Value = traspaso.IdAlmacenDestino;
      SPUpdate.Parameters.Add("@TotalCantidad", DbType.Decimal).Value = traspaso.TotalCantidad;
      SPUpdate.Parameters.Add("@TotalCosto", DbType.Decimal).Value = traspaso.TotalCosto;
      SPUpdate.Parameters.Add("@Flete", DbType.Decimal).Value = traspaso.Flete;
      SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = traspaso.Referencia;
      SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = traspaso.Observaciones;
      return base.Update(traspaso);
    }

    public override TraspasoDetail CreateDetail() {
      return new TraspasoDetail();
    }

    protected override void UpdateDetail(TraspasoInfo document, TraspasoDetail docDetail) {
      StoredProcedure spDoc = new StoredProcedure("Inventory", "TraspasosDetUPD", base.Connection, base.Transaction);
      spDoc.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
      spDoc.Parameters.Add("@IdTraspasoTit", DbType.String).Value = document.Identity;
      spDoc.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
      spDoc.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = docDetail.IdArticuloStock;
      spDoc.Parameters.Add("@CantidadEnviada", DbType.Decimal).Value = docDetail.CantidadEnviada;
      spDoc.Parameters.Add("@CantidadRecibida", DbType.Decimal).Value = docDetail.CantidadRecibida;
      spDoc.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = docDetail.IdUnidadMedida;
      spDoc.Parameters.Add("@CostoUnitario", DbType.Decimal).Value = docDetail.CostoUnitario;
      spDoc.Parameters.Add("@Flete", DbType.Decimal).Value = docDetail.Flete;
      spDoc.Parameters.Add("@IdLote", DbType.Int32).Value = docDetail.IdLote;
      spDoc.Parameters.Add("@NumSerie", DbType.String).Value = docDetail.NumSerie;
      spDoc.Parameters.Add("@FechaCaducidad", DbType.DateTime).Value = docDetail.FechaCaducidad;
      spDoc.Parameters.Add("@IdUbicacion", DbType.Int32).Value = docDetail.IdUbicacion;
      spDoc.Execute();
    }

    /// <summary>
    /// After the base maps the detail rows, each line gets its article and unit of measure objects
    /// from cache, so callers can read them without further queries.
    /// </summary>
    protected override void MapDetails(TraspasoInfo document, DataTable details) {
      base.MapDetails(document, details);
      document.Details.ForEach(delegate (TraspasoDetail docDetail) {
        ArticuloStockService artSvc = new ArticuloStockService(base.SessionID, base.Connection, base.Transaction);
        docDetail.ArticuloStock = artSvc.GetDetailFromCache(docDetail.IdArticuloStock);
        UnidadMedidaService unidadSvc = new UnidadMedidaService(base.SessionID, base.Connection, base.Transaction);
        docDetail.UnidadMedida = unidadSvc.GetDetailFromCache(docDetail.IdUnidadMedida);
      });
    }
    #endregion

    #region ActiveDocumentService
    /// <summary>
    /// Only the APPLY activity triggers inventory work. It reloads the transfer by id through the
    /// public Aplicar, so the document passed in is used only for its identity.
    /// </summary>
    protected override void ApplyActivity(TraspasoInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<String, Object> options) {
      if (activity.Tag == "APPLY") {
        Aplicar(document.Identity);
      }
    }

    /// <summary>
    /// Undoes an APPLY. The outgoing movement's effect is cancelled and the movement is
    /// deactivated, then the incoming movement is cancelled and deactivated. Unlike
    /// CancelarAfectacion, this does not branch on the outgoing status and does not rewrite the
    /// header stamps.
    /// </summary>
    protected override void CancelActivity(TraspasoInfo document, DocumentTypeInfo docType, Activity activity) {
      if (activity.Tag == "APPLY") {
        TraspasoService traspasosSvc = new TraspasoService(base.SessionID, base.Connection, base.Transaction);
        TraspasoInfo traspaso = traspasosSvc.GetDetail(document.Identity);
        SalidaService salidasSvc = new SalidaService(base.SessionID, base.Connection, base.Transaction);
        SalidaInfo salida = salidasSvc.GetDetail(traspaso.IdMovimientoOUT);
        EntradaService entradasSvc = new EntradaService(base.SessionID, base.Connection, base.Transaction);
        salidasSvc.CancelarAfectacion(traspaso.IdMovimientoOUT);
        salidasSvc.Deactivate(traspaso.IdMovimientoOUT);
        entradasSvc.Cancelar(traspaso.IdMovimientoIN);
        entradasSvc.Deactivate(traspaso.IdMovimientoIN);
      }
    }
    #endregion

    //Se calcula el total del costo en el archivo service
    private void CalcularTotales(TraspasoInfo traspaso) {
      // Lines in state DELETED are left out of both sums. Example: lines costing 10 × 3 and 4 × 5,
      // plus one deleted line, give TotalCosto 50 and TotalCantidad 8.
      Decimal totalCosto = traspaso.Details.Where(d => d.State != "DELETED").Sum(d => d.CostoUnitario * d.CantidadEnviada);
      Decimal totaltCantidad = traspaso.Details.Where(d => d.State != "DELETED").Sum(d => d.CantidadEnviada);
      traspaso.TotalCosto = totalCosto;
      traspaso.TotalCantidad = totaltCantidad;
    }
  }
}
