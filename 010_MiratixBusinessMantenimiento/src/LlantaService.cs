/*
 * Reads and saves tires kept in the Llantas table, together with the piece each tire is linked to,
 * and calls LlantasHistUPD on every save. BuscarLlantas runs the fxLlantasSearch function by
 * branch, keyword and a flag for tires without a vehicle. GetDetail reads the tire's own columns,
 * then fills llanta.Pieza and llanta.Posicion through PiezaService and LlantaPosicionService on
 * the same session, connection and transaction. Update saves the piece first so its Identity can
 * be bound as @IdPieza, saves the tire, then calls the six-argument Historico with the saved
 * tire's Identity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class LlantaService : CatalogService<LlantaInfo>
    {
        /// <summary>
        /// Obtiene una lista de llantas para la pantalla de búsqueda de elementos.
        /// </summary>
        /// <param name="keyword">Palabra clave para la búsqueda</param>
        /// <returns>Lista de llantas</returns>
        public List<LlantaItem> BuscarLlantas(int idBranch, string keyword, bool sinVehiculo)
        {
            // Replaced by the mapped rows on success; any failure in the query or mapping is
            // rethrown as a BusinessException, so this empty list is never returned.
            var lLlantasItem = new List<LlantaItem>();

            try
            {
                var fLlantasSearch = new FunctionSQL("Maintenance", "fxLlantasSearch", Connection, Transaction);

                fLlantasSearch.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                fLlantasSearch.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                // The flag is passed as a Boolean next to branch and keyword; how it narrows the
                // rows is decided inside fxLlantasSearch.
                fLlantasSearch.Parameters.Add("@sinVehiculo", DbType.Boolean).Value = sinVehiculo;

                var ds = new DataTable();
                fLlantasSearch.Fill(ds);

                lLlantasItem = ds.ToList<LlantaItem>();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar llantas.", ex);
            }

            return lLlantasItem;
        }

        /// <summary>
        /// Dar de alta un registro en el histórico de llantas.
        /// </summary>
        public void Historico(int IdLlanta, int IdVehiculo, int IdLlantaPosicion, int UserUpdate, string PCUpdate)
        {
            try
            {
                var spLlantasHist = new StoredProcedure("Maintenance", "LlantasHistUPD", Connection, Transaction);

                spLlantasHist.Parameters.Add("@IdLlanta", DbType.Int32).Value = IdLlanta;
                // This overload takes no depth: @Profundidad is always sent as -1, and the other
                // five parameters are bound exactly as in the overload below.
                spLlantasHist.Parameters.Add("@Profundidad", DbType.Decimal).Value = -1;
                spLlantasHist.Parameters.Add("@IdVehiculo", DbType.Int32).Value = IdVehiculo;
                spLlantasHist.Parameters.Add("@IdLlantaPosicion", DbType.Int32).Value = IdLlantaPosicion;
                spLlantasHist.Parameters.Add("@UserUpdate", DbType.Int32).Value = UserUpdate;
                spLlantasHist.Parameters.Add("@PCUpdate", DbType.String).Value = PCUpdate;

                // The procedure is given the service's Connection and Transaction, the same ones
                // the tire and piece saves use in Update.
                spLlantasHist.Execute();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar el historial de la llanta.", ex);
            }
        }


        /// <summary>
        /// Dar de alta un registro en el histórico de llantas.
        /// </summary>
        public void Historico(int IdLlanta, decimal Profundidad, int IdVehiculo, int IdLlantaPosicion, int UserUpdate, string PCUpdate)
        {
            try
            {
                var spLlantasHist = new StoredProcedure("Maintenance", "LlantasHistUPD", Connection, Transaction);

                spLlantasHist.Parameters.Add("@IdLlanta", DbType.Int32).Value = IdLlanta;
                // Takes the depth from the caller; Update passes llanta.Profundidad here together
                // with the saved tire's Identity.
                spLlantasHist.Parameters.Add("@Profundidad", DbType.Decimal).Value = Profundidad;
                spLlantasHist.Parameters.Add("@IdVehiculo", DbType.Int32).Value = IdVehiculo;
                spLlantasHist.Parameters.Add("@IdLlantaPosicion", DbType.Int32).Value = IdLlantaPosicion;
                spLlantasHist.Parameters.Add("@UserUpdate", DbType.Int32).Value = UserUpdate;
                spLlantasHist.Parameters.Add("@PCUpdate", DbType.String).Value = PCUpdate;

                spLlantasHist.Execute();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar el historial de la llanta.", ex);
            }
        }
        #region Constructores

        /// <summary>
        /// The shorter constructors chain here, e.g. LlantaService(id) becomes (id, null, null);
        /// the base is given schema Maintenance and table Llantas.
        /// </summary>
        public LlantaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "Llantas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public LlantaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null){}

        public LlantaService(Guid sessionID) : this(sessionID, null){}

        internal LlantaService() : this(Guid.Empty){}

        #endregion Constructores

        #region Métodos y Funciones

        public override void GetDetail(int idLlanta, LlantaInfo llanta, bool checkStatus)
        {
            base.GetDetail(idLlanta, llanta, checkStatus);

            // These direct casts throw InvalidCastException if a column is DBNull, so a tire read
            // here needs an integer IdVehiculo and IdLlantaPosicion even when it is not mounted.
            llanta.IdLlantaPosicion = (int)ItemInfo["IdLlantaPosicion"];
            llanta.IdVehiculo = (int)ItemInfo["IdVehiculo"];
            llanta.IdPieza = (int)ItemInfo["IdPieza"];
            llanta.DOT = ItemInfo["DOT"].ToString();
            llanta.Profundidad = (decimal)ItemInfo["Profundidad"];
            llanta.Refaccion = (bool)ItemInfo["Refaccion"];
            llanta.IdCuenta = (int)ItemInfo["IdCuenta"];

            // The related objects are filled in place with checkStatus false, so llanta.Pieza and
            // llanta.Posicion must already be instances; PiezaService.GetDetail in turn loads the
            // piece's Equipo and Refaccion, so one tire read runs at least four further detail
            // reads.
            var pieza = new PiezaService(SessionID, Connection, Transaction);
            pieza.GetDetail(llanta.IdPieza, llanta.Pieza, false);

            var llantaPosicion = new LlantaPosicionService(SessionID, Connection, Transaction);
            llantaPosicion.GetDetail(llanta.IdLlantaPosicion, llanta.Posicion, false);

        }

        /// <summary>
        /// Order: save the piece, bind the parameters, save the tire, then write the history row with
        /// the saved tire's id.
        /// </summary>
        public override LlantaInfo Update(LlantaInfo llanta)
        {
            //Actualizar la información de la pieza
            var pieza = new PiezaService(SessionID, Connection, Transaction);
            // PiezaService.ValidateInfo throws when the piece's Equipo or Refaccion has
            // ServicioTipo.Desconocido, so both are set to Automotriz before the piece is saved.
            llanta.Pieza.Equipo.IdServicioTipo = ServicioTipo.Automotriz;
            llanta.Pieza.Refaccion.IdServicioTipo = ServicioTipo.Automotriz;

            // The saved piece's Identity replaces llanta.IdPieza, e.g. a piece saved as 57 makes
            // the tire bind @IdPieza 57; this is why the piece is saved before the tire parameters
            // are bound.
            llanta.IdPieza = pieza.Update(llanta.Pieza).Identity;

            // All seven tire columns are added to SPUpdate before the base save that follows, with
            // IdPieza already holding the saved piece's value.
            SPUpdate.Parameters.Add("@IdLlantaPosicion", DbType.Int32).Value = llanta.IdLlantaPosicion;
            SPUpdate.Parameters.Add("@IdVehiculo", DbType.Int32).Value = llanta.IdVehiculo;
            SPUpdate.Parameters.Add("@IdPieza", DbType.Int32).Value = llanta.IdPieza;
            SPUpdate.Parameters.Add("@DOT", DbType.String).Value = llanta.DOT;
            SPUpdate.Parameters.Add("@Profundidad", DbType.Decimal).Value = llanta.Profundidad;
            SPUpdate.Parameters.Add("@Refaccion", DbType.Boolean).Value = llanta.Refaccion;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = llanta.IdCuenta;

            // The history row is written after the tire is saved, so a new tire is logged with the
            // id it was just given.
            LlantaInfo guardada = base.Update(llanta);

            //Registrar en el Historico de Llantas
            this.Historico(guardada.Identity, llanta.Profundidad, llanta.IdVehiculo, llanta.IdLlantaPosicion, Session.User.Identity, this.Session.WorkStation.ToString());

            // Returns the object from base.Update, not the argument. If Historico throws, the
            // piece and tire saves have already run on the same Connection and Transaction, so
            // undoing them depends on that transaction.
            return guardada;
        }

        protected override bool ValidateInfo(LlantaInfo llanta)
        {
            return base.ValidateInfo(llanta);
        }

        public override LlantaInfo Create()
        {
            return new LlantaInfo();
        }
        #endregion Métodos y Funciones
    }
}
