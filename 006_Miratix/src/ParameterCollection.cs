/*
 * Presents a command's native parameter collection under a typed interface: every list operation
 * forwards to the collection taken from the command, and nothing is stored here besides
 * references. The Add overloads build a parameter of the matching provider type by resolving the
 * provider from the command's current connection. They then fill in the name, type and either the
 * direction or the source column, append the parameter through the IList path, and return it for
 * further setup such as assigning Value.
 */
using System.Linq;
using System.Data;

namespace Miratix
{
    namespace Data
    {
        public class ParameterCollection : IDataParameterCollection
        {
            /// <summary>
            /// The inner command's own collection, so parameters added here are the ones the
            /// command sends.
            /// </summary>
            internal IDataParameterCollection InnerParams;
            /// <summary>
            /// Kept only so the Add overloads can look up the provider from the command's
            /// connection at the moment a parameter is created.
            /// </summary>
            private IDbCommand Command { get; set; }

            #region IDataParameterCollection Members

            public bool Contains(string parameterName)
            {
                return InnerParams.Contains(parameterName);
            }

            /// <summary>
            /// Returns -1 when no parameter has that name.
            /// </summary>
            public int IndexOf(string parameterName)
            {
                return InnerParams.IndexOf(parameterName);
            }

            public void RemoveAt(string parameterName)
            {
                InnerParams.RemoveAt(parameterName);
            }

            #endregion

            #region IList Members

            /// <summary>
            /// All additions end here; the native collection accepts only its own provider's
            /// parameter type, so a SqlParameterCollection throws InvalidCastException for an
            /// OleDbParameter.
            /// </summary>
            int System.Collections.IList.Add(object value)
            {
                return InnerParams.Add(value);
            }

            public void Clear()
            {
                InnerParams.Clear();
            }

            bool System.Collections.IList.Contains(object value)
            {
                return InnerParams.Contains(value);
            }

            int System.Collections.IList.IndexOf(object value)
            {
                return InnerParams.IndexOf(value);
            }

            void System.Collections.IList.Insert(int index, object value)
            {
                InnerParams.Insert(index, value);
            }

            bool System.Collections.IList.IsFixedSize
            {
                get { return InnerParams.IsFixedSize; }
            }

            bool System.Collections.IList.IsReadOnly
            {
                get { return InnerParams.IsReadOnly; }
            }

            void System.Collections.IList.Remove(object value)
            {
                InnerParams.Remove(value);
            }

            void System.Collections.IList.RemoveAt(int index)
            {
                InnerParams.RemoveAt(index);
            }

            object System.Collections.IList.this[int index]
            {
                get
                {
                    return InnerParams[index];
                }
                set
                {
                    InnerParams[index] = value;
                }
            }
            #endregion
            #region ICollection Members

            void System.Collections.ICollection.CopyTo(System.Array array, int index)
            {
                InnerParams.CopyTo(array, index);
            }

            public int Count
            {
                get
                {
                    return InnerParams.Count;
                }
            }

            bool System.Collections.ICollection.IsSynchronized
            {
                get
                {
                    return InnerParams.IsSynchronized;
                }
            }

            object System.Collections.ICollection.SyncRoot
            {
                get
                {
                    return InnerParams.SyncRoot;
                }
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return InnerParams.GetEnumerator();
            }

            #endregion
            #region IDataParameterCollection Members

            object System.Data.IDataParameterCollection.this[string parameterName]
            {
                get
                {
                    return this.InnerParams[parameterName];
                }
                set
                {
                    this.InnerParams[parameterName] = value;
                }
            }

            #endregion

            /// <summary>
            /// Internal because DbCommand creates it after its inner command exists; reading
            /// command.Parameters requires a non-null command.
            /// </summary>
            internal ParameterCollection(IDbCommand command)
            {
                Command = command;
                InnerParams = command.Parameters;
            }

            /// <summary>
            /// Typed indexers cast the stored object to IDbDataParameter; a lookup by an unknown
            /// name is left to the native collection, so call Contains first when a parameter may
            /// be missing.
            /// </summary>
            public IDbDataParameter this[int index]
            {
                get
                {
                    return (IDbDataParameter)InnerParams[index];
                }
                set
                {
                    InnerParams[index] = value;
                }
            }

            public IDbDataParameter this[string parameterName]
            {
                get
                {
                    return (IDbDataParameter)InnerParams[parameterName];
                }
                set
                {
                    InnerParams[parameterName] = value;
                }
            }

            /// <summary>
            /// Takes a parameter built elsewhere, which must match the inner command's provider.
            /// </summary>
            public void Add(IDbDataParameter parameter)
            {
                ((System.Collections.IList) this).Add(parameter);
            }

            /// <summary>
            /// Defaults to DbType.String and ParameterDirection.Input.
            /// </summary>
            public IDbDataParameter Add(string parameterName)
            {
                return Add(parameterName, DbType.String, ParameterDirection.Input);
            }

            public IDbDataParameter Add(string parameterName, DbType dbType)
            {
                return Add(parameterName, dbType, ParameterDirection.Input);
            }

            public IDbDataParameter Add(string parameterName, DbType dbType, ParameterDirection direction)
            {
                // Resolved from the current connection: with a null connection the default data
                // source's provider is used, and with no registered source this throws
                // DataException.
                DataProvider provider = DataServices.GetConnectionProvider(Command.Connection);
                IDbDataParameter parameter = DataServices.GetParameterObject(provider);

                parameter.ParameterName = parameterName;
                parameter.DbType = dbType;
                parameter.Direction = direction;

                ((System.Collections.IList)this).Add(parameter);

                return parameter;
            }

            /// <summary>
            /// Setting SourceColumn lets a DataAdapter copy each row's value from that column into
            /// the parameter during Update; the direction stays at the provider's default, Input.
            /// </summary>
            public IDbDataParameter Add(string parameterName, DbType dbType, string sourceColumn)
            {
                DataProvider provider = DataServices.GetConnectionProvider(Command.Connection);
                IDbDataParameter parameter = DataServices.GetParameterObject(provider);

                parameter.ParameterName = parameterName;
                parameter.DbType = dbType;
                parameter.SourceColumn = sourceColumn;

                ((System.Collections.IList)this).Add(parameter);

                return parameter;
            }
        }
    }
}
