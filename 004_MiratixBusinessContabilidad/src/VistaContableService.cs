/*
 * Catalog service for the "Accounting"/"VistasContables" table, including the two child lists
 * Entidades and Importes. GetDetail loads the header through the base class and then fills each
 * child list with its own table function. Update saves the header through the base and then
 * applies child changes from each item's State: deletions first, then inserts and updates,
 * entities before amounts. Lookup lists come from parameterless SQL table functions. The Create
 * methods deserialize single child items from JSON without touching the database. Every command
 * uses the Connection and Transaction set in the constructor.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Serialization;

using Newtonsoft.Json;
using System.Linq;
using Miratix.Business.Security;

namespace Miratix.Business.Contabilidad
{
    public class VistaContableService : CatalogService<VistaContableInfo>
    {
        public DataTable CatalogosList()
        {
            try
            {
                // Runs on the current Connection and Transaction; any failure is rethrown as a
                // BusinessException with the original exception as its inner exception.
                FunctionSQL function = new FunctionSQL("Accounting", "fxCatalogosList", this.Connection, this.Transaction);

                DataTable table = function.GetTable();

                return table;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener los datos de los catalogos.", e);
            }
        }

        public DataTable OrigenesList()
        {
            try
            {
                // Follows the same pattern as CatalogosList, this time for the origins table
                // function.
                FunctionSQL function = new FunctionSQL("Accounting", "fxPolizasOrigenesList", this.Connection, this.Transaction);

                DataTable table = function.GetTable();

                return table;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener los datos de los origenes.", e);
            }
        }

        public DataTable LoadList()
        {
            try
            {
                // Follows the same pattern again, for the list of VistaContable records.
                FunctionSQL function = new FunctionSQL("Accounting", "fxVistasContableList", this.Connection, this.Transaction);

                DataTable table = function.GetTable();

                return table;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener los datos de la lista de Vistas Contables.", e);
            }
        }

        #region Document Tipos
        public DataTable DocumentosTipoList()
        {
            try
            {
                // Unlike the other lookups, this one reads from the "Documents" schema rather than
                // "Accounting".
                FunctionSQL function = new FunctionSQL("Documents", "fxDocumentosTipoCBO", this.Connection, this.Transaction);

                DataTable table = function.GetTable();

                return table;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener los datos de los tipos de documentos.", e);
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VistaContableService"/> class.
        /// </summary>
        /// <param name="sessionID">El ID de la sesion</param>
        /// <param name="connection">La conexion del servicio.</param>
        /// <param name="transaction">La transaccion actual de base de datos del servicio.</param>
        public VistaContableService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
                base("Accounting", "VistasContables", sessionID)
        {
            // Connection and transaction are assigned after the base constructor, which receives
            // only the schema, table and session.
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VistaContableService"/> class.
        /// </summary>
        /// <param name="sessionID">El ID de la sesion</param>
        /// <param name="connection">La conexion del servicio.</param>
        public VistaContableService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VistaContableService"/> class.
        /// </summary>
        /// <param name="sessionID">El ID de la sesion</param>
        public VistaContableService(Guid sessionID) : this(sessionID, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VistaContableService"/> class.
        /// </summary>
        internal VistaContableService() : this(Guid.Empty)
        {
        }

        #endregion

        #region Methods

        public override void GetDetail(int idVistaContable, VistaContableInfo vistaContable, bool checkStatus)
        {
            // base.GetDetail has to run first because the reads below come from ItemInfo, the row
            // it loads.
            base.GetDetail(idVistaContable, vistaContable, checkStatus);

            // DBNull.Value.ToString() returns an empty string, so null text columns become ""
            // rather than throwing.
            vistaContable.Nombre = this.ItemInfo["Nombre"].ToString();
            vistaContable.Schema = this.ItemInfo["Schema"].ToString();
            vistaContable.Objeto = this.ItemInfo["Objeto"].ToString();
            vistaContable.IdObjeto = this.ItemInfo["IdObjeto"].ToString();
            vistaContable.Referencia = this.ItemInfo["Referencia"].ToString();
            // Unlike the string reads, these int casts throw InvalidCastException on a DBNull
            // column.
            vistaContable.IdPolizaOrigen = (int)this.ItemInfo["IdPolizaOrigen"];
            vistaContable.IdDocumentoTipo = (int)this.ItemInfo["IdDocumentoTipo"];
            // Both child lists are reloaded from the database and replace whatever lists the
            // passed object already held.
            this.fillEntidades(idVistaContable, vistaContable);
            this.fillImportes(idVistaContable, vistaContable);
        }

        /// <summary>
        /// The header parameters go onto the inherited SPUpdate before base.Update, and the
        /// Identity of the record it returns keys every child command. Each child list is processed
        /// in two passes. For example, the Entidades {ID 5 DELETED}, {ID 0 DELETED}, {ID 0 ADDED},
        /// {ID 7 MODIFIED} produce EntidadesDEL for 5, nothing for the second item, and
        /// EntidadesUPD for the last two. Any other State value is skipped.
        /// </summary>
        public override VistaContableInfo Update(VistaContableInfo vistaContable)
        {
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = vistaContable.Nombre;
            this.SPUpdate.Parameters.Add("@Schema", DbType.String).Value = vistaContable.Schema;
            this.SPUpdate.Parameters.Add("@Objeto", DbType.String).Value = vistaContable.Objeto;
            this.SPUpdate.Parameters.Add("@IdObjeto", DbType.String).Value = vistaContable.IdObjeto;
            this.SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = vistaContable.Referencia;
            this.SPUpdate.Parameters.Add("@IdPolizaOrigen", DbType.Int32).Value = vistaContable.IdPolizaOrigen;
            this.SPUpdate.Parameters.Add("@IdDocumentoTipo", DbType.Int32).Value = vistaContable.IdDocumentoTipo;

            VistaContableInfo info = base.Update(vistaContable);

            try
            {
                foreach (EntidadItem docDetail in vistaContable.Entidades)
                {
                    // Deleted items with ID 0 or less are ignored, so only items with a positive
                    // ID reach EntidadesDEL. State is compared as an exact, case-sensitive string.
                    if (docDetail.State == "DELETED" && docDetail.ID > 0)
                    {
                        this.DeleteEntidad(info, docDetail);
                    }
                }

                foreach (EntidadItem detail in vistaContable.Entidades)
                {
                    if (detail.State == "ADDED" || detail.State == "MODIFIED")
                    {
                        this.UpdateEntidad(info, detail);
                    }
                }
            }
            catch (Exception e)
            {
                // Child commands already executed before the failure are not reverted here;
                // whether they persist depends on the caller's Transaction.
                throw new BusinessException("Error al actualizar el detalle de las Entidades", e);
            }

            // Importes are handled only after every Entidades change succeeds; a failure there
            // throws before any amount row is touched.
            try
            {
                foreach (ImporteItem docDetail in vistaContable.Importes)
                {
                    if (docDetail.State == "DELETED" && docDetail.ID > 0)
                    {
                        this.DeleteImporte(info, docDetail);
                    }
                }

                foreach (ImporteItem detail in vistaContable.Importes)
                {
                    if (detail.State == "ADDED" || detail.State == "MODIFIED")
                    {
                        this.UpdateImporte(info, detail);
                    }
                }
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al actualizar el detalle de las Importes", e);
            }


            return info;
        }

        protected override bool ValidateInfo(VistaContableInfo vistaContable)
        {
            return base.ValidateInfo(vistaContable);
        }

        public override VistaContableInfo Create()
        {
            return new VistaContableInfo();
        }

        /// <summary>
        /// Borra un detalle del documento.
        /// </summary>
        /// <param name="document">El documento del detalle que se desea borrar</param>
        /// <param name="docDetail">El detalle del documento que se desea borrar.</param>
        private void DeleteEntidad(VistaContableInfo document, EntidadItem docDetail)
        {

            // This DbCommand is set to run a stored procedure, and it sends both the parent
            // Identity and the child ID.
            DbCommand cmd = new DbCommand("Accounting.EntidadesDEL", this.Connection, this.Transaction);

            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@IdVistaContable", DbType.Int32).Value = document.Identity;
            cmd.Parameters.Add("@ID", DbType.Int32).Value = docDetail.ID;


            cmd.ExecuteNonQuery();
        }

        private void DeleteImporte(VistaContableInfo document, ImporteItem docDetail)
        {

            DbCommand cmd = new DbCommand("Accounting.ImportesDEL", this.Connection, this.Transaction);

            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@IdVistaContable", DbType.Int32).Value = document.Identity;
            cmd.Parameters.Add("@ID", DbType.Int32).Value = docDetail.ID;


            cmd.ExecuteNonQuery();
        }

        private void UpdateEntidad(VistaContableInfo document, EntidadItem detail)
        {

            StoredProcedure sp = new StoredProcedure("Accounting", "EntidadesUPD", this.Connection, this.Transaction);

            // @ID is declared InputOutput and goes in next to the parent's Identity; this single
            // EntidadesUPD call serves both ADDED and MODIFIED items.
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = detail.ID;
            sp.Parameters.Add("@IdVistaContable", DbType.Int32).Value = document.Identity;
            sp.Parameters.Add("@Descripcion", DbType.String).Value = detail.Descripcion;
            sp.Parameters.Add("@Catalogo", DbType.String).Value = detail.Catalogo;
            sp.Parameters.Add("@Llave", DbType.String).Value = detail.Llave;
            sp.Parameters.Add("@NombreCampo", DbType.String).Value = detail.NombreCampo;

            sp.Execute();
        }
        private void UpdateImporte(VistaContableInfo document, ImporteItem detail)
        {

            StoredProcedure sp = new StoredProcedure("Accounting", "ImportesUPD", this.Connection, this.Transaction);

            // Same shape as UpdateEntidad, with Nombre as the only data column.
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = detail.ID;
            sp.Parameters.Add("@IdVistaContable", DbType.Int32).Value = document.Identity;
            sp.Parameters.Add("@Nombre", DbType.String).Value = detail.Nombre;

            sp.Execute();
        }

        private void fillEntidades(int idVistaContable, VistaContableInfo info)
        {
            // fxEntidadesSEL is filtered by the parent id, and the result table is converted with
            // DataTableUtils.ToList into a new list that is assigned to info.Entidades.
            FunctionSQL function = new FunctionSQL("Accounting", "fxEntidadesSEL", this.Connection, this.Transaction);

            function.Parameters.Add("@IdVistaContable", DbType.Int32).Value = idVistaContable;

            DataTable table = function.GetTable();

            info.Entidades = DataTableUtils.ToList<EntidadItem>(table);
        }

        public EntidadItem CreateEntidad(string json)
        {
            // EntidadItem has only a constructor taking a Guid, so Json.NET calls it, matching the
            // sessionID parameter to a JSON property of that name. When no such property exists,
            // SessionID is Guid.Empty; it is not taken from this service. The converter is built
            // with the service's SessionID.
            EntidadItem item = JsonConvert.DeserializeObject<EntidadItem>(json, new JavascriptDateConverter(SessionID));

            return item;
        }

        private void fillImportes(int idVistaContable, VistaContableInfo info)
        {
            // Mirrors fillEntidades, using fxImportesSEL and replacing info.Importes.
            FunctionSQL function = new FunctionSQL("Accounting", "fxImportesSEL", this.Connection, this.Transaction);

            function.Parameters.Add("@IdVistaContable", DbType.Int32).Value = idVistaContable;

            DataTable table = function.GetTable();

            info.Importes = DataTableUtils.ToList<ImporteItem>(table);
        }
        public ImporteItem CreateImporte(string json)
        {
            // As in CreateEntidad, the item's SessionID comes from a JSON "sessionID" property if
            // one is present, and is Guid.Empty otherwise.
            ImporteItem item = JsonConvert.DeserializeObject<ImporteItem>(json, new JavascriptDateConverter(SessionID));

            return item;
        }
        #endregion
    }
}
