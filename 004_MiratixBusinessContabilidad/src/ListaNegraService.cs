using System;
using System.Data;
using System.Windows;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

using Miratix.Data;

namespace Miratix.Business.Contabilidad
{

    /// <summary>
    /// Catalog service for blacklisted taxpayers, plus allowance switches and signature cleanup
    /// commands.
    /// </summary>
    public class ListaNegraService : CatalogService<ListaNegraInfo>
    {
        /// <summary>
        /// Stores one entry read from the tax authority file, but only when the RFC matches the
        /// pattern; non-matching rows are dropped silently.
        /// </summary>
        public void ListaNegraFromFile(string rfc, string nombre, string situacion, int idEmpresa, int idSucursal)
        {
            ListaNegraInfo oLNegra = new ListaNegraInfo();
            // IsMatch is unanchored, so any RFC containing a matching substring is accepted; the
            // commas inside the brackets are matched as literal characters.
            System.Text.RegularExpressions.Regex oReg = new System.Text.RegularExpressions.Regex("[A-Z,Ñ,&]{3,4}[0-9]{2}[0-1][0-9][0-3][0-9][A-Z,0-9]?[A-Z,0-9]?[0-9,A-Z]?");

            // The system date is stamped at import time, not taken from the file.
            oLNegra.FechaSys = System.DateTime.Now;
            oLNegra.RFC = rfc;
            oLNegra.NombreContribuyente = nombre;
            oLNegra.Situacion = situacion;
            oLNegra.IdBranch = idSucursal;
            oLNegra.IdCompany = idEmpresa;

            //RFC valido en el archivo SAT
            if (oReg.IsMatch(oLNegra.RFC))
                Update(oLNegra);

            }

        /// <summary>
        /// Turns the allowance of a blacklisted taxpayer on or off for one company and user.
        /// </summary>
        public void PermitirEFO(int IdListaNegra, int IdUsuario, int IdEmpresa, bool Status)
        {
            StoredProcedure sp = new StoredProcedure("Accounting", "EFOPermitidoUPD", Connection, Transaction);
            sp.Parameters.Add("@IdListaNegra", DbType.Int32).Value = IdListaNegra;
            sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = IdUsuario;
            sp.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
            sp.Parameters.Add("@Status", DbType.Boolean).Value = Status;
            sp.Execute();
        }

        /// <summary>
        /// Lists the signatures to delete; it runs without the current transaction.
        /// </summary>
        public DataTable GetFirmasEliminar()
        {
            FunctionSQL fx = new FunctionSQL("Distribution", "fxGetFirmasBorrar", Connection);
            return fx.GetTable();
        }

        /// <summary>
        /// The date arrives as text and is parsed with the current culture; an unparsable value
        /// throws FormatException.
        /// </summary>
        public void DeleteFirma(string IdPedidoTit, string fecha)
        {
            StoredProcedure sp = new StoredProcedure("Distribution", "FirmasPedidosDEL", Connection, Transaction);
            sp.Parameters.Add("@IdPedidoTit", DbType.String).Value = IdPedidoTit;
            sp.Parameters.Add("@FechaPedido", DbType.Date).Value = Convert.ToDateTime(fecha);
            sp.Execute();
        }

        #region Constructors

        /// <summary>
        /// Connection and transaction may be null when the shorter overloads are used.
        /// </summary>
        public ListaNegraService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Accounting", "ListaNegra", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Creates a new instance of ListaNegraService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        /// <param name="connection">Current database connection.</param>
        public ListaNegraService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Creates a new instance of ListaNegraService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        public ListaNegraService(Guid sessionID) : this(sessionID, null) { }

        internal ListaNegraService() : this(Guid.Empty) { }

        #endregion

        #region Overriden Methods
        /// <summary>
        /// This method is used to get detail information for ListaNegraInfo holder class.
        /// </summary>
        /// <param name="idListaNegra">Id of the blacklist entry to be fetched.</param>
        /// <param name="listaNegra">Object holder of the blacklist entry information.</param>
        /// <param name="checkStatus">Indicates whether to check or not the status code for individual requests.</param>
        public override void GetDetail(int idListaNegra, ListaNegraInfo listaNegra, bool checkStatus)
        {
            base.GetDetail(idListaNegra, listaNegra, checkStatus);
            // Direct cast: a null FechaSys throws instead of defaulting.
            listaNegra.FechaSys = (DateTime)ItemInfo["FechaSys"];
            listaNegra.RFC = ItemInfo["RFC"].ToString();
            listaNegra.NombreContribuyente = ItemInfo["NombreContribuyente"].ToString();
            listaNegra.Situacion = ItemInfo["Situacion"].ToString();
        }

        /// <summary>
        /// This method is used to insert or update the blacklist entry information.
        /// </summary>
        /// <param name="listaNegra">Object holder containing the attributes new values.</param>
        /// <returns>Object holder with modifications.</returns>
        public override ListaNegraInfo Update(ListaNegraInfo listaNegra)
        {
            // IdBranch and IdCompany are not sent here, so whether they are stored depends on the
            // base update.
            SPUpdate.Parameters.Add("@FechaSys", DbType.DateTime).Value = listaNegra.FechaSys;
            SPUpdate.Parameters.Add("@RFC", DbType.String).Value = listaNegra.RFC;
            SPUpdate.Parameters.Add("@NombreContribuyente", DbType.String).Value = listaNegra.NombreContribuyente;
            SPUpdate.Parameters.Add("@Situacion", DbType.String).Value = listaNegra.Situacion;
            return base.Update(listaNegra);
        }
        
        /// <summary>
        /// Validates the blacklist entry information.
        /// </summary>
        /// <param name="listaNegra">A ListaNegraInfo holder object containing blacklist entry information.</param>
        /// <returns>True or False whether the blacklist entry information is valid or not.</returns>
        protected override bool ValidateInfo(ListaNegraInfo listaNegra)
        {
            return base.ValidateInfo(listaNegra);
        }

        /// <summary>
        /// Creates a default row of ListaNegraInfo type.
        /// </summary>
        /// <returns>A ListaNegraInfo object.</returns>
        public override ListaNegraInfo Create()
        {
            return new ListaNegraInfo();
        }

        #endregion
    }

}
