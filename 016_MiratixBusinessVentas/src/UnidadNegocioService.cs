/*
 * Manages business units for a branch. It reads and saves a unit's settings through
 * CatalogService, lists units per branch or per user, picks the first unit of a branch, and
 * maintains which users may access a unit. Every function and procedure it calls is handed this
 * service's Connection and Transaction. GetDetail fills the unit and then loads its branch through
 * SucursalService. Update and Create(json) cover the same settings, leaving out Sucursal. Each
 * public database call wraps any failure in a BusinessException with a Spanish message and keeps
 * the original as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Manejo de la entidad UnidadNegocio (Sales.UnidadesNegocio): punto de venta de una sucursal con su
    /// almacén, series y formatos, y los usuarios con acceso
    /// </summary>
    public class UnidadNegocioService : CatalogService<UnidadNegocioInfo>
    {
        #region Constructors
        public UnidadNegocioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Sales", "UnidadesNegocio", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public UnidadNegocioService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public UnidadNegocioService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal UnidadNegocioService()
            : this(Guid.Empty)
        {
        }
        #endregion

        /// <summary>
        /// Unidades de negocio de la sucursal
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            try
            {
                // Unlike the overload below, this one takes the user from the session and returns
                // the rows as a raw DataTable. Note that the parameters are added in the opposite
                // order.
                FunctionSQL function = new FunctionSQL("Sales", "fxUnidadesNegocioLST", Connection, Transaction);
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las unidades de negocio.", ex);
            }
        }

        /// <summary>
        /// Unidades de negocio de la sucursal a las que el usuario tiene acceso
        /// </summary>
        public List<UnidadNegocioItem> LoadList(int idSucursal, int idUsuario)
        {
            try
            {
                // Here the caller chooses the user, so one user can list another user's units.
                FunctionSQL function = new FunctionSQL("Sales", "fxUnidadesNegocioUsuario", Connection, Transaction);
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                // DataTableUtils.ToList turns each row of the result into a UnidadNegocioItem.
                return DataTableUtils.ToList<UnidadNegocioItem>(function.GetTable());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las unidades de negocio del usuario.", ex);
            }
        }

        /// <summary>
        /// La primera unidad de negocio activa de la sucursal
        /// </summary>
        public UnidadNegocioInfo GetFirstUnidad(int idSucursal)
        {
            try
            {
                // Only the branch is passed, with no user, so the choice of the first unit does
                // not depend on who is signed in.
                FunctionSQL function = new FunctionSQL("Sales", "fxUnidadesNegocioFirst", Connection, Transaction);
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                object id = function.GetScalar();
                // Both null and DBNull are checked, because a scalar query can report no value
                // either way. The BusinessException thrown on the next line is caught by the catch
                // below and wrapped again. Callers therefore see the generic message, with the "no
                // units" message as its InnerException.
                if (id == null || id == DBNull.Value)
                    throw new BusinessException("La sucursal no tiene unidades de negocio.");
                // Convert.ToInt32 accepts whichever numeric type the scalar comes back as. The
                // unit itself is then read through GetDetailFromCache.
                return GetDetailFromCache(Convert.ToInt32(id));
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la unidad de negocio de la sucursal.", ex);
            }
        }

        public DataTable LoadAccesos(int idUnidadNegocio)
        {
            try
            {
                // Returns the access rows of one unit as a DataTable, without mapping them to
                // objects.
                FunctionSQL function = new FunctionSQL("Sales", "fxUnidadesNegocioAccesosLST", Connection, Transaction);
                function.Parameters.Add("@IdUnidadNegocio", DbType.Int32).Value = idUnidadNegocio;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los accesos de la unidad de negocio.", ex);
            }
        }

        public void SaveAcceso(int idUnidadNegocio, int idUsuario)
        {
            try
            {
                // Adds one unit-user pair. This class does not check whether the pair already
                // exists; that is left to the procedure.
                StoredProcedure sp = new StoredProcedure("Sales", "UnidadesNegocioAccesosINS", Connection, Transaction);
                sp.Parameters.Add("@IdUnidadNegocio", DbType.Int32).Value = idUnidadNegocio;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar el acceso a la unidad de negocio.", ex);
            }
        }

        public void RemoveAcceso(int idUnidadNegocio, int idUsuario)
        {
            try
            {
                // Removes the access identified by the unit and user pair, the same two keys that
                // SaveAcceso takes.
                StoredProcedure sp = new StoredProcedure("Sales", "UnidadesNegocioAccesosDEL", Connection, Transaction);
                sp.Parameters.Add("@IdUnidadNegocio", DbType.Int32).Value = idUnidadNegocio;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al remover el acceso a la unidad de negocio.", ex);
            }
        }

        /// <summary>
        /// Quita un acceso por su identificador
        /// </summary>
        public void RemoveAcceso(int idAcceso)
        {
            try
            {
                // This overload removes an access by the access's own id instead of the unit and
                // user pair.
                StoredProcedure sp = new StoredProcedure("Sales", "UnidadesNegocioAccesosDELByID", Connection, Transaction);
                sp.Parameters.Add("@IdAcceso", DbType.Int32).Value = idAcceso;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al remover el acceso a la unidad de negocio.", ex);
            }
        }

        public override void GetDetail(int itemID, UnidadNegocioInfo unidad, bool checkStatus)
        {
            // The base call comes first, then each column is copied out of ItemInfo. The (int) and
            // (bool) casts need exactly that boxed type in the column, or they throw.
            base.GetDetail(itemID, unidad, checkStatus);
            unidad.Nombre = ItemInfo["Nombre"].ToString();
            unidad.AfectarInventario = (bool)ItemInfo["AfectarInventario"];
            unidad.AfectarInvLinea = (bool)ItemInfo["AfectarInvLinea"];
            unidad.IdArea = (int)ItemInfo["IdArea"];
            unidad.IdAlmacen = (int)ItemInfo["IdAlmacen"];
            unidad.EditarAlmacen = (bool)ItemInfo["EditarAlmacen"];
            unidad.FactElectronica = (bool)ItemInfo["FactElectronica"];
            unidad.SerieFacturas = ItemInfo["SerieFacturas"].ToString();
            unidad.UltimaFactura = (int)ItemInfo["UltimaFactura"];
            unidad.IdCFDSerie = (int)ItemInfo["IdCFDSerie"];
            unidad.IdSerieDevoluciones = (int)ItemInfo["IdSerieDevoluciones"];
            unidad.IdClienteGenerico = (int)ItemInfo["IdClienteGenerico"];
            unidad.IdClienteFacturacion = (int)ItemInfo["IdClienteFacturacion"];
            unidad.IdFormatoTicketComanda = (int)ItemInfo["IdFormatoTicketComanda"];
            unidad.IdFormatoTicketPedimento = (int)ItemInfo["IdFormatoTicketPedimento"];
            unidad.IdFormatoTicketPOS = (int)ItemInfo["IdFormatoTicketPOS"];
            unidad.IdFormatoTicketCortePOS = (int)ItemInfo["IdFormatoTicketCortePOS"];
            unidad.IdFormatoTicketUbicacionPOS = (int)ItemInfo["IdFormatoTicketUbicacionPOS"];
            unidad.GLN = ItemInfo["GLN"].ToString();
            unidad.EnviarFacturas = (bool)ItemInfo["EnviarFacturas"];
            unidad.NotificarFacturas = (bool)ItemInfo["NotificarFacturas"];
            unidad.NotificarFoliosTerminar = (bool)ItemInfo["NotificarFoliosTerminar"];
            // PorcentajeFolios is the only field that goes through Convert.ToDecimal. A column
            // stored as another numeric type, such as a double 80.0, still converts here, where a
            // (decimal) cast would throw.
            unidad.PorcentajeFolios = Convert.ToDecimal(ItemInfo["PorcentajeFolios"]);
            unidad.IdListaPreciosDefault = (int)ItemInfo["IdListaPreciosDefault"];
            unidad.IdGrupoDescuentosDefault = (int)ItemInfo["IdGrupoDescuentosDefault"];
            unidad.IdCuenta = (int)ItemInfo["IdCuenta"];
            // The branch is loaded for every unit, with no check like the ones in TerminalService
            // and VendedorService. IdBranch is not assigned in this method, so it must already be
            // set when this line runs. The lookup reuses this service's session, connection and
            // transaction.
            unidad.Sucursal = new Miratix.Kernel.Security.SucursalService(SessionID, Connection, Transaction).GetDetailFromCache(unidad.IdBranch);
        }

        public override UnidadNegocioInfo Update(UnidadNegocioInfo unidad)
        {
            // Every setting that GetDetail reads is sent here except Sucursal, which is only
            // loaded. All parameters are added before base.Update runs at the end.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = unidad.Nombre;
            SPUpdate.Parameters.Add("@AfectarInventario", DbType.Boolean).Value = unidad.AfectarInventario;
            SPUpdate.Parameters.Add("@AfectarInvLinea", DbType.Boolean).Value = unidad.AfectarInvLinea;
            SPUpdate.Parameters.Add("@IdArea", DbType.Int32).Value = unidad.IdArea;
            SPUpdate.Parameters.Add("@IdAlmacen", DbType.Int32).Value = unidad.IdAlmacen;
            SPUpdate.Parameters.Add("@EditarAlmacen", DbType.Boolean).Value = unidad.EditarAlmacen;
            SPUpdate.Parameters.Add("@FactElectronica", DbType.Boolean).Value = unidad.FactElectronica;
            SPUpdate.Parameters.Add("@SerieFacturas", DbType.String).Value = unidad.SerieFacturas;
            SPUpdate.Parameters.Add("@UltimaFactura", DbType.Int32).Value = unidad.UltimaFactura;
            SPUpdate.Parameters.Add("@IdCFDSerie", DbType.Int32).Value = unidad.IdCFDSerie;
            SPUpdate.Parameters.Add("@IdSerieDevoluciones", DbType.Int32).Value = unidad.IdSerieDevoluciones;
            SPUpdate.Parameters.Add("@IdClienteGenerico", DbType.Int32).Value = unidad.IdClienteGenerico;
            SPUpdate.Parameters.Add("@IdClienteFacturacion", DbType.Int32).Value = unidad.IdClienteFacturacion;
            SPUpdate.Parameters.Add("@IdFormatoTicketComanda", DbType.Int32).Value = unidad.IdFormatoTicketComanda;
            SPUpdate.Parameters.Add("@IdFormatoTicketPedimento", DbType.Int32).Value = unidad.IdFormatoTicketPedimento;
            SPUpdate.Parameters.Add("@IdFormatoTicketPOS", DbType.Int32).Value = unidad.IdFormatoTicketPOS;
            SPUpdate.Parameters.Add("@IdFormatoTicketCortePOS", DbType.Int32).Value = unidad.IdFormatoTicketCortePOS;
            SPUpdate.Parameters.Add("@IdFormatoTicketUbicacionPOS", DbType.Int32).Value = unidad.IdFormatoTicketUbicacionPOS;
            SPUpdate.Parameters.Add("@GLN", DbType.String).Value = unidad.GLN;
            SPUpdate.Parameters.Add("@EnviarFacturas", DbType.Boolean).Value = unidad.EnviarFacturas;
            SPUpdate.Parameters.Add("@NotificarFacturas", DbType.Boolean).Value = unidad.NotificarFacturas;
            SPUpdate.Parameters.Add("@NotificarFoliosTerminar", DbType.Boolean).Value = unidad.NotificarFoliosTerminar;
            SPUpdate.Parameters.Add("@PorcentajeFolios", DbType.Decimal).Value = unidad.PorcentajeFolios;
            SPUpdate.Parameters.Add("@IdListaPreciosDefault", DbType.Int32).Value = unidad.IdListaPreciosDefault;
            SPUpdate.Parameters.Add("@IdGrupoDescuentosDefault", DbType.Int32).Value = unidad.IdGrupoDescuentosDefault;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = unidad.IdCuenta;
            // After the parameters are added, the base class carries out the update with SPUpdate.
            return base.Update(unidad);
        }

        /// <summary>
        /// Returns a blank unit. Create(json) below instead starts from base.Create and fills the
        /// settings.
        /// </summary>
        public override UnidadNegocioInfo Create()
        {
            return new UnidadNegocioInfo();
        }

        public override UnidadNegocioInfo Create(string json)
        {
            UnidadNegocioInfo info = base.Create(json);
            // The string is parsed here a second time, independently of base.Create. Text that is
            // not valid JSON throws from JObject.Parse.
            JObject jObject = JObject.Parse(json);
            // Each setting falls back when its key is missing or null: text to empty, flags to
            // false, and ids and counters to 0. For example,
            // {"Nombre":"Centro","FactElectronica":true} gives a unit with FactElectronica on,
            // UltimaFactura 0 and IdAlmacen 0. A value of the wrong kind, such as text in
            // IdAlmacen, makes that cast throw.
            info.Nombre = (string)jObject["Nombre"] ?? string.Empty;
            info.AfectarInventario = (bool?)jObject["AfectarInventario"] ?? false;
            info.AfectarInvLinea = (bool?)jObject["AfectarInvLinea"] ?? false;
            info.IdArea = (int?)jObject["IdArea"] ?? 0;
            info.IdAlmacen = (int?)jObject["IdAlmacen"] ?? 0;
            info.EditarAlmacen = (bool?)jObject["EditarAlmacen"] ?? false;
            info.FactElectronica = (bool?)jObject["FactElectronica"] ?? false;
            info.SerieFacturas = (string)jObject["SerieFacturas"] ?? string.Empty;
            info.UltimaFactura = (int?)jObject["UltimaFactura"] ?? 0;
            info.IdCFDSerie = (int?)jObject["IdCFDSerie"] ?? 0;
            info.IdSerieDevoluciones = (int?)jObject["IdSerieDevoluciones"] ?? 0;
            info.IdClienteGenerico = (int?)jObject["IdClienteGenerico"] ?? 0;
            info.IdClienteFacturacion = (int?)jObject["IdClienteFacturacion"] ?? 0;
            info.IdFormatoTicketComanda = (int?)jObject["IdFormatoTicketComanda"] ?? 0;
            info.IdFormatoTicketPedimento = (int?)jObject["IdFormatoTicketPedimento"] ?? 0;
            info.IdFormatoTicketPOS = (int?)jObject["IdFormatoTicketPOS"] ?? 0;
            info.IdFormatoTicketCortePOS = (int?)jObject["IdFormatoTicketCortePOS"] ?? 0;
            info.IdFormatoTicketUbicacionPOS = (int?)jObject["IdFormatoTicketUbicacionPOS"] ?? 0;
            info.GLN = (string)jObject["GLN"] ?? string.Empty;
            info.EnviarFacturas = (bool?)jObject["EnviarFacturas"] ?? false;
            info.NotificarFacturas = (bool?)jObject["NotificarFacturas"] ?? false;
            info.NotificarFoliosTerminar = (bool?)jObject["NotificarFoliosTerminar"] ?? false;
            // The (decimal?) conversion accepts either an integer or a decimal JSON number, so 80
            // and 80.5 both work. A missing key gives 0m.
            info.PorcentajeFolios = (decimal?)jObject["PorcentajeFolios"] ?? 0m;
            info.IdListaPreciosDefault = (int?)jObject["IdListaPreciosDefault"] ?? 0;
            info.IdGrupoDescuentosDefault = (int?)jObject["IdGrupoDescuentosDefault"] ?? 0;
            info.IdCuenta = (int?)jObject["IdCuenta"] ?? 0;
            return info;
        }
    }
}
