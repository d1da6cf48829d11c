/*
 * Manages warehouse entry documents, which are inventory movements with direction 1, on top of the
 * generic document service. Validation checks the header, every line item, serial numbers and the
 * warehouse's article classifications before the base validation runs. Loading maps the movement
 * row and attaches the warehouse and each line's stock record, and saving recomputes totals before
 * writing header and lines through stored procedures. When the workflow runs or reverses the
 * activity tagged APPLY, the entry is posted or cancelled, and the search methods all query one
 * listing function filtered to entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Kernel.Search;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// All work runs on the Connection and Transaction given to the constructor, and every helper
    /// service created inside shares them, so reads and writes join the caller's transaction.
    /// </summary>
    public class EntradaService : DocumentService<EntradaInfo, EntradaDetail>
    {
        #region Metodos de servicio expuestos al contenedor

        /// <summary>
        /// Aplica una entrada y le asigna existencias al articulo involucrado.
        /// </summary>
        /// <param name="idEntrada">Id de la entrada que se mueve al siguiente status.</param>
        protected void Aplicar(string idEntrada, bool activate)
        {
            // Any failure, including a validation BusinessException, is wrapped in a new
            // BusinessException with a generic message; the specific reason is kept as the inner
            // exception.
            try
            {
                // A second instance on the same session, connection and transaction loads the
                // document, so the DocInfo row read by GetDetail is filled on that instance rather
                // than on this one.
                EntradaService svc = new EntradaService(base.SessionID, Connection, Transaction);
                EntradaInfo entrada = svc.GetDetail(idEntrada);
                // ValidarEntrada either throws or returns true, so the posting procedure runs
                // whenever no exception is raised.
                if(ValidarEntrada(entrada))
                {
                // Fin Validaciones

                StoredProcedure spAplicar = new StoredProcedure("Inventory", "EntradaAplicar", Connection, Transaction);
                // The identity of the loaded document is sent, not the raw idEntrada argument.
                spAplicar.Parameters.Add( "@ID", DbType.String ).Value = entrada.Identity;
				spAplicar.Parameters.Add( "@UserUpdate", DbType.Int32 ).Value = Session.User.Identity;
				spAplicar.Parameters.Add( "@PCUpdate", DbType.String ).Value = Session.WorkStation;
                spAplicar.Execute();

                }

                // ApplyActivity passes false here, so posting from inside the workflow skips this
                // Activate call; the public overload passes true.
                if(activate)
                    Activate(idEntrada);
            }
            catch(Exception ex){ throw new BusinessException("Error al aplicar la entrada de almacén", ex); }
        }

        /// <summary>
        /// Posts the entry and then activates it.
        /// </summary>
        public void Aplicar(string idEntrada)
        {
            // Equivalent to Aplicar(idEntrada, true).
            this.Aplicar(idEntrada, true);
        }

        /// <summary>
        /// Reverses a posted entry through its cancel procedure; entries whose status is not above
        /// CANCELADO are left untouched without error.
        /// </summary>
        public void Cancelar(string idEntrada)
        {
            // Errors are wrapped in a BusinessException with the original as inner exception.
            try
            {
                EntradaInfo entrada = new EntradaInfo();
                entrada = this.GetDetail(idEntrada);
                // The comparison relies on the numeric order of DocumentStatus; only statuses
                // ranked above CANCELADO are reversed.
                if( entrada.Status > DocumentStatus.CANCELADO )
                {
                    StoredProcedure spCancelar = new StoredProcedure("Inventory", "EntradaAplicarCNL", Connection, Transaction);
                    spCancelar.Parameters.Add( "@ID", DbType.String ).Value = idEntrada;
					spCancelar.Parameters.Add( "@UserUpdate", DbType.Int32 ).Value = Session.User.Identity;
					spCancelar.Parameters.Add( "@PCUpdate", DbType.String ).Value = Session.WorkStation;
                    spCancelar.Execute();                    
                }
            }
            catch(Exception ex){ throw new BusinessException("Error al cancelar la entrada de almacén", ex);}
        }


        /// <summary>
        /// Valida que la entrada al almacén pueda aplicarse.
        /// </summary>
        /// <param name="entrada">Objeto EntradaInfo que contiene el detalle de la entrada.</param>
        /// <returns>Devuelve true en caso de exito</returns>
        private bool ValidarEntrada(EntradaInfo entrada)
        {
            // The concept is read from cache; its Automatico flag decides whether the user's
            // warehouse permission is checked.
            ConceptoService conceptoService = new ConceptoService(SessionID, Connection, Transaction);
            ConceptoInfo concepto = conceptoService.GetDetailFromCache(entrada.IdConcepto);

            // Entries under an automatic concept skip the permission check, so they pass even when
            // the signed-in user lacks entry rights on this warehouse.
            if ( ! concepto.Automatico )
                if( ! this.PermiteEntrada(entrada.Almacen.Identity, Session.User.Identity) )
                    throw new BusinessException("El usuario firmado no tiene permiso de hacer entradas al almacén " + entrada.Almacen.Nombre);
            
            // The area of the warehouse must have a current shift; an empty IdCorteActual means
            // none is open and the entry is rejected.
            AreaService areaService = new AreaService(SessionID, Connection, Transaction);
            AreaInfo area = new AreaInfo();
            areaService.GetDetail(entrada.Almacen.IdArea, area, false);
            if ( area.IdCorteActual == Guid.Empty )
                throw new BusinessException( "No se puede aplicar la entrada por que no hay un turno abierto para el almacén: " + entrada.Almacen.Nombre );

            // Uses the Stock record that GetDetail attached to each line; a lot-managed article
            // with IdLote 0 counts as a line without a lot.
            int contieneDetSinLote = entrada.Details.Where(d => d.IdLote == 0 && d.Stock.ManejaLotes).Count();
            // Lot numbers are only enforced for entries that come from a transfer, that is, with a
            // non-blank IdTraspaso; other entries may carry lot-managed lines with IdLote 0.
            if(entrada.IdTraspaso.Trim() != string.Empty && contieneDetSinLote > 0)
                throw new BusinessException("La entrada contiene artículos con control de lotes y no se especificó el lote.");
            
            return true;
        }

        /// <summary>
        /// Asks the database function fxEntradaAllow whether the user may post entries to the
        /// warehouse and converts its scalar result to a boolean.
        /// </summary>
        private bool PermiteEntrada( int idAlmacen, int idUsuario )
        {
            bool retVal = false;
            try
            {
                // Read and conversion errors are rethrown as a BusinessException with the original
                // as inner exception.
                FunctionSQL sql = new FunctionSQL( "Inventory", "fxEntradaAllow", Connection, Transaction );
                sql.Parameters.Add( "@IdAlmacen", DbType.Int32 ).Value = idAlmacen;
                sql.Parameters.Add( "@IdUsuario", DbType.Int32 ).Value = idUsuario;
                retVal = Convert.ToBoolean( sql.GetScalar() );
            }
            catch( Exception ex ){ throw new BusinessException( "Error al leer permiso de entradas del almacén.", ex ); }
            return retVal;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The base receives the schema, header table, detail table, document type tag and key
        /// column that the inherited load, save and search code works with.
        /// </summary>
        public EntradaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base( "Inventory", "Movimientos", "MovimientosDet", "INVENTORY_ENTRADA", "IdMovimiento", sessionID )
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Chains to the full constructor with a null transaction.
        /// </summary>
        public EntradaService(Guid sessionID, IDbConnection connection)
            : this( sessionID, connection, null )
        { }

        /// <summary>
        /// Chains with both connection and transaction null.
        /// </summary>
        public EntradaService(Guid sessionID)
            : this( sessionID, null )
        { }

        /// <summary>
        /// Internal parameterless form; the session id is Guid.Empty.
        /// </summary>
        internal EntradaService()
            : this( Guid.Empty )
        { }
        #endregion

        #region IBusiness values members
        /// <summary>
        /// Returns a fresh, empty entry for the base service to fill.
        /// </summary>
        public override EntradaInfo Create(){ return new EntradaInfo(); }
        
        #region Validation

        /// <summary>
        /// Checks every line item and returns true or throws a BusinessException on the first rule
        /// broken; it also changes the entry by filling Almacen and clearing serial numbers.
        /// </summary>
        private bool ValidateDetail(EntradaInfo entrada)
        {
            // An entry with no lines at all is rejected; lines marked DELETED still count toward
            // this total.
            if(entrada.Details.Count == 0 )
            {
                throw new BusinessException("La entrada debe contener al menos una partida.");
            }
            AlmacenService almacenSvc = new AlmacenService(SessionID, Connection, Transaction);
            // An Almacen with Identity 0 is taken as not loaded and is replaced from cache using
            // IdAlmacen.
            if ( entrada.Almacen.Identity == 0 )
                entrada.Almacen = almacenSvc.GetDetailFromCache( entrada.IdAlmacen );
            
            ArticuloStockService ArticuloStockSvc = new ArticuloStockService(SessionID, Connection, Transaction);
        

            foreach(EntradaDetail detail in entrada.Details)
            {
                // The stock record for this warehouse and article decides whether serial numbers
                // apply to the line.
                StockItem art = almacenSvc.LoadStock(entrada.IdAlmacen, detail.IdArticuloStock);

                UnidadMedidaService uMedidaSvc = new UnidadMedidaService(SessionID, Connection, Transaction);
                UnidadMedidaInfo uMed = uMedidaSvc.GetDetailFromCache(detail.IdUnidadMedida);

                // Lines whose article does not use serials have any typed serial discarded, so
                // they never take part in the duplicate check below.
                if(! art.ManejaSeries )
                    detail.NumeroSerie = string.Empty;

                // Zero and negative quantities are both rejected, and this loop also checks lines
                // marked DELETED.
                if( detail.Cantidad <= 0 )
                    throw new BusinessException("Todas las partidas deben contener una cantidad mayor a cero.");
                
                // The serial is trimmed, so a serial made only of spaces counts as missing.
                if( art.ManejaSeries && detail.NumeroSerie.Trim() == string.Empty )
                    throw new BusinessException("Debe especificar un número de serie cuando el control por series está habilitado.");
            }
            //valida que los nmeros de serie no esten repetidos en la misma entrada
            var seriesRepetidas =
                 from d in entrada.Details
                 where d.NumeroSerie.Trim() != string.Empty && d.State != "DELETED"
                 group d by new { d.IdArticuloStock, nombre = d.ArticuloStock.Nombre, serie = d.NumeroSerie } into g
                 where g.Count() > 1
                 select new { g.Key.IdArticuloStock, g.Key.nombre, g.Key.serie };

            // Groups are keyed by article id, name and untrimmed serial, skipping DELETED lines;
            // for example two live lines of article 5 with serial A1 form a group of 2 and raise
            // this error. Only the first repeated group found is reported.
            foreach (var serie in seriesRepetidas)
            {
                throw new BusinessException( "El artículo " + serie.IdArticuloStock + " - " + serie.nombre + " tiene repetida la serie " + serie.serie);
            }

            // When the warehouse restricts articles, each line's article must share at least one
            // classification id with the warehouse's allowed list.
            if ( entrada.Almacen.RestriccionArticulos )
            {
                // An empty allowed list with the restriction turned on is itself an error, so no
                // entry can be saved to such a warehouse.
                List<ClasificacionValor> Clasificaciones = almacenSvc.LoadClasificacionesPermitidas(entrada.IdAlmacen);
                if( Clasificaciones.Count > 0 )
                {
                    bool tieneAcceso = false;
                    // The throw inside this delegate ends the ForEach and leaves ValidateDetail on
                    // the first article without access.
                    entrada.Details.ForEach(delegate(EntradaDetail detail)
                    {
                        // Reset for each line, so access granted to an earlier line does not carry
                        // over.
                        tieneAcceso = false;
                        // The article is reloaded from cache when it was never loaded or has no
                        // classifications attached, so the match below works on complete data.
                        if ( detail.ArticuloStock.Identity == 0 || detail.ArticuloStock.Clasificaciones.Count == 0 )
                            detail.ArticuloStock = ArticuloStockSvc.GetDetailFromCache(detail.IdArticuloStock);

                            // Sets tieneAcceso when any warehouse classification id also appears
                            // among the article's classifications; one match is enough.
                            Clasificaciones.ForEach(delegate(ClasificacionValor clasificacionAlm)
                            {
                                if(detail.ArticuloStock.Clasificaciones.Find(delegate(ClasificacionValor clasificacionArt) { return clasificacionArt.IdClasificacion == clasificacionAlm.IdClasificacion; }) != null)
                                {
                                    tieneAcceso = true;
                                }
                            });
                            if(! tieneAcceso)
                            {
                                throw new BusinessException("El artículo " + detail.ArticuloStock.Code + "-" + detail.ArticuloStock.Nombre + " no tiene una clasificación permitida por el almacén.");
                            }
                    });
                }
                else
                {
                    throw new BusinessException( "El almacén " + entrada.Almacen.Nombre + " tiene activada la restricción de artículos, pero no se especificaron los artículos permitidos");
                }
            }

            return true;
        }

        /// <summary>
        /// Header checks come first: warehouse and concept ids of 0 are rejected before any line is
        /// examined.
        /// </summary>
        protected override bool ValidateInfo(EntradaInfo info)
        {
            if ( info.IdAlmacen == 0 )
                throw new BusinessException("Se debe especificar un almacén a donde se realizará la entrada.");

            if ( info.IdConcepto == 0 )
                throw new BusinessException("Se debe especificar un concepto de entrada.");

            // ValidateDetail returns true or throws, so in practice the base validation always
            // runs after it.
            if ( this.ValidateDetail( info ) )
                return base.ValidateInfo(info);
            else
                return true;
        }
        #endregion
        #region Load / Save
        /// <summary>
        /// Loads the document through the base, which fills DocInfo with the header row, then
        /// copies the entry-specific columns onto the result.
        /// </summary>
        public override EntradaInfo GetDetail(string documentId)
        {
            EntradaInfo Movimiento = base.GetDetail(documentId);
            // Direction 1 marks an entry; a folio belonging to any other movement direction is
            // refused.
            if( (int)this.DocInfo["Direccion"] != 1)
                throw new BusinessException("El folio no pertenece a un documento de entrada.");
			
			Movimiento.IdConcepto = (int)this.DocInfo["IdConcepto"];
            Movimiento.IdAlmacen = (int)this.DocInfo["IdAlmacen"];
            
            // Null date columns fall back to 1 January 1900; converting this local-kind DateTime
            // gives it the machine's local offset.
            DateTime nullDate = new DateTime(1900, 1, 1);
            // Unlike the other time columns, a null HoraMovto becomes the default DateTimeOffset,
            // year 1 with zero offset, not the 1900 date.
            if (this.DocInfo["HoraMovto"] != DBNull.Value)
                Movimiento.HoraMovimiento =(DateTimeOffset)this.DocInfo["HoraMovto"];
            else
                Movimiento.HoraMovimiento = new DateTimeOffset();

            if (this.DocInfo["HoraApartado"] != DBNull.Value)
                Movimiento.HoraApartado = (DateTimeOffset)this.DocInfo["HoraApartado"];
            else
                Movimiento.HoraApartado = new DateTimeOffset(nullDate);

            if (this.DocInfo["HoraCarga"] != DBNull.Value)
                Movimiento.HoraCarga = (DateTimeOffset)this.DocInfo["HoraCarga"];
            else
                Movimiento.HoraCarga = new DateTimeOffset(nullDate);
            
            if (this.DocInfo["HoraAplicado"] != DBNull.Value)
                Movimiento.HoraAplicado = (DateTimeOffset)this.DocInfo["HoraAplicado"];
            else
                Movimiento.HoraAplicado = new DateTimeOffset(nullDate);


            // These totals, ids and corte columns are cast directly, so a null in any of them
            // would make the cast throw.
            Movimiento.TotalCantidad = (decimal)this.DocInfo["TotalCantidad"];
            Movimiento.TotalCosto = (decimal)this.DocInfo["TotalCosto"];
            Movimiento.Flete = (decimal)this.DocInfo["TotalFlete"];
            // ToString turns a null Referencia into an empty string.
            Movimiento.Referencia = this.DocInfo["Referencia"].ToString();

            if (this.DocInfo["FechaReferencia"] != DBNull.Value)
                Movimiento.FechaReferencia = (DateTime)this.DocInfo["FechaReferencia"];
            else
                Movimiento.FechaReferencia = new DateTime(1900, 1, 1);

            // A null IdTraspaso becomes an empty string, which ValidarEntrada reads as "not a
            // transfer".
            Movimiento.IdTraspaso = this.DocInfo["IdTraspaso"].ToString();
            if (this.DocInfo["FechaTraspaso"] != DBNull.Value)
                Movimiento.FechaTraspaso = (DateTime)this.DocInfo["FechaTraspaso"];
            else
                Movimiento.FechaTraspaso = new DateTime(1900, 1, 1);

            Movimiento.IdLote = (int)this.DocInfo["IdLote"];
            Movimiento.IdCorteCaptura = (Guid)this.DocInfo["IdCorteCaptura"];
            Movimiento.IdCorteApartado = (Guid)this.DocInfo["IdCorteApartado"];
            Movimiento.IdCorteAplicado = (Guid)this.DocInfo["IdCorteAplicado"];
            Movimiento.IdCorteCarga = (Guid)this.DocInfo["IdCorteCarga"];
            Movimiento.IdCorteMovimiento = (Guid)this.DocInfo["IdCorteMovto"];
            Movimiento.Observaciones = this.DocInfo["Observaciones"].ToString();
            Movimiento.EstatusInventario = this.DocInfo["EstatusInventario"].ToString();

            // The warehouse is first taken from cache and then filled again on the same object by
            // GetDetail.
            AlmacenService AlmacenSvc = new AlmacenService(SessionID, Connection, Transaction);
            Movimiento.Almacen = AlmacenSvc.GetDetailFromCache(Movimiento.IdAlmacen);
            AlmacenSvc.GetDetail(Movimiento.IdAlmacen, Movimiento.Almacen, false);
            // Each line gets the stock record of its article in this warehouse; ValidarEntrada
            // reads its lot flag through Stock.
            Movimiento.Details.ForEach(delegate(EntradaDetail docDetail)
            {
                docDetail.Stock = AlmacenSvc.LoadStock(Movimiento.IdAlmacen, docDetail.IdArticuloStock);
            });

            return Movimiento;
        }

        /// <summary>
        /// Totals are recomputed from the lines before the entry-specific parameters are added to
        /// SPUpdate and base.Update is called.
        /// </summary>
        public override EntradaInfo Update(EntradaInfo info)
        {
            this.CalcularTotales(info);

            // Direction is always sent as 1, so anything saved through this service is stored as
            // an entry.
            this.SPUpdate.Parameters.Add( "@IdAlmacen", DbType.Int32 ).Value = info.IdAlmacen;
            this.SPUpdate.Parameters.Add( "@IdConcepto", DbType.Int32 ).Value = info.IdConcepto;
            this.SPUpdate.Parameters.Add( "@Direccion", DbType.Int32 ).Value = 1;
            this.SPUpdate.Parameters.Add( "@Referencia", DbType.String ).Value = info.Referencia;
            this.SPUpdate.Parameters.Add( "@FechaReferencia", DbType.DateTime ).Value = info.FechaReferencia;
            this.SPUpdate.Parameters.Add( "@IdTraspaso", DbType.String ).Value = info.IdTraspaso;
            this.SPUpdate.Parameters.Add( "@FechaTraspaso", DbType.DateTime ).Value = info.FechaTraspaso;
            this.SPUpdate.Parameters.Add( "@IdLote", DbType.Int32 ).Value = info.IdLote;
            this.SPUpdate.Parameters.Add( "@Observaciones", DbType.String ).Value = info.Observaciones;
            this.SPUpdate.Parameters.Add( "@TotalCantidad", DbType.Decimal ).Value = info.TotalCantidad;
            this.SPUpdate.Parameters.Add( "@TotalCosto", DbType.Decimal).Value = info.TotalCosto;
            // Freight is sent as stored on the entry; CalcularTotales only recomputes cost and
            // quantity.
            this.SPUpdate.Parameters.Add( "@TotalFlete", DbType.Decimal ).Value = info.Flete;

            return base.Update(info);
        }        

        /// <summary>
        /// Writes one line through MovimientosDetUPD, first creating a lot when the line needs one
        /// and the concept allows it.
        /// </summary>
        protected override void UpdateDetail(EntradaInfo document, EntradaDetail detail)
        {
            AlmacenService almacenSvc = new AlmacenService(SessionID,Connection,Transaction);
            StockItem stock = almacenSvc.LoadStock(document.IdAlmacen, detail.IdArticuloStock);
            #region Automatizacion Lote
            // A lot is generated only for a new line (ID 0) that has no lot, whose article is
            // lot-managed here and whose concept is automatic; otherwise IdLote is saved as given.
            if ( detail.ID == 0 && detail.IdLote == 0 && stock.ManejaLotes )
            {
                ConceptoService conceptoSvc = new ConceptoService(SessionID, Connection, Transaction);
                ConceptoInfo concepto = conceptoSvc.GetDetailFromCache(document.IdConcepto);
                if ( concepto.Automatico )
                {
                    // NuevoLote receives IdLote 0 as an in-out parameter and returns the new lot
                    // id, which is stored on the line before it is saved.
                    StoredProcedure spNuevoLote = new StoredProcedure("Inventory", "NuevoLote", Connection, Transaction);
                    spNuevoLote.Parameters.Add("@IdLote", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    spNuevoLote.Parameters.Add("@IdDocumentoEntrada", DbType.String).Value = document.Identity;
                    spNuevoLote.Parameters.Add("@IdDocumentoOrigen", DbType.String).Value = string.Empty;
                    spNuevoLote.Execute();
                    detail.IdLote = (int)spNuevoLote.Parameters["@IdLote"].Value;
                }
            }
            #endregion Lote
            StoredProcedure spAfectar = new StoredProcedure( "Inventory", "MovimientosDetUPD", Connection, Transaction );

            // The line id is sent as an in-out parameter; 0 stands for a new line.
            spAfectar.Parameters.Add( "@ID", DbType.Int32, ParameterDirection.InputOutput ).Value = detail.ID;
            spAfectar.Parameters.Add( "@IdDocumento", DbType.String ).Value = document.Identity;
            spAfectar.Parameters.Add( "@FechaSys", DbType.DateTime ).Value = document.FechaSys;
            spAfectar.Parameters.Add( "@IdArticuloStock", DbType.Int32 ).Value = detail.IdArticuloStock;
            spAfectar.Parameters.Add( "@Cantidad", DbType.Decimal ).Value = detail.Cantidad;
            spAfectar.Parameters.Add( "@IdUnidadMedida", DbType.Int32 ).Value = detail.IdUnidadMedida;
            spAfectar.Parameters.Add( "@CostoUnitario", DbType.Decimal ).Value = detail.CostoUnitario;
            // The standard cost comes from the stock record loaded above for this
            // warehouse, not from the cost unit price the user typed.
            spAfectar.Parameters.Add( "@CostoEstandar", DbType.Decimal ).Value = stock.CostoEstandar;
            spAfectar.Parameters.Add( "@Flete", DbType.Decimal ).Value = detail.Flete;
            spAfectar.Parameters.Add( "@IdLote", DbType.Int32 ).Value = detail.IdLote;
            spAfectar.Parameters.Add( "@NumSerie", DbType.String ).Value = detail.NumeroSerie;


            // The expiry date is sent only for articles that track expiry; for other articles the
            // parameter is not added at all.
            if(detail.ArticuloStock.ManejaCaducidad)
                spAfectar.Parameters.Add( "@FechaCaducidad", DbType.DateTimeOffset ).Value = detail.FechaCaducidad;
            spAfectar.Parameters.Add( "@IdUbicacion", DbType.Int32 ).Value = detail.IdUbicacion;
            spAfectar.Execute();
        }        
        public override EntradaDetail CreateDetail(){ return new EntradaDetail(); }

        /// <summary>
        /// After the base maps the rows, each line is given its article and unit of measure from
        /// cache, which the validation and expiry checks read later.
        /// </summary>
        protected override void MapDetails(EntradaInfo document, System.Data.DataTable details)
        {
            base.MapDetails(document, details);
            document.Details.ForEach(delegate(EntradaDetail docDetail)
            {
                ArticuloStockService artStockSvc = new ArticuloStockService(SessionID, Connection, Transaction);
                docDetail.ArticuloStock = artStockSvc.GetDetailFromCache(docDetail.IdArticuloStock);
                UnidadMedidaService uMedSvc = new UnidadMedidaService(SessionID, Connection, Transaction);
                docDetail.UnidadMedida = uMedSvc.GetDetailFromCache(docDetail.IdUnidadMedida);
            });
        }

        #endregion
        /// <summary>
        /// The base step runs first; only the activity tagged APPLY also posts the entry, passing
        /// false so Aplicar does not call Activate again.
        /// </summary>
        protected override void ApplyActivity(EntradaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> arguments)
        {
            base.ApplyActivity(document, docType, activity, arguments);
            
            if( activity.Tag == "APPLY" )
            {
                this.Aplicar( document.Identity, false );
            }
        }

        /// <summary>
        /// Reversing the activity tagged APPLY cancels the posted entry after the base reversal has
        /// run.
        /// </summary>
        protected override void CancelActivity(EntradaInfo document, DocumentTypeInfo docType, Activity activity)
        {
            base.CancelActivity(document, docType, activity);

            if( activity.Tag == "APPLY" )
            {
                this.Cancelar(document.Identity);
            }
        }
        #endregion

        #region Search
        /// <summary>
        /// All four search methods send the same filters (user, branch, direction 1 and document
        /// type tag) to one listing function whose name joins schema, ".fx", table and "LST";
        /// schema "Inventory" and table "Movimientos" would give "Inventory.fxMovimientosLST".
        /// </summary>
        public override DataTable Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchManager mngr = new SearchManager(SessionID, Connection, Transaction);
            // The manager's local cache is turned off for these queries.
            mngr.UseLocalCache = false;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            parameters.Add("@Direccion", DbType.Int32).Value = 1;
            parameters.Add("@DocumentTag", DbType.String).Value = this.DocTypeTag;

            return mngr.Search(this.DocumentSchema + ".fx" + this.DocumentTable + "LST", 
                parameters, idBranch, conditions, sortOrder, page, pageSize);
        }
        /// <summary>
        /// Same parameters and function as Search, returning the page count for the conditions.
        /// </summary>
        public override int GetNumberOfPages(int idBranch, Kernel.Search.SearchConditionCollection conditions)
        {
            SearchManager mngr = new SearchManager(SessionID, Connection, Transaction);
            mngr.UseLocalCache = false;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            parameters.Add("@Direccion", DbType.Int32).Value = 1;
            parameters.Add("@DocumentTag", DbType.String).Value = this.DocTypeTag;

            return mngr.GetNumberOfPages(this.DocumentSchema + ".fx" + this.DocumentTable + "LST", parameters, idBranch, conditions);
        }

        /// <summary>
        /// Same parameters and function as Search, returning the number of matching rows.
        /// </summary>
        public override int GetTotalRecords(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager mngr = new SearchManager(SessionID, Connection, Transaction);
            mngr.UseLocalCache = false;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            parameters.Add("@Direccion", DbType.Int32).Value = 1;
            parameters.Add("@DocumentTag", DbType.String).Value = this.DocTypeTag;

            return mngr.GetTotalRecords(this.DocumentSchema + ".fx" + this.DocumentTable + "LST", parameters, idBranch, conditions);
        }

        /// <summary>
        /// Same filters as Search; the groups come from the manager's status count over the listing
        /// function.
        /// </summary>
        public override DataTable GetFilterGroups(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager mngr = new SearchManager(SessionID, Connection, Transaction);
            mngr.UseLocalCache = false;
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            parameters.Add("@Direccion", DbType.Int32).Value = 1;
            parameters.Add("@DocumentTag", DbType.String).Value = this.DocTypeTag;

            return mngr.GetStatusCount(this.DocumentSchema + ".fx" + this.DocumentTable + "LST", 
                parameters, idBranch, conditions);
        }
        #endregion

        #region extra methods
        /// <summary>
        /// Sums cost and quantity over lines not marked DELETED: 2 units at 10 plus 3 units at 5
        /// give TotalCosto 35 and TotalCantidad 5; with no live lines both are 0.
        /// </summary>
        private void CalcularTotales(EntradaInfo entrada)
        {
            decimal totCosto = entrada.Details.Where(d => d.State != "DELETED").Sum(d => d.CostoUnitario * d.Cantidad);
            decimal totcantidad = entrada.Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad);
            entrada.TotalCosto = totCosto;
            entrada.TotalCantidad = totcantidad;
        }
        #endregion extra methods
    }
}
