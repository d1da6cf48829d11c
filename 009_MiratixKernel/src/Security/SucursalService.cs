using Miratix.Kernel.Business;
using System;
using System.Data;
using System.Collections.Generic;
using Miratix.Kernel.Common;
using Miratix.Data;
using Miratix.Kernel.Security;
using Miratix.Kernel.General;

namespace Miratix.Kernel.Security
{


    /// <summary>
    /// Implmenta funciones comunes para las sucursales.
    /// Esta clase forma parte de la capa de negocios.
    /// </summary>
    public class SucursalService : CatalogService<SucursalInfo>
    {
        #region Métodos

        ///<summary>
        ///Carga la lista de sucursales de una empresa dada.
        ///</summary>
        ///<returns>Una tabla con la información de la lista de sucursales.</returns>
        public DataTable LoadList(int idEmpresa)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("dbo", "fxSucursalesEmpresa", Connection, Transaction);
                // Results are sorted by Nombre before they are returned.
                function.SortExpression = "Nombre";
                function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                DataTable tabla = function.GetTable(); ;
                return tabla;
            }

            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de sucursales.", ex);
            }
        }


        /// <summary>
        /// Lists only the branches of the company that the given user belongs to, mapped to
        /// SucursalItem.
        /// </summary>
        public List<SucursalItem> LoadList(int idEmpresa,int idUsuario)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("dbo", "fxSucursalesByUser", Connection, Transaction);
                function.SortExpression = "Nombre";
                function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                DataTable tabla = function.GetTable(); ;
                List<SucursalItem> lista = tabla.ToList<SucursalItem>();
                return lista;
            }

            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de sucursales.", ex);
            }
        }

        
        

		/// <summary>
		/// Devuelve la lista de usuarios de una sucursal.
		/// </summary>
		/// <param name="idSucursal">El id. de la sucursal</param>
		/// <remarks>
		/// Este método depende de la implmentación de la función "dbo.fxSucursalUsuarios".
		/// </remarks>
        public List<UsuarioItem> LoadUsers(int idSucursal)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("dbo", "fxSucursalUsuarios", Connection, Transaction);
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                DataTable tabla = function.GetTable();
                return tabla.ToList<UsuarioItem>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de usuarios.", ex);
            }
        }


		/// <summary>
		/// Agrega un usuario a la sucursal
		/// </summary>
		/// <param name="idSucursal">El id. de la sucursal</param>
		/// <param name="idUsuario">El id. del usuario</param>
        public void AddUser(int idSucursal, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("dbo", "SucursalUsuarioINS", Connection, Transaction);
                sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar el usuario a la sucursal.", ex);
            }
        }



		/// <summary>
		/// Elimina un usuario de una sucursal determinada
		/// </summary>
		/// <param name="idSucursal">El id. de la sucursal</param>
		/// <param name="idUsuario">El id. del usuario</param>
		public void RemoveUser(int idSucursal, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("dbo", "SucursalUsuarioDEL", Connection, Transaction);
                sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar eliminar el usuario de la sucursal.", ex);

            }
        }

        /// <summary>
        /// Builds the one-row header schema used by both GetReportParameters overloads; the column
        /// names are what the report fields bind to.
        /// </summary>
        private DataTable CreateReportParametersTable()
        {
            DataTable tabla = new DataTable();

            tabla.Columns.Add("Empresa", typeof(string));
            tabla.Columns.Add("Sucursal", typeof(string));
            tabla.Columns.Add("Usuario", typeof(string));
            tabla.Columns.Add("Logo", typeof(byte[]));
            tabla.Columns.Add("LogoUrl", typeof(string));
            return tabla;
        }
        public DataTable GetReportParameters(int idSucursal)
        {
            try
            {
                DataTable tabla = CreateReportParametersTable();

                // A second service sharing this connection and transaction is used to read the
                // branch from cache, so the read runs in the same transaction.
                SucursalService sucursalService = new SucursalService(this.SessionID, this.Connection, this.Transaction);
                SucursalInfo sucursal = sucursalService.GetDetailFromCache(idSucursal);
                EmpresaService empresaService = new EmpresaService(this.SessionID, this.Connection, this.Transaction);
                // The company is taken from the branch's IdCompany, so the header always matches
                // the branch's own company.
                EmpresaInfo empresa = empresaService.GetDetailFromCache(sucursal.IdCompany);
                DataRow registro = tabla.NewRow();
                registro["Empresa"] = empresa.NombreLargo;
                registro["Sucursal"] = sucursal.NombreLargo;
                registro["Usuario"] = this.Session.User.Code;
                // A company with no logo object throws here, and the error is reported as a
                // parameter-loading failure.
                registro["LogoUrl"] = empresa.Logo.FileUri;

                FileService fileService = new FileService(SessionID, Connection, Transaction);
                // Both the logo's URL and its bytes are stored, so a report can use either one.
                registro["Logo"] =fileService.GetContent(empresa.Logo.ID);
                tabla.Rows.Add(registro);
                return tabla;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los parámetros de sistema para informes.", ex);
            }
        }

        /// <summary>
        /// Same single-row header as the id overload, built from objects the caller has already
        /// loaded, without any cache lookups.
        /// </summary>
        public DataTable GetReportParameters(EmpresaInfo empresa, SucursalInfo sucursal)
        {
            DataTable tabla = CreateReportParametersTable();
            try
            {
                DataRow registro = tabla.NewRow();
                registro["Empresa"] = empresa.NombreLargo;
                registro["Sucursal"] = sucursal.NombreLargo;
                registro["Usuario"] = this.Session.User.Code;
                registro["LogoUrl"] = empresa.Logo.FileUri;
                
                FileService fileService = new FileService(SessionID, Connection, Transaction);
                registro["Logo"] = fileService.GetContent(empresa.Logo.ID);
                tabla.Rows.Add(registro);
                return tabla;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los parámetros de sistema para informes.", ex);
            }
        }

        /// <summary>
        /// Obtiene la lista simple de sucursales.
        /// </summary>
        public List<SucursalItem> LoadCBO()
        {
            try
            {
                FunctionSQL function = new FunctionSQL("dbo", "fxSucursalesCBO", Connection, Transaction);
                DataTable tabla = function.GetTable();
                return tabla.ToList<SucursalItem>() ;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de sucursales", ex);
            }
        }
        #endregion

        #region Constructores

        internal SucursalService() : this(Guid.Empty) { }

        public SucursalService(Guid sessionID) : this(sessionID, null) { }

        public SucursalService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Binds the catalogue to the dbo.Sucursales table, using the given connection and
        /// transaction as they are.
        /// </summary>
        public SucursalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("dbo", "Sucursales", sessionID) 
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        #endregion

        #region Métodos sobreescribibles (de CatalogService)


		/// <summary>
		/// Carga el detalle de una sucursal.
		/// </summary>
		/// <param name="idSucursal">EL id. de la sucursal a la que se le cargará el detalle.</param>
		/// <param name="sucursal">El objeto de la clase <see cref="SucursalInfo"/> al que se le cargará la información.</param>
		public override void GetDetail(int idSucursal, SucursalInfo sucursal,bool checkStatus)
        {
            EmpresaService empresaService = new EmpresaService(this.SessionID, this.Connection, this.Transaction);
            // The base call fills ItemInfo and the company id, which the lines below and the
            // company load rely on.
            base.GetDetail(idSucursal, sucursal,checkStatus);
            sucursal.Nombre = ItemInfo["Nombre"].ToString();
            // NombreLargo is filled from the Nombre column, so the short and long names are always
            // equal after loading.
            sucursal.NombreLargo = ItemInfo["Nombre"].ToString();
            sucursal.Telefono1 = ItemInfo["Tel1"].ToString();
            sucursal.Telefono2 = ItemInfo["Tel2"].ToString();
            sucursal.Fax = ItemInfo["Fax"].ToString();
            sucursal.PaginaWeb = ItemInfo["PagWeb"].ToString();
            sucursal.Correo = ItemInfo["Correo"].ToString();
            sucursal.Domicilio.Calle = ItemInfo["Calle"].ToString();
            sucursal.Domicilio.Colonia = ItemInfo["Colonia"].ToString();
            sucursal.Domicilio.CodigoPostal = ItemInfo["CP"].ToString();
            sucursal.Domicilio.NumeroExterior = ItemInfo["NumExt"].ToString();
            sucursal.Domicilio.NumeroInterior = ItemInfo["NumInt"].ToString();
            // The cast throws if IdPoblacion is DBNull.
            sucursal.Domicilio.IdPoblacion = (int)ItemInfo["IdPoblacion"];

            PoblacionService poblacionService = new PoblacionService(this.SessionID, this.Connection, this.Transaction);
            // Zero or less means no town is set; Poblacion is then left as it was, and no lookup
            // is made.
            if (sucursal.Domicilio.IdPoblacion >0)
                sucursal.Domicilio.Poblacion = poblacionService.GetDetailFromCache(sucursal.Domicilio.IdPoblacion);
            // The company is reloaded in full into sucursal.Empresa with checkStatus false,
            // whatever value was passed in.
            empresaService.GetDetail(sucursal.IdCompany, sucursal.Empresa,false);
        }


		/// <summary>
		/// Actualizar la información de una sucursal.
		/// </summary>
		/// <param name="sucursal">El objeto de la clase <see cref="SucursalInfo"/> que contiene la información de la sucursal a la que se le actualizara la información.</param>
		/// <returns>Regresa un objeto de la clase <see cref="SucursalInfo"/> que contiene la información de la nueva sucursal.</returns>
		public override SucursalInfo Update(SucursalInfo sucursal)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = sucursal.Nombre;
            // NombreLargo is saved from Nombre, consistent with GetDetail.
            SPUpdate.Parameters.Add("@NombreLargo", DbType.String).Value = sucursal.Nombre;
            SPUpdate.Parameters.Add("@Tel1", DbType.String).Value = sucursal.Telefono1;
            SPUpdate.Parameters.Add("@Tel2", DbType.String).Value = sucursal.Telefono2;
            SPUpdate.Parameters.Add("@Fax", DbType.String).Value = sucursal.Fax;
            SPUpdate.Parameters.Add("@PagWeb", DbType.String).Value = sucursal.PaginaWeb;
            SPUpdate.Parameters.Add("@Correo", DbType.String).Value = sucursal.Correo;
            SPUpdate.Parameters.Add("@Calle", DbType.String).Value = sucursal.Domicilio.Calle;
            SPUpdate.Parameters.Add("@Colonia", DbType.String).Value = sucursal.Domicilio.Colonia;
            SPUpdate.Parameters.Add("@CP", DbType.String).Value = sucursal.Domicilio.CodigoPostal;
            SPUpdate.Parameters.Add("@NumExt", DbType.String).Value = sucursal.Domicilio.NumeroExterior;
            SPUpdate.Parameters.Add("@NumInt", DbType.String).Value = sucursal.Domicilio.NumeroInterior;
            SPUpdate.Parameters.Add("@IdPoblacion", DbType.String).Value = sucursal.Domicilio.IdPoblacion;
            return base.Update(sucursal);
        }

		/// <summary>
		/// Valida la información proporcionada para una sucursal
		/// </summary>
		/// <param name="info">La información a validar</param>
		/// <returns>True si la información es correcta, false en caso contrario</returns>
		protected override bool ValidateInfo(SucursalInfo info)
        {
            // Only an exact empty string is rejected; a null or whitespace-only name passes this
            // check.
            if (info.Nombre == String.Empty)
            {
                throw new BusinessException("El nombre de la sucursal es un campo requerido");
            }
            return base.ValidateInfo(info);
        }


		/// <summary>
		/// Crea una nueva sucursal
		/// </summary>
		/// <returns>Una instancia de la clase <see cref="SucursalInfo"/></returns>
		public override SucursalInfo Create()
        {
            return new SucursalInfo();
        }
        #endregion
    }
}
