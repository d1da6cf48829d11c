/*
 * Loads and saves SMTP server settings in dbo.ServidoresSMTP through the CatalogService base. It
 * maps host, port, credentials, authentication method, login domain and the SSL and
 * CloseConnection flags between the row and ServidorSMTPInfo. LoadList returns the servers for the
 * session's current user and branch, and LoadRemitentes the fxServidoresSMTPRemitentes rows for
 * one server id. Both list methods pass only Connection to their function, not Transaction.
 */
using Miratix.Kernel.Business;
using System;
using System.Data;
using System.ServiceModel;

namespace Miratix.Kernel.General
{
    public class ServidorSMTPService : CatalogService<ServidorSMTPInfo>
    {
        public DataTable LoadRemitentes(int idServidorSMTP)
        {
            DataTable dtlistRemitentes=new DataTable();
            try
            {
                // Only the given server id filters the rows; no sort is set.
                Data.FunctionSQL fxLoadRemitentes = new Data.FunctionSQL("dbo", "fxServidoresSMTPRemitentes", this.Connection);
                fxLoadRemitentes.Parameters.Add("@IdServidorSMTP", DbType.Int32).Value = idServidorSMTP;
                dtlistRemitentes = fxLoadRemitentes.GetTable();           
            }
            catch (Exception ex)
            {
                // The exception is joined to the message as text, so the BusinessException carries
                // its ToString output rather than an inner exception.
                throw new BusinessException("Error al cargar la informacion" + ex);
            }

            return dtlistRemitentes;
        }

      

        public DataTable LoadList()
        {
            DataTable dtConfig = new DataTable();
            try
            {
                Data.FunctionSQL fxList = new Data.FunctionSQL("dbo", "fxServidoresSMTPLST", this.Connection);
                // Session.User supplies both filters, so the result differs by user and branch. A
                // session whose User is null fails here, and that failure is wrapped below.
                fxList.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                fxList.Parameters.Add("@IdSucursal", DbType.Int32).Value = Session.User.IdBranch;
                dtConfig = fxList.GetTable();

                
                
                              
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion de servidores: " + ex);
            }

            return dtConfig;
        }


        /// <summary>
        /// The shorter constructors below all chain to this one; the parameterless one uses
        /// Guid.Empty and no connection or transaction.
        /// </summary>
        public ServidorSMTPService(System.Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("dbo", "ServidoresSMTP", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public ServidorSMTPService(System.Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public ServidorSMTPService(System.Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal ServidorSMTPService()
            : this(Guid.Empty)
        {
        }


        #region Methods
        public override void GetDetail(int idServidorSMTP, ServidorSMTPInfo servidorSMTP, bool checkStatus)
        {

            // After base.GetDetail loads the row, Port, SSL and CloseConnection are cast directly,
            // so DBNull in any of them throws InvalidCastException. The string columns turn DBNull
            // into empty strings instead.
            base.GetDetail(idServidorSMTP, servidorSMTP, checkStatus);
            servidorSMTP.Nombre = ItemInfo["Nombre"].ToString();
            servidorSMTP.HostName = ItemInfo["HostName"].ToString();
            servidorSMTP.Port =(int)ItemInfo["Port"];
            servidorSMTP.UserName = ItemInfo["UserName"].ToString();
            servidorSMTP.Password = ItemInfo["Password"].ToString();
            servidorSMTP.AuthMethod = ItemInfo["AuthMethod"].ToString();
            servidorSMTP.LoginDomain = ItemInfo["LoginDomain"].ToString();
            servidorSMTP.SSL =(bool) ItemInfo["SSL"];
            servidorSMTP.CloseConnection = (bool)ItemInfo["CloseConnection"];
        }


        public override ServidorSMTPInfo Update(ServidorSMTPInfo servidorSMTP)
        {

            // All nine fields go on SPUpdate before base.Update is called; Port is sent as Int32
            // and the two flags as Boolean.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = servidorSMTP.Nombre;
            SPUpdate.Parameters.Add("@HostName", DbType.String).Value = servidorSMTP.HostName;
            SPUpdate.Parameters.Add("@Port", DbType.Int32).Value = servidorSMTP.Port;
            SPUpdate.Parameters.Add("@UserName", DbType.String).Value = servidorSMTP.UserName;
            SPUpdate.Parameters.Add("@Password", DbType.String).Value = servidorSMTP.Password;
            SPUpdate.Parameters.Add("@AuthMethod", DbType.String).Value = servidorSMTP.AuthMethod;
            SPUpdate.Parameters.Add("@LoginDomain", DbType.String).Value = servidorSMTP.LoginDomain;
            SPUpdate.Parameters.Add("@SSL", DbType.Boolean).Value = servidorSMTP.SSL;
            SPUpdate.Parameters.Add("@CloseConnection", DbType.Boolean).Value = servidorSMTP.CloseConnection;
            return base.Update(servidorSMTP);
        }


        #endregion

        /// <summary>
        /// Adds no rules of its own and returns whatever base validation returns.
        /// </summary>
        protected override bool ValidateInfo(ServidorSMTPInfo servidorSMTP)
        {
            return base.ValidateInfo(servidorSMTP); 
        }

        public override ServidorSMTPInfo Create()
        {
            return new ServidorSMTPInfo();
        }

    }
}
