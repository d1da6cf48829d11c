/*
 * Maintains Gamas records in the Distribution schema and their product membership. LoadList and
 * LoadProductosList read a branch's list and a gama's products. AddMembers and RemoveMember insert
 * and delete rows in the gama-to-product relation through stored procedures. The catalog overrides
 * carry the Nombre and IdCuenta fields, and failures in the list and membership methods surface as
 * BusinessException.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Reports;

namespace Miratix.Business.Distribucion
{
	public class GamaService : CatalogService<GamaInfo>
	{
        #region Funciones Públicas

        /// <summary>
        /// Sends the session user's identity along with the branch, so the session must have a
        /// user.
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            DataTable dt = new DataTable();

            // Cargar la lista de las gamas de articulos
            try
            {
                FunctionSQL fxGamas = new FunctionSQL("Distribution", "fxGamasCBO", this.Connection, this.Transaction);
                fxGamas.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = idSucursal;
                fxGamas.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = this.Session.User.Identity;

                dt = fxGamas.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista Gamas de articulos.", ex);
            }
            return dt;
        }

        /// <summary>
        /// Fills a new table with the products of one gama.
        /// </summary>
        public DataTable LoadProductosList(int idGama)
        {
            DataTable dt = new DataTable();

            // Cargar los productos del objeto
            try
            {
                // Built without this.Transaction, unlike the other commands here, so this query is
                // not given the service's transaction.
                FunctionSQL fxProductos = new FunctionSQL("Distribution", "fxGamaProductos", this.Connection);
				fxProductos.Parameters.Add("@IdGama", System.Data.DbType.Int32).Value = idGama;

				fxProductos.Fill(dt);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener datos de Productos/Gama.", ex);
            }
            return dt;
        }

		/// <summary>
		/// Links one product to a gama through GamaProductosINS; no check for an existing pair is
		/// made here.
		/// </summary>
		public void AddMembers(int idGama, int idProducto)
		{
			try
			{
				//Guardar el miembro de la gama
				StoredProcedure spInsert = new StoredProcedure("Distribution", "GamaProductosINS", this.Connection, this.Transaction);
				spInsert.Parameters.Add("@IdGama", System.Data.DbType.Int32).Value = idGama;
				spInsert.Parameters.Add("@IdProducto", System.Data.DbType.Int32).Value = idProducto;

				spInsert.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al agregar el producto a la gama.", ex);
			}
		}

		/// <summary>
		/// Removes one product's link through GamaProductosDEL; no check is made here that the pair
		/// exists.
		/// </summary>
		public void RemoveMember(int idGama, int idProducto)
		{
			StoredProcedure spDelete;

			try
			{
				//Eliminar el miembro de la tabla de relación
				spDelete = new StoredProcedure("Distribution", "GamaProductosDEL", this.Connection, this.Transaction);
				spDelete.Parameters.Add("@IdGama", System.Data.DbType.Int32).Value = idGama;
				spDelete.Parameters.Add("@IdProducto", System.Data.DbType.Int32).Value = idProducto;

				spDelete.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al eliminar el producto del gama.", ex);
			}
		}

        #endregion
        #region Constructores

        /// <summary>
        /// Binds the base catalog to Distribution/Gamas and stores the connection and transaction
        /// used by the commands above.
        /// </summary>
        public GamaService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Distribution", "Gamas", sessionID)
        {
            // Configurar conexión y transacción
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public GamaService(Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public GamaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal GamaService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Miembros de CatalogService<GamaInfo>

        /// <summary>
        /// Nombre and IdCuenta are read from ItemInfo after the base load; the IdCuenta cast throws
        /// if the column is null.
        /// </summary>
        public override void GetDetail(int idGama, GamaInfo gama, bool checkStatus)
        {
            // Cargar los campos base
            base.GetDetail(idGama, gama, checkStatus);
 
            // Configurar las propiedades del objeto a partir de la información extendida
            gama.Nombre = ItemInfo["Nombre"].ToString();
            gama.IdCuenta = (int)ItemInfo["IdCuenta"];           
        }

        /// <summary>
        /// Nombre and IdCuenta must be on SPUpdate before base.Update, the same fields GetDetail
        /// reads back.
        /// </summary>
        public override GamaInfo Update(GamaInfo gama)
        {
            // Configurar parámetros para actualizar la información extendida
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = gama.Nombre;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = gama.IdCuenta;
            
            // Actualizar el registro base
            return base.Update(gama);
        }

        protected override bool ValidateInfo(GamaInfo gama)
        {
            // Validar la información base
            return base.ValidateInfo(gama);
        }

        /// <summary>
        /// The new GamaInfo receives this service's session ID.
        /// </summary>
        public override GamaInfo Create()
        {
            return new GamaInfo(this.Session.SessionID);
        }

        #endregion
    }
}
