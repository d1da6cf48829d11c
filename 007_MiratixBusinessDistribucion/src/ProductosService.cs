/*
 * Manages distribution products, each backed by a sales article (Ventas.ArticuloInfo) that in turn
 * carries a stock article. Loading fills the product first, then its article through
 * Ventas.ArticuloService. Saving copies values down that chain, forces unit IDs to 1 for
 * series-managed stock, and saves the article before the product so the product can refer to the
 * article's identity. It also checks whether a stock article is already tied to a product and
 * lists a product's containers with their cached detail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Business.Ventas;
using Miratix.Business.Inventario;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Reports;

namespace Miratix.Business.Distribucion
{
	public class ProductosService : CatalogService<ProductosInfo>
	{
        #region Funciones Públicas

        /// <summary>
        /// Returns the scalar of fxProductoAsignadoCheck as a bool, where true means the stock
        /// article is already assigned. Convert.ToBoolean turns a null result into false; a DBNull
        /// or non-convertible result throws and is wrapped.
        /// </summary>
        public bool ArticuloAsignadoCheck(int IdArticuloStock)
        {
            bool existe = false;

            try
            {
                FunctionSQL fxCheckStock = new FunctionSQL("Distribution", "fxProductoAsignadoCheck", this.Connection, this.Transaction);
                fxCheckStock.Parameters.Add("@IdArticuloStock", System.Data.DbType.Int32).Value = IdArticuloStock;

                existe = Convert.ToBoolean(fxCheckStock.GetScalar());

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener si el articulo stock ya fue asignado a un producto.", ex);
            }
            return existe;
        }


        /// <summary>
        /// Maps each row to a ContenedorItem, then fills its Contenedor from ContenedorService's
        /// cache by IdContenedor; an empty table gives an empty list.
        /// </summary>
        public List<ProductosInfo.ContenedorItem> GetContenedores(int idProducto)
        {

            try
            {
                FunctionSQL fxContenedores = new FunctionSQL("Distribution", "fxProductosContenedoresByProducto", this.Connection, this.Transaction);
                fxContenedores.Parameters.Add("@IdProducto", System.Data.DbType.Int32).Value = idProducto;

                DataTable dtContenedores = fxContenedores.GetTable();

                List<ProductosInfo.ContenedorItem> items = DataTableUtils.ToList<ProductosInfo.ContenedorItem>(dtContenedores);

                items.ForEach(item =>
                {
                    // A new ContenedorService is made for each item, each on the shared connection
                    // and transaction.
                    ContenedorService mgr = new ContenedorService(this.SessionID, this.Connection, this.Transaction);
                    item.Contenedor = mgr.GetDetailFromCache(item.IdContenedor);
                });

                return items;
            }
            catch (BusinessException bex)
            {
                // BusinessExceptions, such as those from the container lookups, are passed up
                // without a second wrap; other exceptions are wrapped below.
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los contenedores del producto", ex);
            }
        }

        #endregion

        #region Constructores

        /// <summary>
        /// Binds the base catalog to Distribution/Productos and stores the connection and
        /// transaction shared with the article service.
        /// </summary>
        public ProductosService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Distribution", "Productos", sessionID)
        {
            // Configurar conexión y transacción
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public ProductosService(Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public ProductosService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal ProductosService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Miembros de CatalogService<ProductosInfo>

        /// <summary>
        /// The article service is created before the base load. The nested article is loaded right
        /// after IdArticulo is read, so productos.Articulo must already hold an instance. Each cast
        /// throws if its column is null.
        /// </summary>
        public override void GetDetail(int idProductos, ProductosInfo productos, bool checkStatus)
        {
            Ventas.ArticuloService mgrArticulo = new Ventas.ArticuloService(this.Session.SessionID, this.Connection, this.Transaction);

            // Cargar los campos base
            base.GetDetail(idProductos, productos, checkStatus);
 
            // Configurar las propiedades del objeto a partir de la información extendida
            productos.IdArticulo = (int)ItemInfo["IdArticulo"];
			mgrArticulo.GetDetail(productos.IdArticulo, productos.Articulo, false);

			productos.EspacioUtilizado = (decimal)ItemInfo["EspacioUtilizado"];
			productos.IdUnidadCarga = (int)ItemInfo["IdUnidadCarga"];
			productos.Contenido = (decimal)ItemInfo["Contenido"];
			productos.IdUnidadContenido = (int)ItemInfo["IdUnidadContenido"];
			productos.AplicaCambios = (bool)ItemInfo["AplicaCambios"];
			productos.AplicaIntroduccion = (bool)ItemInfo["AplicaIntroduccion"];
			productos.AplicaBonificacion = (bool)ItemInfo["AplicaBonificacion"];
        }

        public override ProductosInfo Update(ProductosInfo productos)
        {
            // Name and code come from the stock article and are copied to both the article and the
            // product; a null Articulo or ArticuloStock makes this throw.
            productos.Articulo.Nombre = productos.Articulo.ArticuloStock.Nombre;
            productos.Articulo.Code = productos.Articulo.ArticuloStock.Code;
            productos.Code = productos.Articulo.ArticuloStock.Code;
            // Branch and company flow from the product down to both article levels, so all three
            // records share them.
            productos.Articulo.ArticuloStock.IdBranch = productos.IdBranch;
            productos.Articulo.IdBranch = productos.IdBranch;
            productos.Articulo.ArticuloStock.IdCompany = productos.IdCompany;
            productos.Articulo.IdCompany = productos.IdCompany;

            // When the stock article manages series, all four unit IDs are forced to 1, overriding
            // whatever the caller set.
            if (productos.Articulo.ArticuloStock.ManejaSeries)
            {
                productos.IdUnidadCarga = 1;
                productos.IdUnidadContenido = 1;
                productos.Articulo.IdUnidadMedida = 1;
                productos.Articulo.ArticuloStock.IdUnidadMedida = 1;
            }

            Ventas.ArticuloService mgrArticulo = new Ventas.ArticuloService(this.Session.SessionID, this.Connection, this.Transaction);
            // The article is saved first because its returned Identity is what @IdArticulo
            // carries; the extended parameters are then attached to SPUpdate before base.Update.
            Ventas.ArticuloInfo artUpdate = mgrArticulo.Update(productos.Articulo);

            // Configurar parámetros para actualizar la información extendida
            this.SPUpdate.Parameters.Add("@IdArticulo", DbType.Int32).Value = artUpdate.Identity;
			this.SPUpdate.Parameters.Add("@EspacioUtilizado", DbType.Decimal).Value = productos.EspacioUtilizado;
			this.SPUpdate.Parameters.Add("@IdUnidadCarga", DbType.Int32).Value = productos.IdUnidadCarga ;
			this.SPUpdate.Parameters.Add("@Contenido", DbType.Decimal).Value = productos.Contenido ;
			this.SPUpdate.Parameters.Add("@IdUnidadContenido", DbType.Int32).Value = productos.IdUnidadContenido ;
			this.SPUpdate.Parameters.Add("@AplicaCambios", DbType.Boolean).Value = productos.AplicaCambios ;
			this.SPUpdate.Parameters.Add("@AplicaIntroduccion", DbType.Boolean).Value = productos.AplicaIntroduccion ;
			this.SPUpdate.Parameters.Add("@AplicaBonificacion", DbType.Boolean).Value = productos.AplicaBonificacion;

			// Actualizar la información extendida
			return base.Update(productos);
        }

        /// <summary>
        /// Adds no checks beyond the base validation.
        /// </summary>
        protected override bool ValidateInfo(ProductosInfo productos)
        {
            // Validar la información base
            return base.ValidateInfo(productos);
        }

        /// <summary>
        /// Returns a blank product without a session ID.
        /// </summary>
        public override ProductosInfo Create()
        {
            return new ProductosInfo();
        }
        #endregion
    }
}
