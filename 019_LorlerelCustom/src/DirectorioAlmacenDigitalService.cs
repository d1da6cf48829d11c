/*
 * Catalog service for the records that link each company to a digital store. GetDirectorio finds a
 * company's directory id through a SQL function and then loads the record with GetDetail, which
 * runs the base lookup and copies the five extra columns from ItemInfo. Update adds the same five
 * columns as parameters before handing over to the base update.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Lorlerel.Custom
{
    public class DirectorioAlmacenDigitalService : CatalogService<DirectorioAlmacenDigitalInfo>
    {
        public DirectorioAlmacenDigitalInfo GetDirectorio(int idEmpresa)
        {
            try
            {
                // The function runs on this service's connection and transaction, so when a
                // transaction is given, the read happens inside it.
                FunctionSQL fnDirectorio = new FunctionSQL("Lorlerel", "fxEmpresasDirectoriosID", this.Connection, this.Transaction);
                fnDirectorio.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                // The scalar is cast straight to int. A null or non-integer result fails here and
                // is wrapped by the general catch.
                int idDirectorio = (int)fnDirectorio.GetScalar();

                // 0 means that no directory is assigned to the company.
                if (idDirectorio == 0)
                {
                    throw new BusinessException("No se encuentra asignado un almacén digitla a la empresa");
                }

                DirectorioAlmacenDigitalInfo directorioAlmacenDigitalInfo = this.Create();
                this.GetDetail(idDirectorio, directorioAlmacenDigitalInfo, true);

                return directorioAlmacenDigitalInfo;
            }
            catch (BusinessException ex)
            {
                // BusinessExceptions, such as the one above, pass through without the generic
                // message added below.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el directorio del almacén digitla de la empresa", ex);
            }
        }
        #region "Constructors"
        /// <summary>
        /// Passes 'Lorlerel' and 'DirectorioAlmacenDigital' to the base catalog service, then keeps
        /// the given connection and transaction for this service's queries.
        /// </summary>
        public DirectorioAlmacenDigitalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Lorlerel", "DirectorioAlmacenDigital", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public DirectorioAlmacenDigitalService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public DirectorioAlmacenDigitalService(Guid sessionID) : this(sessionID, null) { }
        /// <summary>
        /// Instance with no session and no connection, used by DirectorioAlmacenDigitalFacade.
        /// </summary>
        internal DirectorioAlmacenDigitalService() : this(Guid.Empty) { }
        #endregion
        public override void GetDetail(int idDirectorioAlmacenDigital, DirectorioAlmacenDigitalInfo directorioAlmacenDigital, bool checkStatus)
        {
            // Runs the base lookup first; the five fields are then copied from ItemInfo as text.
            base.GetDetail(idDirectorioAlmacenDigital, directorioAlmacenDigital, checkStatus);

            directorioAlmacenDigital.Nombre = this.ItemInfo["Nombre"].ToString();
            directorioAlmacenDigital.URL = this.ItemInfo["URL"].ToString();
            directorioAlmacenDigital.Usuario = this.ItemInfo["Usuario"].ToString();
            directorioAlmacenDigital.Contrasena = this.ItemInfo["Contrasena"].ToString();
            directorioAlmacenDigital.GuidEmpresa = this.ItemInfo["GuidEmpresa"].ToString();
        }
        public override DirectorioAlmacenDigitalInfo Update(DirectorioAlmacenDigitalInfo directorioAlmacenDigital)
        {
            // All five columns are added to SPUpdate before the call is handed to base.Update.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = directorioAlmacenDigital.Nombre;
            this.SPUpdate.Parameters.Add("@URL", DbType.String).Value = directorioAlmacenDigital.URL;
            this.SPUpdate.Parameters.Add("@Usuario", DbType.String).Value = directorioAlmacenDigital.Usuario;
            this.SPUpdate.Parameters.Add("@Contrasena", DbType.String).Value = directorioAlmacenDigital.Contrasena;
            this.SPUpdate.Parameters.Add("@GuidEmpresa", DbType.String).Value = directorioAlmacenDigital.GuidEmpresa;


            return base.Update(directorioAlmacenDigital);
        }
        protected override bool ValidateInfo(DirectorioAlmacenDigitalInfo directorioAlmacenDigital)
        {
            return base.ValidateInfo(directorioAlmacenDigital);
        }
        public override DirectorioAlmacenDigitalInfo Create()
        {
            return new DirectorioAlmacenDigitalInfo();
        }
    }
}
