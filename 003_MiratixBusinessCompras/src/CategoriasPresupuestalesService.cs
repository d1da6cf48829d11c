/*
 * Maintains budget category records in the Purchasing schema, along with the articles and services
 * linked to each one. GetDetail starts from the inherited catalog load, copies the category
 * columns out of ItemInfo, and attaches the linked articles and services read through two SQL
 * functions. Update writes the category's own columns through the inherited update, inserts or
 * removes link rows according to each list item's State, and then reloads the result through
 * GetDetail. The reads and the link writes in this class use the Connection and Transaction that
 * the constructors store.
 */
using System;
using System.Linq;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;


namespace Miratix.Business.Compras
{
    /// <summary>
    /// Catalog service for schema "Purchasing" and catalog name "CategoriasPresupuestales", both
    /// handed to the base constructor.
    /// </summary>
    public class CategoriasPresupuestalesService : CatalogService<CategoriasPresupuestalesInfo>
    {
        /// <summary>
        /// Stores the caller's connection and transaction so the base operations and every
        /// procedure or function built here run on them; either may be null when a shorter overload
        /// is used.
        /// </summary>
        public CategoriasPresupuestalesService(System.Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Purchasing", "CategoriasPresupuestales", sessionID)
		{
            base.Connection = connection; base.Transaction = transaction;
		}

        /// <summary>
        /// The two-argument form passes a null transaction, the one-argument form also passes a
        /// null connection, and the internal parameterless form uses Guid.Empty as the session id.
        /// </summary>
        public CategoriasPresupuestalesService(System.Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public CategoriasPresupuestalesService(System.Guid sessionID) : this(sessionID, null) { }
        internal CategoriasPresupuestalesService() : this(System.Guid.Empty) { }



        public override void GetDetail(int idCategoriasPresupuestales, CategoriasPresupuestalesInfo categoriasPresupuestales, bool checkStatus)
        {
            // Runs the base detail load first; the fields below are then copied out of ItemInfo.
            base.GetDetail(idCategoriasPresupuestales, categoriasPresupuestales, checkStatus);

            categoriasPresupuestales.Nombre = ItemInfo["Nombre"].ToString();
            // The (Int32) cast unboxes the column value, so a null IdCuenta raises
            // InvalidCastException.
            categoriasPresupuestales.IdCuenta = (Int32)ItemInfo["IdCuenta"];

            // Linked rows are read by the category id and converted with ToList, replacing any
            // lists the object held before.
            categoriasPresupuestales.Articulos = SearchArticulosCategoriaPresupuestal(idCategoriasPresupuestales, categoriasPresupuestales.IdBranch).ToList<Articulo>();
            categoriasPresupuestales.Servicios = SearchServiciosCategoriaPresupuestal(idCategoriasPresupuestales, categoriasPresupuestales.IdBranch).ToList<Servicio>();
        }


        /// <summary>
        /// Overridden to persist the article and service links as well as the category columns.
        /// </summary>
        public override CategoriasPresupuestalesInfo Update(CategoriasPresupuestalesInfo categoriasPresupuestales)
        {
            // These parameters are put on SPUpdate before base.Update runs, so they are present
            // when it executes.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = categoriasPresupuestales.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = categoriasPresupuestales.IdCuenta;

            CategoriasPresupuestalesInfo categoria = new CategoriasPresupuestalesInfo();
            // The object returned by base.Update supplies Identity and UserUpdate for all the link
            // writes below.
            categoria = base.Update(categoriasPresupuestales);
            // Only items whose State is exactly "ADDED" get a link row, and the match is
            // case-sensitive. For example, three articles in states ADDED, DELETED and any other
            // value produce one UPD call, one DEL call and nothing for the third. Additions run
            // before deletions, articles before services.
            categoriasPresupuestales.Articulos.FindAll(i => i.State == "ADDED").ForEach(i => { this.UpdateArticulo(i, categoria.Identity, categoria.UserUpdate); });
            categoriasPresupuestales.Servicios.FindAll(i => i.State == "ADDED").ForEach(i => { this.UpdateServicio(i, categoria.Identity, categoria.UserUpdate); });

            // The lists iterated are the caller's, not the returned object's; deletions pass no
            // user id.
            categoriasPresupuestales.Articulos.FindAll(i => i.State == "DELETED").ForEach(i => { this.DeleteArticulo(i, categoria.Identity); });
            categoriasPresupuestales.Servicios.FindAll(i => i.State == "DELETED").ForEach(i => { this.DeleteServicio(i, categoria.Identity); });
            // Reloads from the database with checkStatus false, so the returned object shows the
            // stored columns and links rather than the caller's edited lists.
            GetDetail(categoria.Identity, categoria, false);

            return categoria;
        }

        /// <summary>
        /// Adds no rule of its own; only base validation applies.
        /// </summary>
        protected override bool ValidateInfo(CategoriasPresupuestalesInfo categoriasPresupuestales)
        {
            return base.ValidateInfo(categoriasPresupuestales);
        }

        public override CategoriasPresupuestalesInfo Create()
        {
            return new CategoriasPresupuestalesInfo();
        }

        /// <summary>
        /// Returns the articles linked to a category as a DataTable from
        /// fxArticulosByCategoriaPresupuestal, run on the service's connection and transaction.
        /// </summary>
        public DataTable SearchArticulosCategoriaPresupuestal(Int32 idCategoriaPresupuestal, Int32 idBranch)
        {
            DataTable dtResult = new DataTable();

            try
            {
                FunctionSQL functionSQL = new FunctionSQL("Purchasing", "fxArticulosByCategoriaPresupuestal", Connection, Transaction);
                functionSQL.Parameters.Add("@idCategoriaPresupuestal", DbType.Int32).Value = idCategoriaPresupuestal;
                dtResult = functionSQL.GetTable();
            }
            catch (Exception exception)
            {
                // Any failure is rethrown as a plain Exception with the original as
                // InnerException, so callers get an exception rather than the empty table created
                // at the start.
                throw new Exception("Error al buscar los articulos de la categoria presupuestal", exception);
            }

            return dtResult;
        }
        /// <summary>
        /// Same pattern as the article search, reading fxServiciosByCategoriaPresupuestal instead.
        /// </summary>
        public DataTable SearchServiciosCategoriaPresupuestal(Int32 idCategoriaPresupuestal, Int32 idBranch)
        {
            DataTable dtResult = new DataTable();

            try
            {
                FunctionSQL functionSQL = new FunctionSQL("Purchasing", "fxServiciosByCategoriaPresupuestal", Connection, Transaction);
                functionSQL.Parameters.Add("@idCategoriaPresupuestal", DbType.Int32).Value = idCategoriaPresupuestal;
                dtResult = functionSQL.GetTable();
            }
            catch (Exception exception)
            {
                throw new Exception("Error al buscar los articulos de la categoria presupuestal", exception);
            }

            return dtResult;
        }

        /// <summary>
        /// Writes one article link through CategoriasPresupuestalesArticulosUPD, recording
        /// idUsuario as UserUpdate. A new procedure object is built for each call, and errors from
        /// Execute propagate unwrapped.
        /// </summary>
        public void UpdateArticulo(Articulo articulo, Int32 idCategoriaPresupuestal, Int32 idUsuario)
        {
            StoredProcedure SPCategoriaPresupuestal = new StoredProcedure("Purchasing", "CategoriasPresupuestalesArticulosUPD", this.Connection, this.Transaction);

            SPCategoriaPresupuestal.Parameters.Add("@IdCategoriaPresupuestal", DbType.Int32).Value = idCategoriaPresupuestal;
            SPCategoriaPresupuestal.Parameters.Add("@IdArticulo", DbType.Int32).Value = articulo.ID;
            SPCategoriaPresupuestal.Parameters.Add("@UserUpdate", DbType.Int32).Value = idUsuario;

            SPCategoriaPresupuestal.Execute();
        }

        /// <summary>
        /// Service counterpart of UpdateArticulo, calling CategoriasPresupuestalesServiciosUPD with
        /// the service's ID.
        /// </summary>
        public void UpdateServicio(Servicio servicio, Int32 idCategoriaPresupuestal, Int32 idUsuario)
        {
            StoredProcedure SPCategoriaPresupuestal = new StoredProcedure("Purchasing", "CategoriasPresupuestalesServiciosUPD", this.Connection, this.Transaction);

            SPCategoriaPresupuestal.Parameters.Add("@IdCategoriaPresupuestal", DbType.Int32).Value = idCategoriaPresupuestal;
            SPCategoriaPresupuestal.Parameters.Add("@IdServicio", DbType.Int32).Value = servicio.ID;
            SPCategoriaPresupuestal.Parameters.Add("@UserUpdate", DbType.Int32).Value = idUsuario;

            SPCategoriaPresupuestal.Execute();
        }

        /// <summary>
        /// Removes one article link by category id and article ID; no user is recorded.
        /// </summary>
        public void DeleteArticulo(Articulo articulo, Int32 idCategoriaPresupuestal)
        {
            StoredProcedure SPCategoriaPresupuestal = new StoredProcedure("Purchasing", "CategoriasPresupuestalesArticulosDEL", this.Connection, this.Transaction);

            SPCategoriaPresupuestal.Parameters.Add("@IdCategoriaPresupuestal", DbType.Int32).Value = idCategoriaPresupuestal;
            SPCategoriaPresupuestal.Parameters.Add("@IdArticulo", DbType.Int32).Value = articulo.ID;

            SPCategoriaPresupuestal.Execute();
        }
        /// <summary>
        /// Removes one service link through CategoriasPresupuestalesServiciosDEL.
        /// </summary>
        public void DeleteServicio(Servicio servicio, Int32 idCategoriaPresupuestal)
        {
            StoredProcedure SPCategoriaPresupuestal = new StoredProcedure("Purchasing", "CategoriasPresupuestalesServiciosDEL", this.Connection, this.Transaction);

            SPCategoriaPresupuestal.Parameters.Add("@IdCategoriaPresupuestal", DbType.Int32).Value = idCategoriaPresupuestal;
            SPCategoriaPresupuestal.Parameters.Add("@IdServicio", DbType.Int32).Value = servicio.ID;

            SPCategoriaPresupuestal.Execute();
        }

    }
}
