/*
 * Wraps an ADO.NET data adapter chosen for the provider of the configured data source, so callers
 * can fill and update DataSets through Miratix DbCommand wrappers instead of provider-specific
 * commands. The constructor picks the provider, builds the native adapter and, when given one,
 * installs the select command. Fill and Update calls pass straight to that adapter. Each command
 * property keeps the wrapper in a private field and hands the wrapper's InnerCommand to the
 * adapter, so the adapter runs the native command.
 */
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;

namespace Miratix
{
    namespace Data
    {
        public class DataAdapter : IDataAdapter, IDbDataAdapter
        {
            /// <summary>
            /// The provider-specific adapter that does all the real work; GetDataAdapterObject
            /// builds one only for the Sql and OleDb providers and returns null for any other.
            /// </summary>
            System.Data.Common.DbDataAdapter Adapter;
            /// <summary>
            /// Same object as Adapter, seen through IDbDataAdapter, whose command properties accept
            /// any IDbCommand; this is how the wrappers' inner commands are assigned.
            /// </summary>
            IDbDataAdapter IAdapter;

            public DataAdapter(DbCommand selectionCommand)
            {
                // Sql is kept only when no command is given and no data source has been
                // registered.
                DataProvider source = DataProvider.Sql;

                // A command with a null connection resolves to the default source's provider; if
                // nothing is configured either, GetConnectionProvider throws DataException.
                if (selectionCommand != null)
                    source = DataServices.GetConnectionProvider(selectionCommand.Connection);
                else if (DataServices.Configured)
                    source = DataServices.Provider();

                Adapter = DataServices.GetDataAdapterObject(source);
                IAdapter = Adapter;

                // Assigned through the property so the native adapter receives the inner command,
                // not the wrapper.
                if (selectionCommand != null)
                {
                    SelectCommand = selectionCommand;
                }
            }

            public DataAdapter() : this(null)
            {
            }

            #region IDataAdapter Members

            MissingMappingAction IDataAdapter.MissingMappingAction
            {
                get { return Adapter.MissingMappingAction; }
                set { Adapter.MissingMappingAction = value; }
            }

            MissingSchemaAction IDataAdapter.MissingSchemaAction
            {
                get { return Adapter.MissingSchemaAction; }
                set { Adapter.MissingSchemaAction = value; }
            }

            ITableMappingCollection IDataAdapter.TableMappings
            {
                get { return  Adapter.TableMappings; }
            }

            int IDataAdapter.Fill(DataSet dataset)
            {
                return Adapter.Fill(dataset);
            }

            public int Fill(DataTable table)
            {
                return Adapter.Fill(table);
            }

            public int Fill(DataSet dataSet, string nameTable)
            {
                return Adapter.Fill(dataSet, nameTable);
            }

            /// <summary>
            /// Loads a window of rows: startRecord is zero-based and maxRecords caps the count, so
            /// startRecord 30 and maxRecords 15 yields rows 31 to 45, the third page of 15.
            /// </summary>
            public int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable)
            {
                return Adapter.Fill(dataSet, startRecord, maxRecords, srcTable);
            }

            DataTable[] IDataAdapter.FillSchema(DataSet dataset, SchemaType schematype)
            {
                return Adapter.FillSchema(dataset, schematype);
            }

            IDataParameter[] IDataAdapter.GetFillParameters()
            {
                return Adapter.GetFillParameters();
            }

            int IDataAdapter.Update(DataSet dataset)
            {
                return Adapter.Update(dataset);
            }

            /// <summary>
            /// Sends the table's added, changed and deleted rows through InsertCommand,
            /// UpdateCommand and DeleteCommand, which must be set for the row states present.
            /// </summary>
            public int Update(DataTable table)
            {
                return Adapter.Update(table);
            }
            #endregion

            #region IDbDataAdapter Members

            private DbCommand _SelectCommand;

            public DbCommand SelectCommand
            {
                get
                {
                    return _SelectCommand;
                }
                set
                {
                    _SelectCommand = value;
                    // Reads InnerCommand of the assigned value, so assigning null throws
                    // NullReferenceException after the field has already been overwritten.
                    IAdapter.SelectCommand = _SelectCommand.InnerCommand;
                }
            }

            private DbCommand _UpdateCommand;

            public DbCommand UpdateCommand
            {
                get
                {
                    return _UpdateCommand;
                }
                set
                {
                    _UpdateCommand = value;
                    IAdapter.UpdateCommand = _UpdateCommand.InnerCommand;
                }
            }

            private DbCommand _InsertCommand;

            public DbCommand InsertCommand
            {
                get
                {
                    return _InsertCommand;
                }
                set
                {
                    _InsertCommand = value;
                    IAdapter.InsertCommand = _InsertCommand.InnerCommand;
                }
            }

            private DbCommand _DeleteCommand;

            public DbCommand DeleteCommand
            {
                get
                {
                    return _DeleteCommand;
                }
                set
                {
                    _DeleteCommand = value;
                    IAdapter.DeleteCommand = _DeleteCommand.InnerCommand;
                }
            }

            /// <summary>
            /// Explicit interface setters receive native commands: each stores the value in the
            /// adapter and wraps it in a new DbCommand, whose parameterless constructor resolves
            /// the default provider and throws DataException when no data source is configured.
            /// </summary>
            IDbCommand IDbDataAdapter.DeleteCommand
            {
                // Interface getters return the native command held by the adapter, not the wrapper
                // that the public property returns.
                get
                {
                    return IAdapter.DeleteCommand;
                }
                set
                {
                    IAdapter.DeleteCommand = value;
                    _DeleteCommand = new DbCommand();
                    _DeleteCommand.InnerCommand = value;
                }
            }

            IDbCommand IDbDataAdapter.InsertCommand
            {
                get
                {
                    return IAdapter.InsertCommand;
                }
                set
                {
                    IAdapter.InsertCommand = value;
                    _InsertCommand = new DbCommand();
                    _InsertCommand.InnerCommand = value;
                }
            }

            IDbCommand IDbDataAdapter.SelectCommand
            {
                get
                {
                    return IAdapter.SelectCommand;
                }
                set
                {
                    IAdapter.SelectCommand = value;
                    _SelectCommand = new DbCommand();
                    _SelectCommand.InnerCommand = value;
                }
            }

            IDbCommand IDbDataAdapter.UpdateCommand
            {
                get
                {
                    return IAdapter.UpdateCommand;
                }
                set
                {
                    IAdapter.UpdateCommand = value;
                    _UpdateCommand = new DbCommand();
                    _UpdateCommand.InnerCommand = value;
                }
            }
                       
            #endregion
        }
    }
}
