/*
 * Manages purchasing central records in the Purchasing schema and three sets of rows attached to
 * each central: user accesses, reception centers and departments. Each set has an add method that
 * calls an UPD procedure, a remove method that calls a DEL procedure, and a list method that reads
 * an LST function; the add methods stamp the current session user as UserUpdate. GetDetail, Update
 * and ValidateInfo extend the inherited catalog behaviour with the central's own columns and
 * required fields. Errors from the database calls are rethrown as BusinessException, with the
 * caught exception's text appended to the message.
 */
using System;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;

namespace Miratix.Business.Compras
{
    /// <summary>
    /// Catalog service for the "Centrales" catalog in schema "Purchasing", as passed to the base in
    /// the constructor below.
    /// </summary>
    public class CentralService : CatalogService<CentralInfo>
    {
        /// <summary>
        /// Reads the security context rows for the current session user in the given company
        /// through fxSecurityContext; the function is built with the connection only, without
        /// Transaction.
        /// </summary>
        public DataTable LoadSecurityContext(int IdEmpresa)
        {
            DataTable table = new DataTable();

            try
            {
                FunctionSQL functionSQL = new FunctionSQL("Purchasing", "fxSecurityContext", Connection);
                // The user id comes from base.Session, so a session must be resolvable for the
                // service's session id before this runs.
                functionSQL.Parameters.Add("@IdUsuario", DbType.Int32).Value = base.Session.User.Identity;
                functionSQL.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                table = functionSQL.GetTable();
            }
            catch (Exception arg)
            {
                // The caught exception is concatenated into the message as text, so its details
                // survive only as a string and not as InnerException.
                throw new BusinessException("Error al cargar el contexto de seguridad de las centrales de compras" + arg);
            }

            return table;
        }

        /// <summary>
        /// Returns the centrals offered to the current user for a branch, read from fxCentralesCBO.
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            DataTable table = new DataTable();

            try
            {
                FunctionSQL functionSQL = new FunctionSQL("Purchasing", "fxCentralesCBO", Connection);
                functionSQL.Parameters.Add("@IdUsuario", DbType.Int32).Value = base.Session.User.Identity;
                functionSQL.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                table = functionSQL.GetTable();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al cargar la lista de centrales de compra" + arg);
            }

            return table;
        }

        /// <summary>
        /// Deletes the access row pairing a central and a user through CentralesAccesosDEL, inside
        /// the service's transaction when one was given.
        /// </summary>
        public void RemoverAcceso(Int32 idCentral, Int32 idUsuario)
        {
            try
            {
                StoredProcedure storedProcedure = new StoredProcedure("[Purchasing]", "[CentralesAccesosDEL]", Connection, Transaction);
                storedProcedure.Parameters.Add("@IdCentral", DbType.Int32).Value = idCentral;
                storedProcedure.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                storedProcedure.Execute();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + arg);
            }
        }

        /// <summary>
        /// Grants a user access to a central. idUsuario is the user who receives access, while
        /// UserUpdate records the session user who makes the change. For example, session user 7
        /// granting user 12 on central 3 sends IdCentral 3, IdUsuario 12 and UserUpdate 7.
        /// </summary>
        public void InsertaAcceso(Int32 idCentral, Int32 idUsuario)
        {

            try
            {
                StoredProcedure storedProcedure = new StoredProcedure("[Purchasing]", "[CentralesAccesosUPD]", Connection, Transaction);
                storedProcedure.Parameters.Add("@IdCentral", DbType.Int32).Value = idCentral;
                storedProcedure.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                storedProcedure.Parameters.Add("@UserUpdate", DbType.Int32).Value = base.Session.User.Identity;
                storedProcedure.Execute();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + arg);
            }
        }

        /// <summary>
        /// Lists the access rows of one central from fxCentralesAccesosLST.
        /// </summary>
        public DataTable LoadCentralAccesos(int idCentral)
        {
            DataTable table = new DataTable();

            try
            {
                FunctionSQL functionSQL = new FunctionSQL("[Purchasing]", "[fxCentralesAccesosLST]", Connection);
                functionSQL.Parameters.Add("@IdCentral", DbType.Int32).Value = idCentral;
                table = functionSQL.GetTable();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al cargar la informacion" + arg);
            }

            return table;
        }

        /// <summary>
        /// Detaches a reception center from a central through CentralesCentrosRecepcionDEL; no user
        /// is recorded.
        /// </summary>
        public void RemoveCentroRecepcion(Int32 IdCentral, Int32 IdCentroRecepcion)
        {
            try
            {
                StoredProcedure storedProcedure = new StoredProcedure("Purchasing", "CentralesCentrosRecepcionDEL", Connection, Transaction);
                storedProcedure.Parameters.Add("@IdCentral", DbType.Int32).Value = IdCentral;
                storedProcedure.Parameters.Add("@IdCentroRecepcion", DbType.Int32).Value = IdCentroRecepcion;
                storedProcedure.Execute();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + arg);
            }
        }

        /// <summary>
        /// Attaches a reception center to a central through CentralesCentrosRecepcionUPD, stamping
        /// the session user as UserUpdate.
        /// </summary>
        public void AddCentroRecepcion(Int32 idCentral, Int32 IdCentroRecepcion)
        {
            try
            {
                StoredProcedure storedProcedure = new StoredProcedure("Purchasing", "CentralesCentrosRecepcionUPD", Connection, Transaction);
                storedProcedure.Parameters.Add("@IdCentral", DbType.Int32).Value = idCentral;
                storedProcedure.Parameters.Add("@IdCentroRecepcion", DbType.Int32).Value = IdCentroRecepcion;
                storedProcedure.Parameters.Add("@UserUpdate", DbType.Int32).Value = base.Session.User.Identity;
                storedProcedure.Execute();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + arg);
            }
        }

        /// <summary>
        /// Lists the reception centers of a central from fxCentralesCentrosRecepcionLST.
        /// </summary>
        public DataTable GetCentrosRecepcion(int idCentral)
        {
            DataTable table = new DataTable();

            try
            {
                FunctionSQL functionSQL = new FunctionSQL("Purchasing", "fxCentralesCentrosRecepcionLST", Connection);
                functionSQL.Parameters.Add("@IdCentral", DbType.Int32).Value = idCentral;
                table = functionSQL.GetTable();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al cargar la informacion" + arg);
            }

            return table;
        }

        /// <summary>
        /// Detaches a department from a central through CentralesDepartamentosDEL, following the
        /// same pattern as the reception center removal.
        /// </summary>
        public void RemoverDepartamento(Int32 idCentral, Int32 idDepartamento)
        {
            try
            {
                StoredProcedure storedProcedure = new StoredProcedure("Purchasing", "CentralesDepartamentosDEL", Connection, Transaction);
                storedProcedure.Parameters.Add("@IdCentral", DbType.Int32).Value = idCentral;
                storedProcedure.Parameters.Add("@IdDepartamento", DbType.Int32).Value = idDepartamento;
                storedProcedure.Execute();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + arg);
            }
        }

        /// <summary>
        /// Attaches a department to a central through CentralesDepartamentosUPD and records the
        /// session user as UserUpdate.
        /// </summary>
        public void InsertaDepartamento(Int32 idCentral, Int32 IdDepartamento)
        {
            try
            {
                StoredProcedure storedProcedure = new StoredProcedure("Purchasing", "CentralesDepartamentosUPD", Connection, Transaction);
                storedProcedure.Parameters.Add("@IdCentral", DbType.Int32).Value = idCentral;
                storedProcedure.Parameters.Add("@IdDepartamento", DbType.Int32).Value = IdDepartamento;
                storedProcedure.Parameters.Add("@UserUpdate", DbType.Int32).Value = base.Session.User.Identity;
                storedProcedure.Execute();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + arg);
            }
        }

        /// <summary>
        /// Lists the departments of a central from fxCentralesDepartamentosLST.
        /// </summary>
        public DataTable LoadCentralDepartamentos(int idCentral)
        {
            DataTable table = new DataTable();

            try
            {
                FunctionSQL functionSQL = new FunctionSQL("Purchasing", "fxCentralesDepartamentosLST", Connection);
                functionSQL.Parameters.Add("@IdCentral", DbType.Int32).Value = idCentral;
                table = functionSQL.GetTable();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al cargar la informacion" + arg);
            }

            return table;
        }
        /// <summary>
        /// Passes schema "Purchasing" and catalog "Centrales" to the base and stores the caller's
        /// connection and transaction for every call this service makes.
        /// </summary>
        public CentralService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Purchasing", "Centrales", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Passes a null transaction. The one-argument form below also passes a null connection,
        /// and the internal form uses Guid.Empty as the session id.
        /// </summary>
        public CentralService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        public CentralService(Guid sessionID) : this(sessionID, null)
        {
        }

        internal CentralService() : this(Guid.Empty)
        {
        }

        /// <summary>
        /// Copies the central's columns from ItemInfo after the base detail load.
        /// </summary>
        public override void GetDetail(int idCentral, CentralInfo central, bool checkStatus)
        {
            base.GetDetail(idCentral, central, checkStatus);
            central.Nombre = ItemInfo["Nombre"].ToString();
            // Each (Int32) cast unboxes the column value, so a null in any of these five id
            // columns raises InvalidCastException.
            central.IdZonaCompra = (Int32)ItemInfo["IdZonaCompra"];
            central.IdCaja = (Int32)ItemInfo["IdCaja"];
            central.IdRemitente = (Int32)ItemInfo["IdRemitente"];
            central.IdOperador = (Int32)ItemInfo["IdOperador"];
            central.IdCuenta = (Int32)ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// Adds the six central columns to SPUpdate before base.Update runs, then returns whatever
        /// base.Update returns, without reloading.
        /// </summary>
        public override CentralInfo Update(CentralInfo central)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = central.Nombre;
            SPUpdate.Parameters.Add("@IdZonaCompra", DbType.Int32).Value = central.IdZonaCompra;
            SPUpdate.Parameters.Add("@IdCaja", DbType.Int32).Value = central.IdCaja;
            SPUpdate.Parameters.Add("@IdRemitente", DbType.Int32).Value = central.IdRemitente;
            SPUpdate.Parameters.Add("@IdOperador", DbType.Int32).Value = central.IdOperador;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = central.IdCuenta;

            return base.Update(central);
        }
        /// <summary>
        /// Rejects a central with a blank name, a zero purchase zone or a zero cash box. The checks
        /// run in that order, so only the first problem is reported. IdRemitente, IdOperador and
        /// IdCuenta are not checked here.
        /// </summary>
        protected override bool ValidateInfo(CentralInfo central)
        {
            // Trim makes a name of only spaces count as empty; a null Nombre throws
            // NullReferenceException before the comparison.
            if (central.Nombre.Trim() == string.Empty)
            {
                throw new BusinessException("El nombre de la central no puede estar vacío.");
            }
            if (central.IdZonaCompra == 0)
            {
                throw new BusinessException("La zona de compra no puede estar vacia.");
            }
            if (central.IdCaja == 0)
            {
                throw new BusinessException("La caja no puede estar vacia.");
            }

            // Base validation runs only after all three local checks pass.
            return base.ValidateInfo(central);
        }

        /// <summary>
        /// Returns a fresh CentralInfo for the caller to fill before Update.
        /// </summary>
        public override CentralInfo Create()
        {
            return new CentralInfo();
        }
    }

}
