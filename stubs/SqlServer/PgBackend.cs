// Sustituye a SQL Server: ejecuta lotes, llamadas a procedimientos y sp_executesql sobre PostgreSQL
// (Npgsql) y devuelve filas, valores de salida y errores con los números de SQL Server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServer
{
    internal sealed class ResultSet
    {
        public List<TdsColumn> Columns = new List<TdsColumn>();
        public List<object[]> Rows = new List<object[]>();
        public List<string> PgTypes = new List<string>();
    }

    internal sealed class ExecResult
    {
        public List<ResultSet> Sets = new List<ResultSet>();
        public long Affected = -1;
    }

    /// <summary>Error ya traducido a número de SQL Server.</summary>
    internal sealed class TdsError : Exception
    {
        public int Number;
        public TdsError(int number, string message) : base(message) { Number = number; }
    }

    internal sealed class PgBackend : IDisposable
    {
        private sealed class ProcInfo
        {
            public string Schema, Name;
            public char Kind;
            public string[] ArgNames;
            public string[] ArgModes;
            public string ReturnType;
            public bool ReturnsSet;

            /// <summary>Función con parámetros INOUT/OUT y una sola fila: esa fila son los valores de salida.</summary>
            public bool ReturnsOutputs
            {
                get { return !ReturnsSet && ArgModes != null && ArgModes.Any(m => m == "b" || m == "o"); }
            }
        }

        private static readonly ConcurrentDictionary<string, ProcInfo[]> ProcCache = new ConcurrentDictionary<string, ProcInfo[]>();
        // Por base: el sustituto sirve también bases propias (ver TdsServer.Login).
        private static readonly Dictionary<string, Dictionary<string, string>> ColumnsByDb = new Dictionary<string, Dictionary<string, string>>();
        private static readonly Dictionary<string, DateTime> ColumnsLoaded = new Dictionary<string, DateTime>();
        private Dictionary<string, string> _columns = new Dictionary<string, string>();
        private static readonly object ColumnsLock = new object();
        private static long _lastTransaction;

        private readonly NpgsqlConnection _conn;
        public bool InTransaction { get; private set; }
        public byte[] TransactionDescriptor { get; private set; } = new byte[8];

        public PgBackend(string connectionString)
        {
            _conn = new NpgsqlConnection(connectionString);
            _conn.Open();
            LoadColumns(false);
        }

        private static readonly ConcurrentDictionary<string, bool> Databases = new ConcurrentDictionary<string, bool>();

        /// <summary>¿Existe la base en el servidor de PostgreSQL de la cadena dada?</summary>
        public static bool DatabaseExists(string connectionString, string database)
        {
            return Databases.GetOrAdd(database, name =>
            {
                using (var conn = new NpgsqlConnection(connectionString))
                using (var cmd = new NpgsqlCommand("select exists (select 1 from pg_database where datname = $1)", conn))
                {
                    conn.Open();
                    cmd.Parameters.Add(new NpgsqlParameter { Value = name });
                    return (bool)cmd.ExecuteScalar();
                }
            });
        }

        public void Dispose()
        {
            _conn.Dispose();
        }

        /// <summary>
        /// Grafía de las columnas con mayúsculas de toda la base (tablas, vistas, tipos y columnas
        /// OUT/TABLE de funciones), por nombre en minúsculas. Se recarga al abrir sesión. Si un nombre
        /// tiene varias grafías, manda la de las columnas de tablas.
        /// </summary>
        private void LoadColumns(bool force)
        {
            lock (ColumnsLock)
            {
                string db = _conn.Database;
                if (!force && ColumnsLoaded.TryGetValue(db, out DateTime loaded) && (DateTime.UtcNow - loaded).TotalSeconds < 2)
                {
                    _columns = ColumnsByDb[db];
                    return;
                }
                var map = new Dictionary<string, string>();
                const string sql = @"
select a.attname::text, (c.relkind not in ('r', 'p'))::int from pg_attribute a
  join pg_class c on c.oid = a.attrelid
  join pg_namespace n on n.oid = c.relnamespace
 where a.attnum > 0 and not a.attisdropped and n.nspname not in ('pg_catalog','information_schema')
   and n.nspname not like 'pg_toast%' and a.attname::text <> lower(a.attname::text)
union
select x.name, 1 from pg_proc p
  join pg_namespace n on n.oid = p.pronamespace
  cross join lateral unnest(p.proargnames, coalesce(p.proargmodes::text[], array_fill('i'::text, array[coalesce(cardinality(p.proargnames), 0)]))) as x(name, mode)
 where n.nspname not in ('pg_catalog','information_schema') and x.mode in ('o','b','t') and x.name <> lower(x.name)
 order by 2, 1";
                using (var cmd = new NpgsqlCommand(sql, _conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string name = reader.GetString(0);
                        string key = SqlTranslator.LowerAscii(name);
                        if (!map.ContainsKey(key))
                            map[key] = name;
                        // También por su grafía exacta ("=Tag"): otra tabla puede escribir la misma columna con otras mayúsculas (TAG).
                        map["=" + name] = name;
                    }
                }
                _columns = ColumnsByDb[db] = map;
                ColumnsLoaded[db] = DateTime.UtcNow;
            }
        }

        // ------------------------------------------------------------ transacciones

        public void Begin(byte isolation)
        {
            // A second BEGIN on the same connection fails here with 50001, whereas SQL Server
            // nests transactions and only raises @@TRANCOUNT.
            if (InTransaction)
                throw new TdsError(50001, "Ya hay una transacción abierta en esta conexión.");
            string level = isolation == 3 || isolation == 5 ? "REPEATABLE READ" : isolation == 4 ? "SERIALIZABLE" : "READ COMMITTED";
            Exec("BEGIN ISOLATION LEVEL " + level);
            InTransaction = true;
            TransactionDescriptor = BitConverter.GetBytes(System.Threading.Interlocked.Increment(ref _lastTransaction));
        }

        public void Commit()
        {
            if (!InTransaction)
                throw new TdsError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            InTransaction = false;
            Exec("COMMIT");
        }

        public void Rollback(string savepoint)
        {
            if (!InTransaction)
                throw new TdsError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (!string.IsNullOrEmpty(savepoint))
            {
                Exec("ROLLBACK TO SAVEPOINT " + SqlTranslator.Quote(savepoint));
                return;
            }
            InTransaction = false;
            Exec("ROLLBACK");
        }

        public void Save(string savepoint)
        {
            Exec("SAVEPOINT " + SqlTranslator.Quote(savepoint));
        }

        /// <summary>Reinicio de conexión del pool de SqlClient: deshace lo que quedara abierto.</summary>
        public void Reset()
        {
            // Only an open transaction is rolled back here. The reset SQL Server performs for a
            // pooled connection also clears session state such as temporary tables and SET
            // options, and none of that is undone here.
            if (InTransaction)
            {
                InTransaction = false;
                try { Exec("ROLLBACK"); } catch (PostgresException) { }
            }
        }

        private void Exec(string sql)
        {
            using (var cmd = new NpgsqlCommand(sql, _conn))
                cmd.ExecuteNonQuery();
        }

        // ------------------------------------------------------------ ejecución

        /// <summary>Lote de texto (SQL batch) sin parámetros.</summary>
        public ExecResult Batch(string sql)
        {
            return Text(sql, new Dictionary<string, TdsParam>(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>Texto con parámetros (sp_executesql) o sin ellos.</summary>
        public ExecResult Text(string sql, Dictionary<string, TdsParam> values)
        {
            List<PgStatement> statements = SqlTranslator.Translate(sql, _columns);
            if (statements.Count == 0)
                return new ExecResult();
            foreach (PgStatement st in statements)
                foreach (string v in st.Variables)
                    if (!values.ContainsKey(v))
                        throw new TdsError(137, "Must declare the scalar variable \"@" + v + "\".");
            try
            {
                return Run(statements, values, false);
            }
            catch (PostgresException ex) when (ex.SqlState == "42703")
            {
                // Columna desconocida: puede ser una tabla creada después de leer el catálogo.
                LoadColumns(true);
                List<PgStatement> again = SqlTranslator.Translate(sql, _columns);
                if (string.Join(";", again.Select(s => s.Sql)) == string.Join(";", statements.Select(s => s.Sql)))
                    throw;
                return Run(again, values, false);
            }
        }

        /// <summary>
        /// Llamada RPC a un procedimiento por nombre: ejecuta la función (o procedimiento) de
        /// PostgreSQL con argumentos con nombre. Devuelve los valores de salida por nombre.
        /// </summary>
        public ExecResult Call(string procName, List<TdsParam> parameters, Dictionary<string, object> outputs)
        {
            string[] parts = procName.Replace("[", "").Replace("]", "").Split('.');
            string schema = parts.Length >= 2 ? parts[parts.Length - 2] : "dbo";
            string name = parts[parts.Length - 1];
            ProcInfo proc = FindProc(schema, name, parameters);

            var sb = new StringBuilder(proc.Kind == 'p' ? "CALL " : "SELECT * FROM ");
            sb.Append(SqlTranslator.Quote(proc.Schema)).Append('.').Append(SqlTranslator.Quote(proc.Name)).Append('(');
            var st = new PgStatement();
            var values = new Dictionary<string, TdsParam>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < parameters.Count; i++)
            {
                TdsParam p = parameters[i];
                string arg = ArgName(proc, p.BareName);
                if (arg == null)
                    throw new TdsError(8145, "@" + p.BareName + " is not a parameter for procedure " + schema + "." + name + ".");
                if (st.Variables.Count > 0) sb.Append(", ");
                st.Variables.Add(p.BareName);
                values[p.BareName] = p;
                sb.Append(SqlTranslator.Quote(arg)).Append(" => $").Append(st.Variables.Count);
            }
            sb.Append(')');
            st.Sql = sb.ToString();

            bool cursors = proc.ReturnType == "refcursor";
            bool ownTransaction = cursors && !InTransaction;
            if (ownTransaction) Exec("BEGIN");
            ExecResult result;
            try
            {
                result = Run(new List<PgStatement> { st }, values, false);
                if (cursors)
                    result = FetchCursors(result);
                if (ownTransaction) Exec("COMMIT");
            }
            catch
            {
                if (ownTransaction) { try { Exec("ROLLBACK"); } catch (PostgresException) { } }
                throw;
            }

            // La fila de una función con parámetros INOUT son los valores de salida, no un resultado.
            if (proc.ReturnsOutputs && result.Sets.Count > 0)
            {
                ResultSet first = result.Sets[0];
                result.Sets.RemoveAt(0);
                if (first.Rows.Count > 0)
                    for (int i = 0; i < first.Columns.Count; i++)
                        outputs[first.Columns[i].Name] = first.Rows[0][i];
            }
            return result;
        }

        private ExecResult FetchCursors(ExecResult result)
        {
            var fetched = new ExecResult { Affected = result.Affected };
            foreach (ResultSet set in result.Sets)
            {
                if (!set.PgTypes.All(t => t == "refcursor"))
                {
                    fetched.Sets.Add(set);
                    continue;
                }
                foreach (object[] row in set.Rows)
                    foreach (object cursor in row)
                    {
                        if (cursor == null || cursor is DBNull) continue;
                        var st = new PgStatement { Sql = "FETCH ALL FROM " + SqlTranslator.Quote(cursor.ToString()) };
                        fetched.Sets.AddRange(Run(new List<PgStatement> { st }, null, false).Sets);
                    }
            }
            return fetched;
        }

        private static string ArgName(ProcInfo proc, string name)
        {
            if (proc.ArgNames == null)
                return null;
            for (int i = 0; i < proc.ArgNames.Length; i++)
            {
                string mode = proc.ArgModes == null ? "i" : proc.ArgModes[i];
                if ((mode == "i" || mode == "b" || mode == "v") && string.Equals(proc.ArgNames[i], name, StringComparison.OrdinalIgnoreCase))
                    return proc.ArgNames[i];
            }
            return null;
        }

        private ProcInfo FindProc(string schema, string name, List<TdsParam> parameters)
        {
            string key = _conn.Database + ":" + SqlTranslator.LowerAscii(schema) + "." + SqlTranslator.LowerAscii(name);
            ProcInfo[] found;
            if (!ProcCache.TryGetValue(key, out found))
            {
                var list = new List<ProcInfo>();
                const string sql = @"
select n.nspname::text, p.proname::text, p.prokind::text, p.proargnames, p.proargmodes::text[], p.prorettype::regtype::text,
       p.proretset
  from pg_proc p join pg_namespace n on n.oid = p.pronamespace
 where lower(n.nspname) = lower($1) and lower(p.proname) = lower($2)";
                using (var cmd = new NpgsqlCommand(sql, _conn))
                {
                    cmd.Parameters.Add(new NpgsqlParameter { Value = schema });
                    cmd.Parameters.Add(new NpgsqlParameter { Value = name });
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                            list.Add(new ProcInfo
                            {
                                Schema = reader.GetString(0),
                                Name = reader.GetString(1),
                                Kind = reader.GetString(2)[0],
                                ArgNames = reader.IsDBNull(3) ? null : (string[])reader.GetValue(3),
                                ArgModes = reader.IsDBNull(4) ? null : (string[])reader.GetValue(4),
                                ReturnType = reader.GetString(5),
                                ReturnsSet = reader.GetBoolean(6)
                            });
                }
                found = list.ToArray();
                if (found.Length > 0)
                    ProcCache[key] = found;
            }
            if (found.Length == 0)
                throw new TdsError(2812, "Could not find stored procedure '" + schema + "." + name + "'.");
            // Entre sobrecargas, la que tiene todos los parámetros enviados.
            foreach (ProcInfo p in found)
                if (parameters.All(x => ArgName(p, x.BareName) != null))
                    return p;
            return found[0];
        }

        /// <summary>
        /// Ejecuta las sentencias en un solo viaje. Dentro de una transacción cada pedido va con un
        /// SAVEPOINT para que un error deshaga sólo esa sentencia, como en SQL Server.
        /// </summary>
        private ExecResult Run(List<PgStatement> statements, Dictionary<string, TdsParam> values, bool typed)
        {
            bool savepoint = InTransaction;
            if (savepoint) Exec("SAVEPOINT tds_sentencia");
            try
            {
                ExecResult result = RunOnce(statements, values, typed);
                if (savepoint) Exec("RELEASE SAVEPOINT tds_sentencia");
                return result;
            }
            catch (PostgresException ex)
            {
                if (savepoint)
                {
                    Exec("ROLLBACK TO SAVEPOINT tds_sentencia");
                    Exec("RELEASE SAVEPOINT tds_sentencia");
                }
                // Parámetro sin tipo en un contexto que no lo decide: se repite con los tipos del cliente.
                if (!typed && (ex.SqlState == "42P18" || ex.SqlState == "42725"))
                    return Run(statements, values, true);
                throw;
            }
        }

        private ExecResult RunOnce(List<PgStatement> statements, Dictionary<string, TdsParam> values, bool typed)
        {
            var result = new ExecResult();
            using (var batch = new NpgsqlBatch(_conn))
            {
                foreach (PgStatement st in statements)
                {
                    var bc = new NpgsqlBatchCommand(st.Sql);
                    for (int i = 0; i < st.Variables.Count; i++)
                        bc.Parameters.Add(ToNpgsql(values[st.Variables[i]], typed || st.NeedsType.Contains(i + 1)));
                    batch.BatchCommands.Add(bc);
                }
                using (NpgsqlDataReader reader = batch.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            ResultSet set = ReadSet(reader);
                            if (set != null)
                                result.Sets.Add(set);
                        }
                    } while (reader.NextResult());
                }
                foreach (NpgsqlBatchCommand bc in batch.BatchCommands)
                {
                    // The rows of every INSERT, UPDATE, DELETE and MERGE in the batch are added
                    // into one count, starting from -1, which means no such statement ran. SQL
                    // Server instead reports a count after each statement: two updates of 3 and 2
                    // rows give 5 here.
                    if (bc.StatementType == Npgsql.StatementType.Insert || bc.StatementType == Npgsql.StatementType.Update
                        || bc.StatementType == Npgsql.StatementType.Delete || bc.StatementType == Npgsql.StatementType.Merge)
                        result.Affected = Math.Max(result.Affected, 0) + bc.RecordsAffected;
                }
            }
            return result;
        }

        private static ResultSet ReadSet(NpgsqlDataReader reader)
        {
            var set = new ResultSet();
            int n = reader.FieldCount;
            var keep = new List<int>();
            var types = new List<Type>();
            for (int i = 0; i < n; i++)
            {
                string pgType = reader.GetDataTypeName(i);
                if (pgType == "void")
                    continue;
                keep.Add(i);
                set.PgTypes.Add(pgType);
                types.Add(reader.GetFieldType(i));
            }
            if (keep.Count == 0)
            {
                while (reader.Read()) { }
                return null;
            }
            while (reader.Read())
            {
                object[] row = new object[keep.Count];
                for (int k = 0; k < keep.Count; k++)
                {
                    int i = keep[k];
                    if (reader.IsDBNull(i)) { row[k] = DBNull.Value; continue; }
                    object v;
                    try { v = reader.GetValue(i); }
                    catch (Exception) { v = reader.GetFieldValue<string>(i); }
                    if (v is DateOnly d) v = d.ToDateTime(TimeOnly.MinValue);
                    else if (v is TimeOnly t) v = t.ToTimeSpan();
                    row[k] = v;
                }
                set.Rows.Add(row);
            }
            for (int k = 0; k < keep.Count; k++)
                set.Columns.Add(ColumnFor(reader.GetName(keep[k]), set.PgTypes[k], types[k], set.Rows, k));
            return set;
        }

        /// <summary>Tipo TDS de una columna según su tipo en PostgreSQL (correspondencia de tipos de TdsTypes.cs).</summary>
        private static TdsColumn ColumnFor(string name, string pgType, Type clr, List<object[]> rows, int k)
        {
            var c = new TdsColumn { Name = name };
            if (clr == typeof(int)) { c.Kind = TdsKind.Int; c.Size = 4; }
            else if (clr == typeof(long)) { c.Kind = TdsKind.Int; c.Size = 8; }
            else if (clr == typeof(short)) { c.Kind = TdsKind.Int; c.Size = 2; }
            else if (clr == typeof(byte)) { c.Kind = TdsKind.Int; c.Size = 1; }
            else if (clr == typeof(bool)) c.Kind = TdsKind.Bit;
            else if (clr == typeof(double)) { c.Kind = TdsKind.Float; c.Size = 8; }
            else if (clr == typeof(float)) { c.Kind = TdsKind.Float; c.Size = 4; }
            else if (clr == typeof(decimal))
            {
                c.Kind = TdsKind.Decimal;
                // SQL Server reports the declared precision and scale, but here the scale comes
                // from the values read. It is capped so that integer digits plus scale fit in 28:
                // rows 12.50 and 3.125 give scale 3 and 2 integer digits, so Scale is 3. With no
                // non-null rows it stays 0.
                int scale = 0, intDigits = 1;
                foreach (object[] r in rows)
                {
                    if (!(r[k] is decimal d)) continue;
                    scale = Math.Max(scale, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                    decimal whole = Math.Truncate(Math.Abs(d));
                    intDigits = Math.Max(intDigits, whole == 0 ? 1 : whole.ToString(CultureInfo.InvariantCulture).Length);
                }
                c.Scale = (byte)Math.Max(0, Math.Min(scale, 28 - intDigits));
            }
            else if (clr == typeof(DateTime) || clr == typeof(DateOnly))
            {
                if (pgType == "date") c.Kind = TdsKind.Date;
                else if (pgType.StartsWith("timestamp with time zone")) c.Kind = TdsKind.DateTimeOffset;
                else c.Kind = TdsKind.DateTime2;
                // Each date and time column gets scale 7, whatever precision the PostgreSQL column
                // has, unlike SQL Server, which reports the declared scale.
                c.Scale = 7;
            }
            else if (clr == typeof(DateTimeOffset)) { c.Kind = TdsKind.DateTimeOffset; c.Scale = 7; }
            else if ((clr == typeof(TimeSpan) || clr == typeof(TimeOnly)) && pgType.StartsWith("time")) { c.Kind = TdsKind.Time; c.Scale = 7; }
            else if (clr == typeof(Guid)) c.Kind = TdsKind.Guid;
            else if (clr == typeof(byte[]))
            {
                c.Kind = TdsKind.VarBinary;
                // The length is chosen from the data: 8000 unless some value is longer, then -1
                // (max). SQL Server would report the declared length instead. Text below works the
                // same way with 4000.
                c.Size = rows.Any(r => r[k] is byte[] b && b.Length > 8000) ? -1 : 8000;
            }
            else
            {
                c.Kind = TdsKind.NVarChar;
                c.Size = rows.Any(r => !(r[k] is DBNull) && TdsColumn.AsString(r[k]).Length > 4000) ? -1 : 4000;
            }
            return c;
        }

        /// <summary>
        /// Por omisión el valor va como texto sin tipo (PostgreSQL lo infiere por el contexto, así una
        /// firma integer/varchar/date acepta lo que mande el código); con typed, con el tipo del cliente.
        /// </summary>
        private static NpgsqlParameter ToNpgsql(TdsParam p, bool typed)
        {
            object v = p.Value;
            if (v == null || v is DBNull)
                return typed ? new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = PgType(p) }
                             : new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = NpgsqlDbType.Unknown };
            if (!typed)
                return new NpgsqlParameter { Value = ToText(v), NpgsqlDbType = NpgsqlDbType.Unknown };
            NpgsqlDbType type = PgType(p);
            if (v is DateTimeOffset dto && type == NpgsqlDbType.TimestampTz) v = dto.ToUniversalTime();
            if (v is byte b8) v = (short)b8;
            if (v is string s && type == NpgsqlDbType.Numeric) v = decimal.Parse(s, CultureInfo.InvariantCulture);
            if (v is string str) v = str.Replace("\0", "");
            return new NpgsqlParameter { Value = v, NpgsqlDbType = type };
        }

        private static NpgsqlDbType PgType(TdsParam p)
        {
            TdsColumn c = TdsColumn.ForParam(p.Type);
            switch (c.Kind)
            {
                case TdsKind.Int: return c.Size <= 2 ? NpgsqlDbType.Smallint : c.Size == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Bigint;
                case TdsKind.Bit: return NpgsqlDbType.Boolean;
                case TdsKind.Float: return c.Size == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double;
                case TdsKind.Decimal: case TdsKind.Money: return NpgsqlDbType.Numeric;
                case TdsKind.DateTime: case TdsKind.DateTime2: return NpgsqlDbType.Timestamp;
                case TdsKind.Date: return NpgsqlDbType.Date;
                case TdsKind.Time: return NpgsqlDbType.Time;
                case TdsKind.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                case TdsKind.Guid: return NpgsqlDbType.Uuid;
                case TdsKind.VarBinary: return NpgsqlDbType.Bytea;
                default: return NpgsqlDbType.Text;
            }
        }

        private static string ToText(object v)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (v)
            {
                case string s: return s.Replace("\0", "");
                case bool b: return b ? "1" : "0";
                case DateTime dt: return dt.ToString("yyyy-MM-dd HH:mm:ss.fffffff", inv);
                case DateTimeOffset dto: return dto.ToString("yyyy-MM-dd HH:mm:ss.fffffffzzz", inv);
                case TimeSpan ts: return ((int)ts.TotalHours).ToString("00", inv) + ts.ToString(@"\:mm\:ss\.fffffff", inv);
                case Guid g: return g.ToString("D");
                case byte[] bytes: return "\\x" + Convert.ToHexString(bytes);
                case double d: return d.ToString("R", inv);
                case float f: return f.ToString("R", inv);
                default: return Convert.ToString(v, inv);
            }
        }

        /// <summary>Error de PostgreSQL → número de SQL Server que el código comprueba.</summary>
        public static TdsError Translate(PostgresException ex)
        {
            string detail = string.IsNullOrEmpty(ex.Detail) ? string.Empty : " " + ex.Detail;
            switch (ex.SqlState)
            {
                case "P0001": return new TdsError(50000, ex.MessageText);
                // Every unique violation maps to 2601 (duplicate key in a unique index), while SQL
                // Server raises 2627 for a PRIMARY KEY or UNIQUE constraint. Code that checks only
                // 2627 does not see these errors.
                case "23505": return new TdsError(2601, "Cannot insert duplicate key row. " + ex.MessageText + "." + detail);
                case "23503": return new TdsError(547, "The statement conflicted with a FOREIGN KEY constraint. " + ex.MessageText + "." + detail);
                case "23502": return new TdsError(515, "Cannot insert the value NULL. " + ex.MessageText + ".");
                // Any undefined function or operator, not just a missing procedure, comes back as
                // 2812 here.
                case "42883": return new TdsError(2812, ex.MessageText + (string.IsNullOrEmpty(ex.Hint) ? "" : " " + ex.Hint));
                case "42P01": return new TdsError(208, "Invalid object name. " + ex.MessageText + ".");
                case "42703": return new TdsError(207, "Invalid column name. " + ex.MessageText + ".");
                case "22012": return new TdsError(8134, "Divide by zero error encountered.");
                case "40P01": return new TdsError(1205, ex.MessageText);
                // SQLSTATEs not listed above become 50001, with the PostgreSQL SQLSTATE in
                // brackets, where SQL Server would give its own error number.
                default: return new TdsError(50001, "[" + ex.SqlState + "] " + ex.MessageText + detail);
            }
        }
    }
}
