/*
 * Implements catalog storage for controls (schema Bpm, entity Controles) on top of CatalogService.
 * It also runs the stored procedures and SQL functions for control/data-type links, control lists
 * and grid column definitions. The connection and optional transaction come from the constructor
 * and are shared by every call on the instance, so the facade decides whether a call joins a
 * transaction. GetDetail and Update extend the base catalog steps with the Nombre, Tag and Icon
 * columns.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Common;

namespace Miratix.Kernel.BPM
{
    public class ControlService : CatalogService<ControlInfo>
    {
        public void TipoDatoDEL(int ID)
        {
            
            try
            {
                StoredProcedure sp = new StoredProcedure("bpm", "TiposDatoControlesDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@ID", DbType.Int32).Value = ID;
                sp.Execute();
            }
            catch (Exception ex)
            {
                // The message is built from "Error al ejecutar el almacenado" plus the full text
                // of the original exception, with no inner exception attached.
                throw new BusinessException("Error al ejecutar el almacenado" + ex.ToString());
            }
        }

        public void TipoDatoINS(int IdControl, int IdTipoDato)
        {

            try
            {
                StoredProcedure sp = new StoredProcedure("bpm", "TiposDatoControlesUPD", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdControl", DbType.Int32).Value = IdControl;
                sp.Parameters.Add("@IdTipoDato", DbType.Int32).Value = IdTipoDato;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + ex.ToString());
            }
        }

        public DataTable LoadTiposDato(int IdControl)
        {
            DataTable result = new DataTable();
            try
            {
                // The transaction is not passed to FunctionSQL here, unlike in LoadListByTipoDato
                // and LoadColumns.
                FunctionSQL sp = new FunctionSQL("bpm", "fxTiposDatoControlesLST", this.Connection);
                sp.Parameters.Add("@IdControl", DbType.Int32).Value = IdControl;
                result = sp.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la informacion" + ex.ToString());
            }
            return result;
        }

        public DataTable LoadList()
        {
            DataTable result = new DataTable();

            try
            {
                // The function output is sorted by the Nombre column through SortExpression.
                FunctionSQL sp = new FunctionSQL("Bpm", "fxControlesList", this.Connection);
                sp.SortExpression = "Nombre";
                result = sp.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de controles" + ex.ToString());
            }

            return result;
        }

        public List<ControlItem> LoadListByTipoDato(int idTipoDato)
        {
            List<ControlItem> result = null;

            try
            {
                FunctionSQL fx = new FunctionSQL("Bpm", "fxControlesByTipoDato", Connection, Transaction);
                fx.Parameters.Add("@IdTipoDato", DbType.Int32).Value = idTipoDato;

                DataTable tbl = fx.GetTable();
                // DataTableUtils maps the rows of the table to ControlItem objects.
                result = DataTableUtils.ToList<ControlItem>(tbl);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los controles por tipo de dato", ex);
            }

            return result;
        }
        /// <summary>
        /// Builds one GridColumn per row that Bpm.fxFormulariosGridsSEL returns for the given form,
        /// container and field, keeping the row order.
        /// </summary>
        public List<GridColumn> LoadColumns(int idFormulario, int idContenedor, int idCampo)
        {
            List<GridColumn> list = new List<GridColumn>();
            DataTable columns = null;

            try
            {
                FunctionSQL sp = new FunctionSQL("Bpm", "fxFormulariosGridsSEL", Connection, Transaction);
                sp.Parameters.Add("@IdFormulario", DbType.Int32).Value = idFormulario;
                sp.Parameters.Add("@IdCampo", DbType.Int32).Value = idCampo;
                sp.Parameters.Add("@IdContenedor", DbType.Int32).Value = idContenedor;
                columns = sp.GetTable();

                foreach (DataRow dr in columns.Rows)
                {
                    GridColumn column = new GridColumn();

                    // A positive IdColumnField gives the column the full field definition from the
                    // CampoService cache. Zero or a negative value, for example 0, gives an empty
                    // CampoInfo instead.
                    int idCampoResult = (int)dr["IdColumnField"];

                    if (idCampoResult > 0)
                    {
                        // A new CampoService is created for each such row. It shares this
                        // service's session, connection and transaction.
                        CampoService cs = new CampoService(this.SessionID, this.Connection, this.Transaction);
                        column.Field = cs.GetDetailFromCache(idCampoResult);
                    }
                    else 
                    {
                        column.Field = new CampoInfo();
                    }
                    

                    column.Header = dr["ColumnHeader"].ToString();
                    // Direct casts need non-null int and bool values in ColumnWidth, ColumnType
                    // and ReadOnly. A DBNull there throws, and the catch below wraps it.
                    column.Width = (int)dr["ColumnWidth"];
                    column.Format = dr["FormatString"].ToString();
                    column.Type = (int)dr["ColumnType"];
                    column.ReadOnly = (bool)dr["ReadOnly"];
                    column.HorizontalAlignment = dr["HorizontalAlignment"].ToString();
                    column.OptionsMember = dr["OptionsMember"].ToString();
                    column.OptionsText = dr["OptionsText"].ToString();
                    column.OptionsValue = dr["OptionsValue"].ToString();

                    list.Add(column);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las columnas del grid", ex);
            }

            return list;
        }    
        
        /// <summary>
        /// All constructors end here. The base receives schema "Bpm", entity "Controles" and the
        /// session, and the connection and transaction are kept for every later call. A null
        /// transaction means calls run outside any transaction.
        /// </summary>
        public ControlService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Bpm", "Controles", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public ControlService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public ControlService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// The parameterless form uses Guid.Empty and has no connection. The facade base receives
        /// it through new ControlService().
        /// </summary>
        internal ControlService()
            : this(Guid.Empty)
        {
        }

        /// <summary>
        /// base.GetDetail runs first and fills ItemInfo. The control-specific columns can only be
        /// read after that.
        /// </summary>
        public override void GetDetail(int idControl, ControlInfo control, bool checkStatus)
        {
            base.GetDetail(idControl, control, checkStatus);

            control.Nombre = this.ItemInfo["Nombre"].ToString();
            control.Tag = this.ItemInfo["Tag"].ToString();
            control.Icon = this.ItemInfo["Icon"].ToString();
        }

        /// <summary>
        /// Nombre, Tag and Icon are added to SPUpdate before base.Update runs, so the base call
        /// executes the procedure with both the control-specific and the common parameters.
        /// </summary>
        public override ControlInfo Update(ControlInfo control)
        {
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = control.Nombre;
            this.SPUpdate.Parameters.Add("@Tag", DbType.String).Value = control.Tag;
            this.SPUpdate.Parameters.Add("@Icon", DbType.String).Value = control.Icon;

            return base.Update(control);
        }

        /// <summary>
        /// Rejects a Nombre or Tag that is empty or only whitespace before the base checks run. For
        /// example, a Tag of "  " trims to empty and throws.
        /// </summary>
        protected override bool ValidateInfo(ControlInfo control)
        {
            if (control.Nombre.Trim() == string.Empty)
                throw new BusinessException("El nombre del Control no puede estar vacío.");

            if (control.Tag.Trim() == string.Empty)
                throw new BusinessException("El Tag del Control no puede estar vacío.");

            return base.ValidateInfo(control);
        }

        /// <summary>
        /// Returns a new ControlInfo with default values. Nothing is loaded or saved.
        /// </summary>
        public override ControlInfo Create()
        {
            return new ControlInfo();
        }
    }
}
