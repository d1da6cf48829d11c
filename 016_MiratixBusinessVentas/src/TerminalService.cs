/*
 * Handles point-of-sale terminals. It provides the CatalogService plumbing to read, save and build
 * terminals from JSON, plus two lookups used at sign-in. LogIn and LogInID call database functions
 * with the identity of the session's current user, so the session behind SessionID has to carry a
 * user. When a cash register is assigned, GetDetail also resolves it through CajaService on the
 * same connection and transaction.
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
    /// Manejo de la entidad Terminal (Sales.Terminales): el equipo de punto de venta con su caja
    /// </summary>
    public class TerminalService : CatalogService<TerminalInfo>
    {
        #region Constructors
        public TerminalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Sales", "Terminales", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public TerminalService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public TerminalService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal TerminalService()
            : this(Guid.Empty)
        {
        }
        #endregion

        /// <summary>
        /// Terminales de la sucursal en las que el usuario de la sesión puede iniciar
        /// </summary>
        public DataTable LogIn(int idSucursal)
        {
            try
            {
                // The function is built on this service's Connection and Transaction, so the
                // caller decides which connection it uses.
                FunctionSQL function = new FunctionSQL("Sales", "fxTerminalesLogIn", Connection, Transaction);
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                // The user comes from the session and not from the caller, so two users asking for
                // the same branch can get different terminals.
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                // Any failure, including one while building the call, is rethrown as a
                // BusinessException that keeps the original as its inner exception.
                throw new BusinessException("Error al cargar las terminales de la sucursal.", ex);
            }
        }

        /// <summary>
        /// Datos de inicio de una terminal
        /// </summary>
        public DataTable LogInID(int idTerminal)
        {
            try
            {
                // Same pattern as LogIn, but keyed by one terminal id instead of a branch, and
                // still filtered by the session user.
                FunctionSQL function = new FunctionSQL("Sales", "fxTerminalesLogInID", Connection, Transaction);
                function.Parameters.Add("@IdTerminal", DbType.Int32).Value = idTerminal;
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la terminal.", ex);
            }
        }

        public override void GetDetail(int itemID, TerminalInfo terminal, bool checkStatus)
        {
            // The base call comes first. The casts below need IdCaja and IdCuenta stored as boxed
            // ints.
            base.GetDetail(itemID, terminal, checkStatus);
            terminal.Nombre = ItemInfo["Nombre"].ToString();
            terminal.PC = ItemInfo["PC"].ToString();
            terminal.IdCaja = (int)ItemInfo["IdCaja"];
            terminal.IdCuenta = (int)ItemInfo["IdCuenta"];
            // The register is fetched only when IdCaja is positive, so 0 means no register and
            // leaves Caja as it was. It goes through GetDetailFromCache with this service's
            // session, connection and transaction.
            if (terminal.IdCaja > 0)
                terminal.Caja = new Miratix.Business.Credito.CajaService(SessionID, Connection, Transaction).GetDetailFromCache(terminal.IdCaja);
        }

        public override TerminalInfo Update(TerminalInfo terminal)
        {
            // The four fields are added before base.Update. Caja is only loaded and is never sent.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = terminal.Nombre;
            SPUpdate.Parameters.Add("@PC", DbType.String).Value = terminal.PC;
            SPUpdate.Parameters.Add("@IdCaja", DbType.Int32).Value = terminal.IdCaja;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = terminal.IdCuenta;
            return base.Update(terminal);
        }

        public override TerminalInfo Create()
        {
            return new TerminalInfo();
        }

        public override TerminalInfo Create(string json)
        {
            TerminalInfo info = base.Create(json);
            JObject jObject = JObject.Parse(json);
            // Missing or null keys fall back to empty text or 0. For example, {"Nombre":"Caja 1"}
            // gives an empty PC and IdCaja 0, so a later GetDetail loads no register.
            info.Nombre = (string)jObject["Nombre"] ?? string.Empty;
            info.PC = (string)jObject["PC"] ?? string.Empty;
            info.IdCaja = (int?)jObject["IdCaja"] ?? 0;
            info.IdCuenta = (int?)jObject["IdCuenta"] ?? 0;
            return info;
        }
    }
}
