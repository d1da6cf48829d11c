/*
 * Manages the cash-register catalog of the Credit schema. List queries and access grants run SQL
 * functions and procedures on the Connection and Transaction given to the constructor. Detail,
 * update, validation and JSON creation extend the generic CatalogService flow. Each SQL function
 * or procedure this class builds runs inside a try that rethrows as a BusinessException carrying
 * the original exception. Opening a corte first asks CobranzaService, on the same connection and
 * transaction, whether one is already open, then inserts a new corte under a Guid made here and
 * returns that Guid for a later Cerrar.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Manejo de la entidad Caja (cajas de cobro con su serie CFD y su corte actual)
    /// </summary>
    public class CajaService : CatalogService<CajaInfo>
    {
        #region Constructors
        /// <summary>
        /// Both values are stored as given, and every FunctionSQL and StoredProcedure below is
        /// built from these two properties; the shorter constructors pass null for whichever they
        /// omit.
        /// </summary>
        public CajaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "Cajas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public CajaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public CajaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Uses Guid.Empty as the session id, with no connection or transaction.
        /// </summary>
        internal CajaService()
            : this(Guid.Empty)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Cajas de la sucursal
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("Credit", "fxCajasLST", Connection, Transaction);
                // Besides the branch, the function receives the session user's Identity;
                // Session.User is read inside the try, so a failure there also surfaces as this
                // BusinessException.
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de cajas.", ex);
            }
        }

        /// <summary>
        /// Cajas de la sucursal a las que el usuario de la sesión tiene acceso
        /// </summary>
        public DataTable LoadListByUser(int idSucursal)
        {
            try
            {
                // Same two parameters as LoadList; only the SQL function differs, so any
                // difference in rows comes from fxCajasCBO versus fxCajasLST.
                FunctionSQL function = new FunctionSQL("Credit", "fxCajasCBO", Connection, Transaction);
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las cajas del usuario.", ex);
            }
        }

        /// <summary>
        /// Returns the access rows of one caja; unlike the two lists above, no session user is
        /// sent.
        /// </summary>
        public DataTable LoadCajasAccesos(int idCaja)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("Credit", "fxCajasAccesosLST", Connection, Transaction);
                function.Parameters.Add("@IdCaja", DbType.Int32).Value = idCaja;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los accesos de la caja.", ex);
            }
        }

        public void InsertarAcceso(int idCaja, int idUsuario)
        {
            try
            {
                // Grants idUsuario access to idCaja; how a repeated grant is treated is up to
                // CajasAccesosINS, and any error it raises arrives wrapped.
                StoredProcedure sp = new StoredProcedure("Credit", "CajasAccesosINS", Connection, Transaction);
                sp.Parameters.Add("@IdCaja", DbType.Int32).Value = idCaja;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar el acceso a la caja.", ex);
            }
        }

        public void RemoverAcceso(int idCaja, int idUsuario)
        {
            try
            {
                // Counterpart of InsertarAcceso, keyed by the same pair of ids.
                StoredProcedure sp = new StoredProcedure("Credit", "CajasAccesosDEL", Connection, Transaction);
                sp.Parameters.Add("@IdCaja", DbType.Int32).Value = idCaja;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al remover el acceso a la caja.", ex);
            }
        }

        /// <summary>
        /// Cortes abiertos de las cajas de la sucursal
        /// </summary>
        public DataTable LoadCortes(int idSucursal)
        {
            try
            {
                // Filters by branch only; the three-argument overload targets one caja over a date
                // range instead.
                FunctionSQL function = new FunctionSQL("Credit", "fxCortesLST", Connection, Transaction);
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los cortes de caja.", ex);
            }
        }

        /// <summary>
        /// Cortes de una caja abiertos entre dos fechas
        /// </summary>
        public DataTable LoadCortes(int idCaja, DateTime fechaIni, DateTime fechaFin)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("Credit", "fxCortesHistorico", Connection, Transaction);
                function.Parameters.Add("@IdCaja", DbType.Int32).Value = idCaja;
                // Both bounds are passed unchanged, time part included, so whether a FechaFin at
                // midnight covers that day is decided by fxCortesHistorico.
                function.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni;
                function.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el histórico de cortes de la caja.", ex);
            }
        }

        /// <summary>
        /// Abre un corte en la caja. Falla si la caja ya tiene un corte abierto.
        /// </summary>
        public Guid Abrir(int idCaja, int idCajero, int idTurno)
        {
            // This check sits outside the try, so its "already open" BusinessException reaches the
            // caller with its own message instead of being rewrapped as an opening failure.
            CobranzaService cobranzaService = new CobranzaService(SessionID, Connection, Transaction);
            // Guid.Empty means the caja has no open corte; any other value stops the insert.
            if (cobranzaService.GetCorteActual(idCaja) != Guid.Empty)
                throw new BusinessException("La caja ya tiene un corte abierto.");
            try
            {
                // The id is generated in code, so the Guid returned to the caller is known before
                // the insert and is the value Cerrar expects.
                Guid idCorte = Guid.NewGuid();
                StoredProcedure sp = new StoredProcedure("Credit", "CortesINS", Connection, Transaction);
                sp.Parameters.Add("@IdCorte", DbType.Guid).Value = idCorte;
                sp.Parameters.Add("@IdCaja", DbType.Int32).Value = idCaja;
                sp.Parameters.Add("@IdCajero", DbType.Int32).Value = idCajero;
                sp.Parameters.Add("@IdTurno", DbType.Int32).Value = idTurno;
                // Local time from DateTime.Now; Cerrar stamps FechaCierre the same way, so both
                // ends of a corte use one clock.
                sp.Parameters.Add("@FechaApertura", DbType.DateTime).Value = DateTime.Now;
                sp.Parameters.Add("@UserCreate", DbType.Int32).Value = Session.User.Identity;
                sp.Execute();
                // Reached only after Execute succeeds, so a failed insert leaves the cache for
                // idCaja as it was.
                ClearCache(idCaja);
                return idCorte;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al abrir el corte de la caja.", ex);
            }
        }

        /// <summary>
        /// Closes by corte id alone and records the session user as UserUpdate; whether the corte
        /// exists or is already closed is checked only by CortesCerrar.
        /// </summary>
        public void Cerrar(Guid idCorte)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Credit", "CortesCerrar", Connection, Transaction);
                sp.Parameters.Add("@IdCorte", DbType.Guid).Value = idCorte;
                sp.Parameters.Add("@FechaCierre", DbType.DateTime).Value = DateTime.Now;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cerrar el corte de caja.", ex);
            }
        }

        public override void GetDetail(int idCaja, CajaInfo caja, bool checkStatus)
        {
            // The fields below are read from ItemInfo after base.GetDetail. Nombre uses ToString,
            // so a DBNull there becomes an empty string. IdImpresora, GenFactGlobal, IdCFDSerie
            // and IdCuenta are cast directly, so a DBNull in any of them throws
            // InvalidCastException.
            base.GetDetail(idCaja, caja, checkStatus);
            caja.Nombre = ItemInfo["Nombre"].ToString();
            caja.IdImpresora = (int)ItemInfo["IdImpresora"];
            caja.GenFactGlobal = (bool)ItemInfo["GenFactGlobal"];
            caja.IdCFDSerie = (int)ItemInfo["IdCFDSerie"];
            caja.IdCuenta = (int)ItemInfo["IdCuenta"];
            // Sin corte abierto queda el Guid vacío con el que se inicializa CajaInfo.
            if (ItemInfo["IdCorteActual"] != DBNull.Value)
                caja.IdCorteActual = ItemInfo["IdCorteActual"].ToString();
        }

        public override CajaInfo Update(CajaInfo caja)
        {
            // The five editable fields are attached to SPUpdate before delegating to base.Update;
            // IdCorteActual is not sent from here.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = caja.Nombre;
            SPUpdate.Parameters.Add("@IdImpresora", DbType.Int32).Value = caja.IdImpresora;
            SPUpdate.Parameters.Add("@GenFactGlobal", DbType.Boolean).Value = caja.GenFactGlobal;
            SPUpdate.Parameters.Add("@IdCFDSerie", DbType.Int32).Value = caja.IdCFDSerie;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = caja.IdCuenta;
            return base.Update(caja);
        }

        protected override bool ValidateInfo(CajaInfo info)
        {
            // Rejects null, "" and blank names such as "   "; base validation runs only after this
            // passes.
            if (string.IsNullOrWhiteSpace(info.Nombre))
                throw new BusinessException("Nombre de la caja es requerido.");
            return base.ValidateInfo(info);
        }
        #endregion

        #region Overrides
        public override CajaInfo Create()
        {
            return new CajaInfo();
        }

        public override CajaInfo Create(string json)
        {
            // base.Create(json) builds the instance first, and the same text is parsed again here
            // for the Caja fields.
            CajaInfo info = base.Create(json);
            JObject jObject = JObject.Parse(json);
            // Missing keys and JSON nulls both fall back through ??. For example,
            // {"Nombre":"Norte"} yields IdImpresora 0, GenFactGlobal false, IdCFDSerie 0 and
            // IdCuenta 0. A value that cannot convert, such as "abc" for IdImpresora, throws
            // unwrapped.
            info.Nombre = (string)jObject["Nombre"] ?? string.Empty;
            info.IdImpresora = (int?)jObject["IdImpresora"] ?? 0;
            info.GenFactGlobal = (bool?)jObject["GenFactGlobal"] ?? false;
            info.IdCFDSerie = (int?)jObject["IdCFDSerie"] ?? 0;
            info.IdCuenta = (int?)jObject["IdCuenta"] ?? 0;
            return info;
        }
        #endregion
    }
}
