/*
 * Maintains cost center records in the Purchasing schema, together with their linked articles and
 * services, their user accesses and their business segment. GetDetail copies the base catalog row
 * and loads both link lists through SQL functions. When IdSegmentoNegocio is zero or more, it also
 * fills the nested segment through SegmentoNegocioService on the same session, connection and
 * transaction. Update saves the cost center's columns through the inherited update, applies ADDED
 * and DELETED link changes, and then reloads the record. The access methods add, remove and list
 * user access rows, and LoadList reads the choices offered to the current user.
 */
using System;
using System.Linq;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;
using Miratix.Business.Contabilidad;


namespace Miratix.Business.Compras
{
    /// <summary>
    /// Catalog service for catalog "CentrosCosto" in schema "Purchasing", as passed to the base in
    /// the constructor.
    /// </summary>
    public class CentroCostoService : CatalogService<CentroCostoInfo>
    {
        /// <summary>
        /// Returns the articles linked to a cost center from fxArticulosByCentroCosto, run on the
        /// service's connection and transaction.
        /// </summary>
        public DataTable GetArtciulosCentroCosto(Int32 idCentroCosto, Int32 idBranch)
        {
            DataTable dtResult = new DataTable();

            try
            {
                FunctionSQL functionSQL = new FunctionSQL("Purchasing", "fxArticulosByCentroCosto", Connection, Transaction);
                functionSQL.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = idCentroCosto;
                dtResult = functionSQL.GetTable();
            }
            catch (Exception exception)
            {
                // The original exception is kept as InnerException, so callers see the cause
                // instead of an empty table.
                throw new Exception("Error al buscar los articulos de la categoria presupuestal", exception);
            }

            return dtResult;
        }
        /// <summary>
        /// Same as the article read, but from fxServiciosByCentroCosto.
        /// </summary>
        public DataTable GetServiciosCentroCosto(Int32 idCentroCosto, Int32 idBranch)
        {
            DataTable dtResult = new DataTable();

            try
            {
                FunctionSQL functionSQL = new FunctionSQL("Purchasing", "fxServiciosByCentroCosto", Connection, Transaction);
                functionSQL.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = idCentroCosto;
                dtResult = functionSQL.GetTable();
            }
            catch (Exception exception)
            {
                throw new Exception("Error al buscar los articulos de la categoria presupuestal", exception);
            }

            return dtResult;
        }

        /// <summary>
        /// Writes one article link through CentroCostoArticulosUPD with idUsuario as UserUpdate;
        /// exceptions from Execute propagate unwrapped.
        /// </summary>
        public void UpdateArticulo(Articulo articulo, Int32 idCentroCosto, Int32 idUsuario)
        {
            StoredProcedure SPCentroCosto = new StoredProcedure("Purchasing", "CentroCostoArticulosUPD", this.Connection, this.Transaction);

            SPCentroCosto.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = idCentroCosto;
            SPCentroCosto.Parameters.Add("@IdArticulo", DbType.Int32).Value = articulo.ID;
            SPCentroCosto.Parameters.Add("@UserUpdate", DbType.Int32).Value = idUsuario;

            SPCentroCosto.Execute();
        }

        /// <summary>
        /// Service counterpart of UpdateArticulo, calling CentroCostoServiciosUPD with the
        /// service's ID.
        /// </summary>
        public void UpdateServicio(Servicio servicio, Int32 idCentroCosto, Int32 idUsuario)
        {
            StoredProcedure SPCategoriaPresupuestal = new StoredProcedure("Purchasing", "CentroCostoServiciosUPD", this.Connection, this.Transaction);

            SPCategoriaPresupuestal.Parameters.Add("@idCentroCosto", DbType.Int32).Value = idCentroCosto;
            SPCategoriaPresupuestal.Parameters.Add("@IdServicio", DbType.Int32).Value = servicio.ID;
            SPCategoriaPresupuestal.Parameters.Add("@UserUpdate", DbType.Int32).Value = idUsuario;
            
            SPCategoriaPresupuestal.Execute();
        }

        /// <summary>
        /// Removes one article link through CentroCostoArticulosDEL; no user id is sent.
        /// </summary>
        public void DeleteArticulo(Articulo articulo, Int32 idCentroCosto)
        {
            StoredProcedure SPCategoriaPresupuestal = new StoredProcedure("Purchasing", "CentroCostoArticulosDEL", this.Connection, this.Transaction);

            SPCategoriaPresupuestal.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = idCentroCosto;
            SPCategoriaPresupuestal.Parameters.Add("@IdArticulo", DbType.Int32).Value = articulo.ID;

            SPCategoriaPresupuestal.Execute();
        }
        /// <summary>
        /// Removes one service link through CentroCostoServiciosDEL.
        /// </summary>
        public void DeleteServicio(Servicio servicio, Int32 idCentroCosto)
        {
            StoredProcedure SPCategoriaPresupuestal = new StoredProcedure("Purchasing", "CentroCostoServiciosDEL", this.Connection, this.Transaction);

            SPCategoriaPresupuestal.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = idCentroCosto;
            SPCategoriaPresupuestal.Parameters.Add("@IdServicio", DbType.Int32).Value = servicio.ID;

            SPCategoriaPresupuestal.Execute();
        }

        public DataTable LoadList(int idSucursal, string type, int id)
        {
            DataTable table = new DataTable();

            try
            {
                FunctionSQL functionSQL = new FunctionSQL("Purchasing", "fxCentrosCostosCBO", Connection);
                functionSQL.Parameters.Add("@IdUsuario", DbType.Int32).Value = base.Session.User.Identity;
                functionSQL.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                functionSQL.Parameters.Add("@type", DbType.String).Value = type;
                functionSQL.Parameters.Add("@id", DbType.Int32).Value = id;
                table = functionSQL.GetTable();
            }
            catch (Exception arg)
            {
                // The caught exception is appended to the message as text, not kept as
                // InnerException.
                throw new BusinessException("Error al cargar la lista de centros de compras" + arg);
            }

            return table;
        }

        /// <summary>
        /// Deletes a user's access to a cost center through CentrosCostoAccesoDEL.
        /// </summary>
        public void RemoverAcceso(Int32 idCentroCosto, Int32 idUsuario)
        {
            try
            {
                StoredProcedure storedProcedure = new StoredProcedure("[Purchasing]", "[CentrosCostoAccesoDEL]", Connection, Transaction);
                storedProcedure.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = idCentroCosto;
                storedProcedure.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                storedProcedure.Execute();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + arg);
            }
        }

        /// <summary>
        /// Grants a user access to a cost center. idUsuario is the user granted, and UserUpdate is
        /// the session user making the change.
        /// </summary>
        public void InsertaAcceso(Int32 idCentroCosto, Int32 idUsuario)
        {

            try
            {
                StoredProcedure storedProcedure = new StoredProcedure("[Purchasing]", "[CentrosCostoAccesosUPD]", Connection, Transaction);
                storedProcedure.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = idCentroCosto;
                storedProcedure.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                storedProcedure.Parameters.Add("@UserUpdate", DbType.Int32).Value = base.Session.User.Identity;
                storedProcedure.Execute();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + arg);
            }
        }

        public DataTable LoadCentralAccesos(int idCentral)
        {
            DataTable table = new DataTable();

            try
            {
                FunctionSQL functionSQL = new FunctionSQL("[Purchasing]", "[fxCentrosCostoAccesosLST]", Connection);
                functionSQL.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = idCentral;
                table = functionSQL.GetTable();
            }
            catch (Exception arg)
            {
                throw new BusinessException("Error al cargar la informacion" + arg);
            }

            return table;
        }

        /// <summary>
        /// Passes "Purchasing" and "CentrosCosto" to the base and keeps the caller's connection and
        /// transaction. The shorter overloads below set these to null, and the internal one pairs
        /// them with Guid.Empty.
        /// </summary>
        public CentroCostoService(System.Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Purchasing", "CentrosCosto", sessionID)
		{
            base.Connection = connection; base.Transaction = transaction;
		}

        public CentroCostoService(System.Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public CentroCostoService(System.Guid sessionID) : this(sessionID, null) { }
        internal CentroCostoService() : this(System.Guid.Empty) { }



        /// <summary>
        /// Fills a cost center: base row first, then the columns from ItemInfo, both link lists
        /// and, when applicable, the nested segment.
        /// </summary>
        public override void GetDetail(int idCentroCosto, CentroCostoInfo centroCosto, bool checkStatus)
        {
            base.GetDetail(idCentroCosto, centroCosto, checkStatus);

            centroCosto.Nombre = ItemInfo["Nombre"].ToString();
            // The (Int32) cast throws InvalidCastException if IdSegmentoNegocio is null in the
            // row.
            centroCosto.IdSegmentoNegocio = (Int32)ItemInfo["IdSegmentoNegocio"];

            // Both lists are replaced by fresh reads keyed by the cost center id.
            centroCosto.Articulos = GetArtciulosCentroCosto(idCentroCosto, centroCosto.IdBranch).ToList<Articulo>();
            centroCosto.Servicios = GetServiciosCentroCosto(idCentroCosto, centroCosto.IdBranch).ToList<Servicio>();

            // Only a negative segment id skips the nested load; 0 still triggers it. For example,
            // -1 leaves SegmentoNegocio as it was, while 0 or 5 calls GetDetail on the segment
            // service.
            if (centroCosto.IdSegmentoNegocio >= 0)
            {
                // The segment service shares the session, connection and transaction, so its read
                // runs in the same transaction; the nested load uses checkStatus false.
                SegmentoNegocioService StatusNegocioService = new SegmentoNegocioService(SessionID, Connection, Transaction);
                StatusNegocioService.GetDetail(centroCosto.IdSegmentoNegocio, centroCosto.SegmentoNegocio, false);
            }            
        }


        /// <summary>
        /// Persists the cost center columns and its link changes, then returns the reloaded record.
        /// </summary>
        public override CentroCostoInfo Update(CentroCostoInfo centroCosto)
        {
            // Added to SPUpdate before base.Update, so they are present when it executes.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = centroCosto.Nombre;
            SPUpdate.Parameters.Add("@IdSegmentoNegocio", DbType.Int32).Value = centroCosto.IdSegmentoNegocio;
            
            CentroCostoInfo centro = new CentroCostoInfo();
            // The result of base.Update supplies Identity and UserUpdate for every link write.
            centro = base.Update(centroCosto);
            // Items with State "ADDED" get link rows first, and "DELETED" ones are removed
            // afterwards. Any other State is left untouched, and the lists read are the caller's,
            // not the returned object's.
            centroCosto.Articulos.FindAll(i => i.State == "ADDED").ForEach(i => { this.UpdateArticulo(i, centro.Identity, centro.UserUpdate); });
            centroCosto.Servicios.FindAll(i => i.State == "ADDED").ForEach(i => { this.UpdateServicio(i, centro.Identity, centro.UserUpdate); });

            centroCosto.Articulos.FindAll(i => i.State == "DELETED").ForEach(i => { this.DeleteArticulo(i, centro.Identity); });
            centroCosto.Servicios.FindAll(i => i.State == "DELETED").ForEach(i => { this.DeleteServicio(i, centro.Identity); });
            // Reloads with checkStatus false, so the returned object carries the stored columns,
            // links and segment.
            GetDetail(centro.Identity, centro, false);

            return centro;
        }

        /// <summary>
        /// Adds no rule of its own; only base validation applies.
        /// </summary>
        protected override bool ValidateInfo(CentroCostoInfo centroCosto)
        {
            return base.ValidateInfo(centroCosto);
        }

        /// <summary>
        /// Returns a fresh CentroCostoInfo for the caller to fill before Update.
        /// </summary>
        public override CentroCostoInfo Create()
        {
            return new CentroCostoInfo();
        }
    }
}
