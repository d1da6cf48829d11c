// Sustituye a SQL Server: traduce el texto T-SQL que manda el código (lotes y sp_executesql) al
// dialecto de PostgreSQL: corchetes, TOP, ISNULL, GETDATE, COUNT, LIKE, SET de sesión, variables @x, tablas ##globales y
// la grafía de las columnas (ver README.md, "La base de datos: sustituto de SQL Server sobre PostgreSQL").
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServer
{
    /// <summary>Una sentencia lista para PostgreSQL, con sus variables en el orden de $1, $2...</summary>
    internal sealed class PgStatement
    {
        public string Sql;
        public List<string> Variables = new List<string>();
        public HashSet<int> NeedsType = new HashSet<int>();
    }

    internal static class SqlTranslator
    {
        private enum K { Str, QIdent, Var, Num, Ident, Sym }

        private sealed class Tok
        {
            public K Kind;
            public string Text;      // identificador sin corchetes/comillas; literal ya en forma PostgreSQL
            public bool Space;       // había espacio o comentario antes
            public bool Bracketed;
            public string Upper { get { return Kind == K.Ident ? Text.ToUpperInvariant() : null; } }
            public bool Is(string word) { return Kind == K.Ident && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
            public bool IsSym(string s) { return Kind == K.Sym && Text == s; }
        }

        // Palabras que nunca se toman por columna: las reservadas de T-SQL (allí una columna con ese
        // nombre sólo se escribe entre corchetes, y los corchetes sí se resuelven) y algunas de SQL.
        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ADD","ALL","ALTER","AND","ANY","AS","ASC","AUTHORIZATION","BACKUP","BEGIN","BETWEEN","BREAK","BROWSE","BULK",
            "BY","CASCADE","CASE","CHECK","CHECKPOINT","CLOSE","CLUSTERED","COALESCE","COLLATE","COLUMN","COMMIT",
            "COMPUTE","CONSTRAINT","CONTAINS","CONTINUE","CONVERT","CREATE","CROSS","CURRENT","CURRENT_DATE",
            "CURRENT_TIME","CURRENT_TIMESTAMP","CURRENT_USER","CURSOR","DATABASE","DEALLOCATE","DECLARE","DEFAULT",
            "DELETE","DENY","DESC","DISTINCT","DISTRIBUTED","DOUBLE","DROP","ELSE","END","ESCAPE","EXCEPT","EXEC",
            "EXECUTE","EXISTS","EXIT","EXTERNAL","FETCH","FILE","FILLFACTOR","FOR","FOREIGN","FREETEXT","FROM","FULL",
            "FUNCTION","GOTO","GRANT","GROUP","HAVING","HOLDLOCK","IDENTITY","IF","IN","INDEX","INNER","INSERT",
            "INTERSECT","INTO","IS","JOIN","KEY","KILL","LEFT","LIKE","LINENO","MERGE","NATIONAL","NOCHECK",
            "NONCLUSTERED","NOT","NULL","NULLIF","OF","OFF","OFFSETS","ON","OPEN","OPTION","OR","ORDER","OUTER","OVER",
            "PERCENT","PIVOT","PLAN","PRIMARY","PRINT","PROC","PROCEDURE","PUBLIC","RAISERROR","READ","REFERENCES",
            "REPLICATION","RESTORE","RESTRICT","RETURN","REVERT","REVOKE","RIGHT","ROLLBACK","ROWCOUNT","RULE","SAVE",
            "SCHEMA","SELECT","SESSION_USER","SET","SETUSER","SHUTDOWN","SOME","STATISTICS","SYSTEM_USER","TABLE",
            "TABLESAMPLE","TEXTSIZE","THEN","TO","TOP","TRAN","TRANSACTION","TRIGGER","TRUNCATE","UNION","UNIQUE",
            "UNPIVOT","UPDATE","USE","USER","VALUES","VARYING","VIEW","WAITFOR","WHEN","WHERE","WHILE","WITH",
            "ILIKE","LIMIT","OFFSET","TRUE","FALSE","APPLY","PARTITION","LATERAL","USING","RETURNING","CALL","NULLS",
            "FIRST","LAST","RETURNS","LANGUAGE","INOUT","OUT"
        };

        // Palabras tras las que viene el nombre de un objeto (tabla, vista, función).
        private static readonly HashSet<string> ObjectIntro = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "FROM","JOIN","UPDATE","INTO","TABLE","APPLY","CALL"
        };

        private static readonly HashSet<string> SystemVariables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ROWCOUNT","IDENTITY","ERROR","TRANCOUNT","VERSION","SPID","FETCH_STATUS","SERVERNAME","DATEFIRST","LANGUAGE"
        };

        private static readonly HashSet<string> StatementStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT","INSERT","UPDATE","DELETE","WITH","EXEC","EXECUTE","MERGE","DECLARE","IF","BEGIN","CREATE","ALTER",
            "DROP","TRUNCATE","CALL","VALUES"
        };

        // Tipos de T-SQL dentro de CAST(... AS tipo).
        private static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "nvarchar", "varchar" }, { "nchar", "char" }, { "ntext", "text" }, { "datetime", "timestamp" },
            { "datetime2", "timestamp" }, { "smalldatetime", "timestamp" }, { "bit", "boolean" }, { "tinyint", "smallint" },
            { "uniqueidentifier", "uuid" }, { "money", "numeric(19,4)" }, { "smallmoney", "numeric(10,4)" },
            { "varbinary", "bytea" }, { "image", "bytea" }, { "float", "double precision" }, { "datetimeoffset", "timestamptz" }
        };

        /// <summary>
        /// Traduce un lote. columns: grafía de las columnas de la base con mayúsculas, por nombre en minúsculas y por su grafía exacta ("=" + nombre).
        /// </summary>
        public static List<PgStatement> Translate(string sql, IReadOnlyDictionary<string, string> columns)
        {
            var result = new List<PgStatement>();
            foreach (List<Tok> stmt in Split(Tokenize(sql)))
            {
                List<Tok> body = DropSessionSets(stmt);
                if (body.Count == 0)
                    continue;
                result.Add(Emit(body, columns));
            }
            return result;
        }

        public static string LowerAscii(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
                sb.Append(c >= 'A' && c <= 'Z' ? (char)(c + 32) : c);
            return sb.ToString();
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        // ---------------------------------------------------------------- léxico

        private static List<Tok> Tokenize(string s)
        {
            var toks = new List<Tok>();
            int i = 0, n = s.Length;
            bool space = false;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { space = true; i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-')
                {
                    while (i < n && s[i] != '\n') i++;
                    space = true; continue;
                }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                    space = true; continue;
                }
                var t = new Tok { Space = space };
                space = false;
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    int start = c == '\'' ? i : i + 1;
                    int j = start + 1;
                    var sb = new StringBuilder("'");
                    while (j < n)
                    {
                        if (s[j] == '\'')
                        {
                            if (j + 1 < n && s[j + 1] == '\'') { sb.Append("''"); j += 2; continue; }
                            break;
                        }
                        sb.Append(s[j]); j++;
                    }
                    sb.Append('\'');
                    t.Kind = K.Str; t.Text = sb.ToString(); i = j + 1;
                }
                else if (c == '$' && DollarTag(s, i) != null)
                {
                    // Texto entre $etiqueta$ de PostgreSQL (cuerpos de funciones): va tal cual.
                    string tag = DollarTag(s, i);
                    int end = s.IndexOf(tag, i + tag.Length, StringComparison.Ordinal);
                    end = end < 0 ? n : end + tag.Length;
                    t.Kind = K.Str; t.Text = s.Substring(i, end - i); i = end;
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    int j = i + 1;
                    var sb = new StringBuilder();
                    while (j < n)
                    {
                        if (s[j] == close)
                        {
                            if (j + 1 < n && s[j + 1] == close) { sb.Append(close); j += 2; continue; }
                            break;
                        }
                        sb.Append(s[j]); j++;
                    }
                    t.Kind = K.QIdent; t.Text = sb.ToString(); t.Bracketed = c == '['; i = j + 1;
                }
                else if (c == '@')
                {
                    int j = i + 1;
                    while (j < n && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@' || s[j] == '#' || s[j] == '$')) j++;
                    t.Kind = K.Var; t.Text = s.Substring(i, j - i); i = j;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int j = i;
                    while (j < n && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                    if (j < n && (s[j] == 'e' || s[j] == 'E') && j + 1 < n && (char.IsDigit(s[j + 1]) || s[j + 1] == '-' || s[j + 1] == '+'))
                    {
                        j += 2;
                        while (j < n && char.IsDigit(s[j])) j++;
                    }
                    t.Kind = K.Num; t.Text = s.Substring(i, j - i); i = j;
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    int j = i;
                    while (j < n && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '#' || s[j] == '$')) j++;
                    t.Kind = K.Ident; t.Text = s.Substring(i, j - i); i = j;
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : null;
                    if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "::" || two == "||")
                    {
                        t.Text = two; i += 2;
                    }
                    else
                    {
                        t.Text = c.ToString(); i++;
                    }
                    t.Kind = K.Sym;
                }
                toks.Add(t);
            }
            return toks;
        }

        private static string DollarTag(string s, int i)
        {
            int j = i + 1;
            while (j < s.Length && (char.IsLetter(s[j]) || s[j] == '_')) j++;
            return j < s.Length && s[j] == '$' ? s.Substring(i, j - i + 1) : null;
        }

        private static IEnumerable<List<Tok>> Split(List<Tok> toks)
        {
            var current = new List<Tok>();
            int depth = 0;
            foreach (Tok t in toks)
            {
                if (t.IsSym("(")) depth++;
                else if (t.IsSym(")")) depth--;
                // Statements are split only at a ";" outside parentheses, unlike SQL Server, which
                // also accepts statements with no separator. "SELECT 1 SELECT 2" therefore stays
                // one statement here.
                if (depth == 0 && t.IsSym(";"))
                {
                    yield return current;
                    current = new List<Tok>();
                    continue;
                }
                current.Add(t);
            }
            yield return current;
        }

        /// <summary>Quita las sentencias SET de sesión (SET DATEFORMAT dmy, SET NOCOUNT ON...).</summary>
        private static List<Tok> DropSessionSets(List<Tok> stmt)
        {
            // Each leading SET is skipped together with every token up to the next word in
            // StatementStart. Session options such as NOCOUNT or DATEFORMAT, and a leading "SET @x
            // = ..." as well, have no effect here, unlike SQL Server, which applies them to the
            // session.
            int i = 0;
            while (i < stmt.Count && stmt[i].Is("SET"))
            {
                i++;
                while (i < stmt.Count && !(stmt[i].Kind == K.Ident && StatementStart.Contains(stmt[i].Text)))
                    i++;
            }
            return stmt.GetRange(i, stmt.Count - i);
        }

        // ---------------------------------------------------------------- traducción

        private sealed class Paren
        {
            public bool Cast;
            public bool Count;
            public bool ObjectCall; // paréntesis de una función o subconsulta en FROM: tras él puede venir un alias
            public string Limit;   // TOP n pendiente para el SELECT dentro de este paréntesis
            public bool Apply;     // subconsulta de OUTER APPLY: tras ella y su alias va ON true
        }

        private static PgStatement Emit(List<Tok> t, IReadOnlyDictionary<string, string> columns)
        {
            var st = new PgStatement();
            var vars = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            // Alias definidos con AS: conservan la grafía escrita y ganan a las columnas de la base.
            var aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            {
                int castDepth = 0; var castStack = new Stack<bool>();
                for (int i = 0; i < t.Count; i++)
                {
                    if (t[i].IsSym("(")) castStack.Push(i > 0 && (t[i - 1].Is("CAST") || t[i - 1].Is("TRY_CAST")));
                    else if (t[i].IsSym(")") && castStack.Count > 0) castStack.Pop();
                    bool inCast = castStack.Count > 0 && castStack.Peek();
                    if (!inCast && t[i].Is("AS") && i + 1 < t.Count && (t[i + 1].Kind == K.Ident || t[i + 1].Kind == K.QIdent)
                        && !(t[i + 1].Kind == K.Ident && Keywords.Contains(t[i + 1].Text)))
                        aliases[t[i + 1].Text] = t[i + 1].Text;
                }
            }

            var sb = new StringBuilder();
            var parens = new Stack<Paren>();
            var top = new Paren();          // nivel de la sentencia
            bool objectPos = false;         // esperando nombre de objeto tras FROM/JOIN/...
            bool aliasPos = false;          // justo después de un nombre de objeto
            bool pendingCount = false, pendingCast = false, pendingObjectCall = false;
            bool pendingApply = false, applyOn = false; // OUTER APPLY → LEFT JOIN LATERAL (...) alias ON true

            Action<string, bool> put = (text, space) =>
            {
                if (space && sb.Length > 0) sb.Append(' ');
                sb.Append(text);
            };

            for (int i = 0; i < t.Count; i++)
            {
                Tok tok = t[i];
                Tok prev = i > 0 ? t[i - 1] : null;
                Tok next = i + 1 < t.Count ? t[i + 1] : null;
                Paren cur = parens.Count > 0 ? parens.Peek() : top;

                if (tok.Kind == K.Sym)
                {
                    bool wasObject = objectPos;
                    objectPos = false;
                    if (tok.Text == "(")
                    {
                        parens.Push(new Paren { Cast = pendingCast, Count = pendingCount, ObjectCall = wasObject || pendingObjectCall, Apply = pendingApply });
                        pendingCast = pendingCount = pendingObjectCall = pendingApply = false;
                        aliasPos = false;
                        put("(", tok.Space);
                        continue;
                    }
                    if (tok.Text == ")")
                    {
                        Paren closing = parens.Count > 0 ? parens.Pop() : top;
                        if (closing.Limit != null) put("LIMIT " + closing.Limit, true);
                        put(")", tok.Space);
                        if (closing.Count && !(next != null && next.Is("OVER")))
                            sb.Append("::int");
                        aliasPos = closing.ObjectCall;
                        if (closing.Apply)
                        {
                            bool alias = next != null && (next.Is("AS") || ((next.Kind == K.Ident || next.Kind == K.QIdent) && !(next.Kind == K.Ident && Keywords.Contains(next.Text))));
                            if (alias) applyOn = true; else put("ON true", true);
                        }
                        continue;
                    }
                    if (tok.Text == "." && wasObject)
                    {
                        put(".", tok.Space);
                        objectPos = true;
                        continue;
                    }
                    aliasPos = false;
                    if (tok.Text == "+" && ((prev != null && prev.Kind == K.Str) || (next != null && next.Kind == K.Str)))
                    {
                        put("||", tok.Space);
                        continue;
                    }
                    put(tok.Text, tok.Space);
                    continue;
                }

                if (tok.Kind == K.Str || tok.Kind == K.Num)
                {
                    objectPos = aliasPos = false;
                    put(tok.Text, tok.Space);
                    continue;
                }

                if (tok.Kind == K.Var)
                {
                    objectPos = aliasPos = false;
                    // @@ROWCOUNT y demás variables del sistema pasan tal cual; otro nombre con @@ es un parámetro
                    // (SQL Server los acepta: RecepcionSinOCService manda @@IdRecepcionSinOC).
                    if (tok.Text.StartsWith("@@") && SystemVariables.Contains(tok.Text.Substring(2)))
                    {
                        put(tok.Text, tok.Space);
                        continue;
                    }
                    string name = tok.Text.Substring(1);
                    if (!vars.TryGetValue(name, out int index))
                    {
                        st.Variables.Add(name);
                        index = st.Variables.Count;
                        vars[name] = index;
                    }
                    if (next != null && next.Is("IS"))
                        st.NeedsType.Add(index);
                    put("$" + index, tok.Space);
                    continue;
                }

                // Identificadores (sueltos, entre corchetes o comillas).
                string upper = tok.Kind == K.Ident ? tok.Text.ToUpperInvariant() : null;
                bool isKeyword = tok.Kind == K.Ident && Keywords.Contains(tok.Text);
                bool callFollows = next != null && next.IsSym("(");

                if ((tok.Kind == K.Ident || tok.Kind == K.QIdent) && !isKeyword && IsXmlValue(t, i) && !(prev != null && prev.IsSym(".")))
                {
                    // Columna.value('xpath', 'tipo') de los tipos xml → xpath de PostgreSQL; NULL si no hay nodo.
                    string col = columns.TryGetValue("=" + tok.Text, out string colName) || columns.TryGetValue(LowerAscii(tok.Text), out colName) ? Quote(colName) : tok.Text;
                    string path = t[i + 4].Text, type = t[i + 6].Text.Trim('\'').Trim();
                    int paren = type.IndexOf('(');
                    string baseType = paren < 0 ? type : type.Substring(0, paren), mapped;
                    if (TypeNames.TryGetValue(baseType, out mapped))
                        type = mapped + (paren < 0 ? "" : type.Substring(paren));
                    type = type.Replace("varchar(max)", "text");
                    put("CASE WHEN xpath_exists(" + path + ", " + col + "::xml) THEN cast((xpath('string(' || " + path + " || ')', "
                        + col + "::xml))[1]::text as " + type + ") END", tok.Space);
                    i += 7;
                    continue;
                }

                if (tok.Kind == K.Ident && tok.Text.StartsWith("##"))
                {
                    // Tabla temporal global (##nombre): tabla común del esquema tds_global, visible para todas las sesiones.
                    put("tds_global." + LowerAscii(tok.Text.Substring(2)), tok.Space);
                    objectPos = false;
                    aliasPos = true;
                    continue;
                }

                if (upper == "TOP" && prev != null && (prev.Is("SELECT") || prev.Is("DISTINCT") || prev.Is("ALL")))
                {
                    // TOP n | TOP (expr) → LIMIT al cerrar este SELECT.
                    int j = i + 1;
                    string limit;
                    if (j < t.Count && t[j].IsSym("("))
                    {
                        int depth = 0; var lb = new StringBuilder();
                        for (; j < t.Count; j++)
                        {
                            if (t[j].IsSym("(")) depth++;
                            if (t[j].IsSym(")")) depth--;
                            lb.Append(t[j].Kind == K.Var ? t[j].Text : t[j].Text);
                            if (depth == 0) break;
                        }
                        limit = lb.ToString();
                    }
                    else
                        limit = j < t.Count ? t[j].Text : "0";
                    cur.Limit = limit;
                    i = j;
                    // PERCENT is dropped, so "TOP 10 PERCENT" becomes LIMIT 10 and gives at most
                    // ten rows. SQL Server gives that percentage of the result instead.
                    if (i + 1 < t.Count && t[i + 1].Is("PERCENT")) i++;
                    continue;
                }

                if (upper == "OUTER" && next != null && next.Is("APPLY"))
                {
                    put("LEFT JOIN LATERAL", tok.Space);
                    i++;
                    objectPos = pendingApply = true;
                    aliasPos = false;
                    continue;
                }
                if (upper == "CROSS" && next != null && next.Is("APPLY"))
                {
                    put("CROSS JOIN LATERAL", tok.Space);
                    i++;
                    objectPos = true;
                    aliasPos = false;
                    continue;
                }
                if (upper == "WITH" && next != null && next.IsSym("(") && i + 3 < t.Count && (t[i + 2].Is("NOLOCK") || t[i + 2].Is("READUNCOMMITTED")) && t[i + 3].IsSym(")"))
                {
                    // The WITH (NOLOCK) or WITH (READUNCOMMITTED) hint is removed without
                    // replacement. SQL Server reads uncommitted rows under it, while PostgreSQL
                    // never gives dirty reads, so the query sees only committed data.
                    i += 3;
                    continue;
                }
                if (tok.Kind == K.Ident && !isKeyword && callFollows && !objectPos && !(prev != null && prev.IsSym(".")))
                {
                    // Funciones de T-SQL sin equivalente directo.
                    switch (upper)
                    {
                        case "ISNULL": put("coalesce", tok.Space); continue;
                        // PostgreSQL length counts the trailing spaces of a text or varchar value,
                        // unlike SQL Server LEN, which leaves them out. LEN('ab  ') gives 2 in SQL
                        // Server and 4 here.
                        case "LEN": put("length", tok.Space); continue;
                        case "GETDATE":
                        case "SYSDATETIME":
                            // localtimestamp and now() give the start time of the current
                            // PostgreSQL transaction. Every GETDATE, SYSDATETIME, GETUTCDATE or
                            // SYSUTCDATETIME in one transaction therefore returns the same value,
                            // while SQL Server evaluates them for each statement. Only the
                            // empty-argument form is rewritten.
                            if (i + 2 < t.Count && t[i + 2].IsSym(")")) { put("localtimestamp", tok.Space); i += 2; continue; }
                            break;
                        case "GETUTCDATE":
                        case "SYSUTCDATETIME":
                            if (i + 2 < t.Count && t[i + 2].IsSym(")")) { put("(now() at time zone 'utc')", tok.Space); i += 2; continue; }
                            break;
                        case "COUNT":
                            pendingCount = true; put("count", tok.Space); continue;
                        case "CAST":
                        case "TRY_CAST":
                            pendingCast = true; put("cast", tok.Space); continue;
                    }
                    put(tok.Kind == K.Ident ? tok.Text : Quote(tok.Text), tok.Space);
                    continue;
                }

                if (tok.Kind == K.Ident && upper == "DELETE" && next != null && !next.Is("FROM"))
                {
                    put("DELETE FROM", tok.Space);
                    objectPos = true;
                    continue;
                }

                if (isKeyword)
                {
                    aliasPos = false;
                    // SQL Server compara texto sin distinguir mayúsculas (intercalación CI).
                    put(upper == "LIKE" ? "ILIKE" : tok.Text, tok.Space);
                    objectPos = ObjectIntro.Contains(tok.Text);
                    if (upper == "AS" && cur.Cast)
                        TranslateCastType(t, ref i, put);
                    continue;
                }

                if (objectPos && IsFourPartName(t, i))
                {
                    // [servidor].Base.Esquema.Objeto (servidor enlazado): el objeto del esquema base_esquema de esta base.
                    put(Quote(LowerAscii(t[i + 2].Text + "_" + t[i + 4].Text)) + ".", tok.Space);
                    // The server part is never emitted. [SRV].Ventas.dbo.Clientes becomes
                    // "ventas_dbo". here, and objectPos stays true, so Clientes is written next as
                    // the object name. It is read from this PostgreSQL base, not from a linked
                    // server as in SQL Server.
                    i += 5;
                    continue;
                }

                if (objectPos)
                {
                    // Nombre de objeto: minúsculas, como PostgreSQL pliega los nombres sin comillas.
                    put(tok.Kind == K.Ident ? tok.Text : Quote(LowerAscii(tok.Text)), tok.Space);
                    bool more = next != null && next.IsSym(".");
                    objectPos = more;
                    aliasPos = !more && !callFollows;
                    pendingObjectCall = callFollows;
                    continue;
                }

                if (aliasPos)
                {
                    // Alias de tabla sin AS (FROM dbo.Sucursales S): se deja como está.
                    aliasPos = false;
                    put(tok.Kind == K.Ident ? tok.Text : Quote(tok.Text), tok.Space);
                    if (applyOn) { put("ON true", true); applyOn = false; }
                    continue;
                }

                if (prev != null && prev.Is("AS"))
                {
                    put(Quote(tok.Text), tok.Space);
                    if (applyOn) { put("ON true", true); applyOn = false; }
                    continue;
                }

                string spelled;
                if (callFollows)
                {
                    put(tok.Kind == K.Ident ? tok.Text : Quote(LowerAscii(tok.Text)), tok.Space);
                    continue;
                }
                if (next != null && next.IsSym("."))
                {
                    // Calificador (alias de tabla o esquema).
                    if (aliases.TryGetValue(tok.Text, out spelled)) put(Quote(spelled), tok.Space);
                    else put(tok.Kind == K.Ident ? tok.Text : Quote(LowerAscii(tok.Text)), tok.Space);
                    continue;
                }

                if (aliases.TryGetValue(tok.Text, out spelled) || columns.TryGetValue("=" + tok.Text, out spelled) || columns.TryGetValue(LowerAscii(tok.Text), out spelled))
                    put(Quote(spelled), tok.Space);
                else if (tok.Kind == K.Ident)
                    put(tok.Text, tok.Space);
                else
                    put(Quote(tok.Text), tok.Space);
            }

            if (top.Limit != null)
                put("LIMIT " + top.Limit, true);
            st.Sql = sb.ToString();
            return st;
        }

        /// <summary>¿Empieza en i la forma columna.value('xpath', 'tipo')?</summary>
        private static bool IsXmlValue(List<Tok> t, int i)
        {
            return i + 7 < t.Count && t[i + 1].IsSym(".") && t[i + 2].Is("value") && t[i + 3].IsSym("(") && t[i + 4].Kind == K.Str
                && t[i + 5].IsSym(",") && t[i + 6].Kind == K.Str && t[i + 7].IsSym(")");
        }

        /// <summary>¿Empieza en i un nombre de cuatro partes servidor.base.esquema.objeto?</summary>
        private static bool IsFourPartName(List<Tok> t, int i)
        {
            if (i + 6 >= t.Count)
                return false;
            for (int k = 0; k < 7; k += 2)
                if ((t[i + k].Kind != K.Ident && t[i + k].Kind != K.QIdent) || (k < 6 && !t[i + k + 1].IsSym(".")))
                    return false;
            return true;
        }

        /// <summary>Tras AS dentro de CAST: tipo de T-SQL → tipo de PostgreSQL; (max) se quita.</summary>
        private static void TranslateCastType(List<Tok> t, ref int i, Action<string, bool> put)
        {
            if (i + 1 >= t.Count || (t[i + 1].Kind != K.Ident && t[i + 1].Kind != K.QIdent))
                return;
            Tok type = t[++i];
            string mapped;
            if (!TypeNames.TryGetValue(type.Text, out mapped))
                mapped = type.Text;
            bool hasMax = i + 3 < t.Count && t[i + 1].IsSym("(") && t[i + 2].Is("MAX") && t[i + 3].IsSym(")");
            if (hasMax)
            {
                i += 3;
                if (mapped == "varchar") mapped = "text";
            }
            else if (mapped == "bytea" || mapped.StartsWith("numeric(") || mapped == "double precision")
            {
                // Quita la longitud que PostgreSQL no admite en estos tipos.
                if (i + 1 < t.Count && t[i + 1].IsSym("("))
                {
                    while (i + 1 < t.Count && !t[i + 1].IsSym(")")) i++;
                    // The length in parentheses is skipped for bytea, the money types and double
                    // precision. CAST(x AS varbinary(4)) therefore keeps every byte, while SQL
                    // Server truncates to four. CAST(x AS float(24)) becomes double precision,
                    // while SQL Server gives real.
                    i++;
                }
            }
            put(mapped, true);
        }
    }
}
