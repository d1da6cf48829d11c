/*
 * Loads and saves spare-part catalog records in the Maintenance schema, together with the stock
 * articles linked to each one. GetDetail lets the base class read the row into ItemInfo, copies
 * its columns onto the RefaccionInfo, and then attaches the articles returned by LoadArticulos.
 * Update adds the entity's columns to the base update procedure, saves through base.Update, and
 * then applies the article deletions, additions and changes under the returned identity. Every
 * database call uses the Connection and Transaction set at construction. ValidateInfo requires
 * exactly one default article.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Search;

namespace Miratix.Business.Mantenimiento
{
	public class RefaccionService : CatalogService<RefaccionInfo>
	{
        /// <summary>
        /// Reads the rows for idRefaccion from Maintenance.fxRefaccionesArticulosLST and maps each
        /// one to a RefaccionArticulo. Any failure is rethrown as a BusinessException with the
        /// original error as its inner exception.
        /// </summary>
        public List<RefaccionArticulo> LoadArticulos(int idRefaccion)
        {
            List<RefaccionArticulo> l = new List<RefaccionArticulo>();
            try
            {
                FunctionSQL fs = new FunctionSQL("Maintenance", "fxRefaccionesArticulosLST", this.Connection, this.Transaction);
                fs.Parameters.Add("@IdRefaccion", DbType.Int32).Value = idRefaccion;
                DataTable dt = new DataTable();
                fs.Fill(dt);
                l = DataTableUtils.ToList<RefaccionArticulo>(dt);
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener los artículos.", e);
            }
            return l;
        }

        /// <summary>
        /// Only items whose State is DELETED, ADDED or MODIFIED reach the database, and items in
        /// any other state are skipped. All deletes run before the updates.
        /// </summary>
        public void UpdateRefaccionArticulo(int idRefaccion, List<RefaccionArticulo> articulos)
        {
            try
            {
                //Borrar los que esten marcados
                articulos.FindAll(i => i.State == "DELETED").ForEach(i =>
                {
                    StoredProcedure sp = new StoredProcedure("Maintenance", "RefaccionesArticulosDEL", this.Connection, this.Transaction);                    
                    sp.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = i.IdArticuloStock;
                    sp.Parameters.Add("@IdRefaccion", DbType.Int32).Value = idRefaccion;
                    sp.Execute();
                });
                //Actualizar los que esten marcados
                articulos.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED").ForEach(i =>
                {
                    // ADDED and MODIFIED items both go to RefaccionesArticulosUPD, keyed by
                    // article and spare part and carrying the brand and the default flag.
                    StoredProcedure sp = new StoredProcedure("Maintenance", "RefaccionesArticulosUPD", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = i.IdArticuloStock;
                    sp.Parameters.Add("@IdRefaccion", DbType.Int32).Value = idRefaccion;
                    sp.Parameters.Add("@IdMarca", DbType.Int32).Value = i.IdMarca;
                    sp.Parameters.Add("@Predeterminado", DbType.Byte).Value = i.Predeterminado;
                    sp.Execute();
                });
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al actualizar artículos.", e);
            }
        }

		#region Constructors

        /// <summary>
        /// The shorter overloads pass null for the transaction, and also for the connection.
        /// </summary>
        public RefaccionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "Refacciones", sessionID)
        {
			this.Connection = connection;
			this.Transaction = transaction;
        }

        public RefaccionService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public RefaccionService(Guid sessionID) : this(sessionID, null) { }
        
        internal RefaccionService() : this(Guid.Empty) { }

		#endregion

		#region Methods

        public override void GetDetail(int idRefaccion, RefaccionInfo refaccion, bool checkStatus)
        {
            base.GetDetail(idRefaccion, refaccion, checkStatus);

            // ItemInfo is filled by base.GetDetail, so that call must come first. The unboxing
            // casts throw if a column holds DBNull or a value of another type.
            refaccion.Nombre = this.ItemInfo["Nombre"].ToString();
            refaccion.IdServicioTipo = (ServicioTipo)this.ItemInfo["IdServicioTipo"];
            refaccion.ExigirDevolucion = (bool)this.ItemInfo["ExigirDevolucion"];
            refaccion.NumParte = this.ItemInfo["NumParte"].ToString();
            refaccion.IdRefaccionReparada = (int)this.ItemInfo["IdRefaccionReparada"];
            refaccion.IdCuenta = (int)this.ItemInfo["IdCuenta"];

            refaccion.Articulos = this.LoadArticulos(idRefaccion);
        }

        public override RefaccionInfo Update(RefaccionInfo refaccion)
        {
            // These parameters must be added to SPUpdate before base.Update is called.
            // IdServicioTipo is an enum and is sent as Int32.
            base.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = refaccion.Nombre;
            base.SPUpdate.Parameters.Add("@IdServicioTipo", DbType.Int32).Value = refaccion.IdServicioTipo;
            base.SPUpdate.Parameters.Add("@ExigirDevolucion", DbType.Boolean).Value = refaccion.ExigirDevolucion;
            base.SPUpdate.Parameters.Add("@NumParte", DbType.String).Value = refaccion.NumParte;
            base.SPUpdate.Parameters.Add("@IdRefaccionReparada", DbType.Int32).Value = refaccion.IdRefaccionReparada;
            base.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = refaccion.IdCuenta;
            RefaccionInfo r = new RefaccionInfo();
            r = base.Update(refaccion); 

            // The articles are saved under the identity of the record returned by base.Update, not
            // under the identity of the incoming object.
            this.UpdateRefaccionArticulo(r.Identity, refaccion.Articulos);
            return r;
        }

        protected override bool ValidateInfo(RefaccionInfo refaccion)
        {
            // For example, two defaults give a count of 2 and the first error, and an empty list
            // gives 0 and the second error. Base validation runs only when the count is exactly 1.
            int count = refaccion.Articulos.Count(p => p.Predeterminado);
            if (count>1)
                throw new BusinessException("No puede haber mas de un artículo como predeterminado");
            else if(count==0)
                throw new BusinessException("Debe de existir un articulo como predeterminado");

            return base.ValidateInfo(refaccion);

        }

        /// <summary>
        /// Returns a new entity with an empty name and part number and an empty article list,
        /// without touching the database.
        /// </summary>
        public override RefaccionInfo Create()
        {
            RefaccionInfo refaccion = new RefaccionInfo();
            return refaccion;
        }

		#endregion
	}
}
