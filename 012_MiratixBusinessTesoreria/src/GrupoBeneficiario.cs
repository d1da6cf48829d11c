/*
 * Defines the GrupoBeneficiario service, facade and record together. The service binds to the
 * Treasury schema and GruposBeneficiario catalog, moves Nombre and IdCuenta between ItemInfo, the
 * update procedure and GrupoBeneficiarioInfo, and adds a list query. The facade runs that query by
 * opening a connection, calling a new service for the caller's session and closing the connection.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Tesoreria
{
    public class GrupoBeneficiarioService : CatalogService<GrupoBeneficiarioInfo>
    {
        /// <summary>
        /// Both filters come from the session, the user's identity and branch; failures are
        /// rethrown as a BusinessException carrying the caught exception's text.
        /// </summary>
        public DataTable LoadList()
        {
            DataTable table = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Treasury", "fxGruposBeneficiarioCBO", Connection);
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = Session.User.IdBranch;
                table = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las chequeras" + ex);
            }
            return table;
        }

        #region Constructors
        /// <summary>
        /// Every other constructor ends here; connection and transaction may be null, and the
        /// shorter forms pass null.
        /// </summary>
        public GrupoBeneficiarioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Treasury", "GruposBeneficiario", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public GrupoBeneficiarioService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public GrupoBeneficiarioService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// The facade's constructor uses this form, with an empty Guid as session id.
        /// </summary>
        internal GrupoBeneficiarioService()
            : this(Guid.Empty)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads Nombre and IdCuenta from ItemInfo after base.GetDetail; the int cast throws on
        /// DBNull.
        /// </summary>
        public override void GetDetail(int idGrupoBeneficiario, GrupoBeneficiarioInfo grupoBeneficiario, bool checkStatus)
        {
            base.GetDetail(idGrupoBeneficiario, grupoBeneficiario, checkStatus);
            grupoBeneficiario.Nombre = ItemInfo["Nombre"].ToString();
            grupoBeneficiario.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// The two parameters must be added before base.Update executes SPUpdate.
        /// </summary>
        public override GrupoBeneficiarioInfo Update(GrupoBeneficiarioInfo grupoBeneficiario)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = grupoBeneficiario.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = grupoBeneficiario.IdCuenta;
            return base.Update(grupoBeneficiario);
        }

        /// <summary>
        /// Adds no rules of its own; only the base checks apply.
        /// </summary>
        protected override bool ValidateInfo(GrupoBeneficiarioInfo grupoBeneficiario)
        {
            return base.ValidateInfo(grupoBeneficiario);
        }
        #endregion

        #region Overrides
        public override GrupoBeneficiarioInfo Create()
        {
            return new GrupoBeneficiarioInfo();
        }
        #endregion
    }

    public class GrupoBeneficiarioFacade : CatalogFacade<GrupoBeneficiarioInfo, GrupoBeneficiarioService>
    {
        public GrupoBeneficiarioFacade()
            : base(new GrupoBeneficiarioService())
        {
        }

        /// <summary>
        /// Opens a connection into the shared Connection property, runs LoadList without a
        /// transaction and closes it in finally; returns null if the call fails and HandlException
        /// returns.
        /// </summary>
        public DataTable LoadList(Guid sessionID)
        {
            ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                Connection = DataServices.OpenConnection();
                GrupoBeneficiarioService service = new GrupoBeneficiarioService(sessionID, Connection);
                dataTable = service.LoadList();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dataTable;
        }
    }

    /// <summary>
    /// Nombre starts empty and IdCuenta at zero.
    /// </summary>
    public class GrupoBeneficiarioInfo : CatalogInfo
    {
        public GrupoBeneficiarioInfo()
        {
            Nombre = string.Empty;
        }

        public string Nombre
        {
            get;
            set;
        }

        public int IdCuenta
        {
            get;
            set;
        }
    }
}
