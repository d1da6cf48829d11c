/*
 * Serves the module hierarchy behind the application menu: categories with their root modules, the
 * processes inside a module, and the menu a user sees for one company and branch. Reads go through
 * SQL table functions on the shared Connection and Transaction and map rows to item objects, and
 * errors are rethrown as BusinessException. LoadMenuModules joins the module list with the user's
 * process accesses from UsuarioService and drops modules with no access. The remaining members add
 * module-specific columns to the generic hierarchy service for the Modulos table, including
 * creating and saving a new child node in one step.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Kernel.Security
{
    public class ModuloService : HierarchyService<ModuloInfo>
    {
        /// <summary>
        /// Builds the categories one row at a time and calls LoadRootModules for each, so there is
        /// one extra query per category; a failure in any of them ends the whole load.
        /// </summary>
        public List<CategoriaModulos> LoadCategoriesList()
        {
            List<CategoriaModulos> Categories = new List<CategoriaModulos>();
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxModulosCategoriasList", this.Connection, this.Transaction);
                fn.SortExpression = "Nombre";
                DataTable table = fn.GetTable("Categorias");
                foreach (DataRow row in table.Rows)
                {
                    CategoriaModulos categoria = new CategoriaModulos();
                    // This cast needs IdModuloCategoria to be a non-null int.
                    categoria.IdCategoria = (int)row["IdModuloCategoria"];
                    categoria.Nombre = row["Nombre"].ToString();
                    List<ModuloItem> rootModules = LoadRootModules(categoria.IdCategoria);
                    categoria.RootModules = rootModules;
                    Categories.Add(categoria);
                }
                return Categories;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de categorías de módulos.", ex);
            }
        }
        /// <summary>
        /// Returns the top-level modules of one category, sorted by Nombre.
        /// </summary>
        public List<ModuloItem> LoadRootModules(int idCategory)
        {
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxModulosRaiz", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdModuloCategoria", DbType.Int32).Value = idCategory;
                fn.SortExpression = "Nombre";
                DataTable table = fn.GetTable("Modulos");
                return Common.DataTableUtils.ToList<ModuloItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los módulos raíz de la categoría: " + idCategory.ToString(), ex);
            }
        }
        /// <summary>
        /// Returns the processes of a module, sorted by Orden rather than by name.
        /// </summary>
        public List<ProcesoItem> LoadProcesos(int idModulo)
        {
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxModuloProcesos", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdModulo", DbType.Int32).Value = idModulo;
                fn.SortExpression = "Orden";
                DataTable table = fn.GetTable("Modulos");
                return Common.DataTableUtils.ToList<ProcesoItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los procesos del módulo: " + idModulo.ToString(), ex);
            }
        }
        /// <summary>
        /// Modules come from fxModulosMenu and processes from the user's accesses for the branch.
        /// Each module keeps only the accesses whose IdModulo matches it and whose IdSucursal
        /// equals idBranch, and modules left with none are then removed. Example: module 10 with
        /// two matching accesses stays with both, while module 11 with none is dropped.
        /// </summary>
        public List<ModuloItem> LoadMenuModules(int idCompany, int idBranch, int idUsuario)
        {
            List<ModuloItem> modulos = null;
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxModulosMenu", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idCompany;
                fn.Parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
                fn.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                DataTable table = fn.GetTable();
                modulos = Common.DataTableUtils.ToList<ModuloItem>(table);
                UsuarioService usuarioService = new UsuarioService(SessionID, this.Connection, this.Transaction);
                List<ProcesoAcceso> Accesos = usuarioService.LoadAccesos(idUsuario, idBranch);
                foreach (ModuloItem modulo in modulos)
                {
                    modulo.Procesos = Accesos.FindAll(p => p.IdModulo == modulo.ID && p.IdSucursal == idBranch);
                }
                //Remove menu item that don't have process
                modulos.RemoveAll(modulo => modulo.Procesos.Count == 0);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los módulos del menú.", ex);
            }
            return modulos;
        }
        internal ModuloService() : this(Guid.Empty) { }

        public ModuloService(Guid sessionID) : this(sessionID, null) { }

        public ModuloService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public ModuloService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "Modulos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public override ModuloInfo Create()
        {
            return new ModuloInfo();
        }
        /// <summary>
        /// Creates and saves a child node straight away, with name Nuevo nodo, category 1, and the
        /// given parent and company. It saves through a separate ModuloService on the same session,
        /// connection and transaction, then returns the saved copy.
        /// </summary>
        public override ModuloInfo Create(int idParent, int idCompany)
        {
            try
            {
                ModuloInfo modulo = new ModuloInfo();
                modulo.IdPadre = idParent;
                modulo.Nombre = "Nuevo nodo";
                modulo.IdModuloCategoria = 1;
                modulo.IdCompany = idCompany;

                ModuloService moduloService = new ModuloService(SessionID, Connection, Transaction);
                modulo = moduloService.Update(modulo);
                return modulo;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía de módulos.", ex);
            }
        }
        public override void GetDetail(int itemID, ModuloInfo modulo, bool checkStatus)
        {
            base.GetDetail(itemID, modulo, checkStatus);
        }
        /// <summary>
        /// Runs the base mapping, then reads the three module-specific columns; IdModuloCategoria
        /// must be an int.
        /// </summary>
        protected override void MapData(ModuloInfo modulo)
        {
            base.MapData(modulo);
            modulo.Descripcion = ItemInfo["Descripcion"].ToString();
            modulo.ImageFile = ItemInfo["ImageFile"].ToString();
            modulo.IdModuloCategoria = (int)ItemInfo["IdModuloCategoria"];
        }
        public override ModuloInfo Update(ModuloInfo modulo)
        {
            // These three parameters are added before the base update so the saved row includes
            // the description, image file and category.
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = modulo.Descripcion;
            SPUpdate.Parameters.Add("@ImageFile", DbType.String).Value = modulo.ImageFile;
            SPUpdate.Parameters.Add("@IdModuloCategoria", DbType.Int32).Value = modulo.IdModuloCategoria;
            return base.Update(modulo);
        }
    }
}
