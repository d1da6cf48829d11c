/*
 * Serves the requisition-type catalog in the Purchasing schema's TiposRequisicion table on top of
 * the generic catalog base. Besides the inherited operations, it fetches a list of types for a
 * given branch and the session's user through a database function. Loading a record copies Nombre
 * and IdCuenta out of the base's ItemInfo after the base read. Saving attaches the same two fields
 * to SPUpdate before the base update runs.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using Miratix.Data;
using Miratix.Kernel;

namespace Miratix.Business.Compras
{
    /// <summary>
    /// Business services used to manipulate the TipoRequisicionInfo Collection. Contains methods such as Add, Update, and GetList
    /// </summary>
    public class TipoRequisicionService : CatalogService<TipoRequisicionInfo>
    {
        #region MyCode

        public DataTable LoadList(int IdSucursal)
        {
            DataTable dtt = new DataTable();
            try
            {
                // The function runs on the service connection alone, without the transaction, and
                // the user id comes from the current session rather than from a parameter.
                FunctionSQL fs = new FunctionSQL("Purchasing", "fxTiposRequisicionCBO", this.Connection);
                fs.Parameters.Add("@IdSucursal", DbType.Int32).Value = IdSucursal;
                fs.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                dtt = fs.GetTable();
            }
            catch (Exception ex)
            {
                // Concatenating ex appends its full ToString text (type, message and stack) to the
                // message; it is not passed as an inner exception.
                throw new BusinessException("Error al cargar la lista de tipos de requisición" + ex);
            }
            return dtt;
        }

        #endregion MyCode

        #region Initialization

        public TipoRequisicionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Purchasing", "TiposRequisicion", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public TipoRequisicionService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public TipoRequisicionService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal TipoRequisicionService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Base methods

        /// <summary>
        /// Se sobreescribe el método GetDetail de la Clase Padre.
        /// </summary>
        /// <param name="idTipoRequisicion"></param>
        /// <param name="tipoRequisicion"></param>
        public override void GetDetail(int idTipoRequisicion, TipoRequisicionInfo tipoRequisicion, bool checkStatus)
        {

            base.GetDetail(idTipoRequisicion, tipoRequisicion, checkStatus);


            // ItemInfo is read only after the base call, which is expected to have loaded the row;
            // the (int) cast needs IdCuenta to hold an Int32.
            tipoRequisicion.Nombre = this.ItemInfo["Nombre"].ToString();
            tipoRequisicion.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override TipoRequisicionInfo Update(TipoRequisicionInfo tipoRequisicion)
        {
            // Both values are attached before the base call so they are already on SPUpdate when
            // base.Update runs.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoRequisicion.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = tipoRequisicion.IdCuenta;

            return base.Update(tipoRequisicion);
        }

        protected override bool ValidateInfo(TipoRequisicionInfo tipoRequisicion)
        {
            return base.ValidateInfo(tipoRequisicion);
        }

        public override TipoRequisicionInfo Create()
        {
            return new TipoRequisicionInfo();
        }
        #endregion
    }
}
