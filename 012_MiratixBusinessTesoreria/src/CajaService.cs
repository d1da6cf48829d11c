/*
 * Reads and writes Caja data in the Treasury schema through SQL functions and stored procedures,
 * on the connection and optional transaction given to its constructor. List methods return
 * DataTables; the access and chequera methods run one procedure each; the catalog overrides move
 * Caja fields between ItemInfo, JSON and the update procedure, and also load or save the linked
 * chequeras. Failures are rethrown as new exceptions whose message appends the caught exception's
 * text.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Security;
using Miratix.Kernel.Business;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    public class CajaService : CatalogService<CajaInfo>
    {
        /// <summary>
        /// Both filters come from the session, the signed-in user's identity and branch, so this
        /// method cannot be pointed at another branch.
        /// </summary>
        public DataTable LoadList()
        {
            DataTable table = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("[Treasury]", "[fxCajasLST]", Connection);
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = Session.User.IdBranch;
                table = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return table;
        }

        public DataTable ChequerasList(int IdCaja)
        {
            DataTable table = new DataTable();
            try
            {
                // The one list query that also passes Transaction, so it runs inside whatever
                // transaction the service was built with.
                FunctionSQL function = new FunctionSQL("[Treasury]", "[fxCajasChequerasList]", Connection, Transaction);
                function.Parameters.Add("@IdCaja", DbType.Int32).Value = IdCaja;
                table = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return table;
        }

        /// <summary>
        /// Same function shape as LoadList, but the branch is supplied by the caller.
        /// </summary>
        public DataTable LoadListByUser(int IdSucursal)
        {
            DataTable table = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("[Treasury]", "[fxCajasCBO]", Connection);
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = IdSucursal;
                table = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return table;
        }

        public DataTable LoadCajasAccesos(int idCaja)
        {

            DataTable dataTable = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Treasury", "fxCajasAccesosLST", Connection);
                function.Parameters.Add("@IdCaja", DbType.Int32).Value = idCaja;
                dataTable = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al consultar el acceso de usuarios a la caja " + ex);
            }
            return dataTable;
        }

        #region Insert and Remove Data
        /// <summary>
        /// Uses the connection and transaction set in the constructor and neither commits nor rolls
        /// back; the caller does that.
        /// </summary>
        public void InsertarAcceso(int idCaja, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Treasury", "CajasAccesosINS", Connection, Transaction);
                sp.Parameters.Add("@IdCaja", DbType.Int32).Value = idCaja;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al insertar el acceso " + ex);
            }
        }

        public void RemoverAcceso(int idCaja, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Treasury", "CajasAccesosDEL", Connection, Transaction);
                sp.Parameters.Add("@IdCaja", DbType.Int32).Value = idCaja;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al eliminar el acceso " + ex);
            }
        }
        public void RemoverChequera (int idCaja, int idChequera)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Treasury", "CajasChequerasDEL", Connection, Transaction);
                sp.Parameters.Add("@IdCaja", DbType.Int32).Value = idCaja;
                sp.Parameters.Add("@IdChequera", DbType.Int32).Value = idChequera;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al eliminar la chequera " + ex);
            }
            
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Every other constructor ends here, binding the service to the Treasury schema and Cajas
        /// catalog; the shorter forms pass null for transaction and connection.
        /// </summary>
        public CajaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Treasury", "Cajas", sessionID)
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
        /// CajaFacade's constructor uses this form, with an empty Guid as session id.
        /// </summary>
        internal CajaService()
            : this(Guid.Empty)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the Caja fields from ItemInfo after base.GetDetail runs; the int casts throw if a
        /// column holds DBNull or a non-int value.
        /// </summary>
        public override void GetDetail(int idCaja, CajaInfo caja, bool checkStatus)
        {
            base.GetDetail(idCaja, caja, checkStatus);
            caja.Nombre = ItemInfo["Nombre"].ToString();
            caja.IdChequeraDefault = (int)ItemInfo["IdChequeraDefault"];
            caja.IdCuenta = (int)ItemInfo["IdCuenta"];
            // Loads the linked chequeras by caja.Identity, not the idCaja argument.
            caja.CajasChequeras = ChequerasList(caja.Identity);
        }

        /// <summary>
        /// The Caja fields go onto SPUpdate before base.Update executes it, then every
        /// CajasChequeras row is sent to a procedure under the identity of the returned object.
        /// </summary>
        public override CajaInfo Update(CajaInfo caja)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = caja.Nombre;
            SPUpdate.Parameters.Add("@IdChequeraDefault", DbType.Int32).Value = caja.IdChequeraDefault;  
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = caja.IdCuenta;   



            CajaInfo CajaUpdate = base.Update(caja);
            // Each row needs an ID convertible to int; e.g. rows with ID 4 and 7 run the procedure
            // twice, with @IdChequera 4 then 7. An empty table sends nothing.
            foreach (DataRow row in caja.CajasChequeras.Rows)
            {
                StoredProcedure sp = new StoredProcedure("Treasury","CajasChquerasINS", Connection, Transaction);
                sp.Parameters.Add("@IdCaja", DbType.Int32).Value = CajaUpdate.Identity;
                sp.Parameters.Add("@IdChequera", DbType.Int32).Value = Convert.ToInt32(row["ID"]);
                sp.Parameters.Add("@UserCreate", DbType.Int32).Value = Session.User.Identity;
                sp.Execute();
            }
              return CajaUpdate;
        }

        protected override bool ValidateInfo(CajaInfo info)
        {
            // Rejects null, empty and whitespace-only names such as "  ", then a default chequera
            // id of 0, before the base checks run.
            if(string.IsNullOrEmpty(info.Nombre) || string.IsNullOrWhiteSpace(info.Nombre))
                throw new BusinessException("Nombre de la caja es requerido.");

            if (info.IdChequeraDefault == 0)
                throw new BusinessException("Chequera es requerida.");

            return base.ValidateInfo(info);
        }
        #endregion

        #region Overrides
        public override CajaInfo Create()
        {
            return new CajaInfo();
        }

        /// <summary>
        /// Keys Nombre, IdChequeraDefault, IdCuenta and CajasChequeras must all be present: a
        /// missing key yields null and the ToString or cast then throws.
        /// </summary>
        public override CajaInfo Create(string json)
        {
            CajaInfo info = base.Create(json);
            JObject jObject = JObject.Parse(json);
            info.Nombre = jObject["Nombre"].ToString();
            info.IdChequeraDefault = (int)jObject["IdChequeraDefault"];
            info.IdCuenta = (int)jObject["IdCuenta"];
            string summary = jObject["CajasChequeras"].ToString();
            // Expects a JSON array of row objects, e.g. [{"ID":4}], which becomes a DataTable with
            // the ID column Update reads.
            info.CajasChequeras = JsonConvert.DeserializeObject<DataTable>(summary);
            return info;
        }
        #endregion
    }
}
