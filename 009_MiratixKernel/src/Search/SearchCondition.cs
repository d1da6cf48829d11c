/*
 * Represents one search condition (a field, a comparison operator, a value and its .NET type) and
 * renders it as a bracketed WHERE-style fragment. ToString(false) emits a named parameter
 * placeholder derived from the field. ToString(true) inlines the value through FormatValue, which
 * quotes strings with LIKE wildcards, formats numbers in the invariant culture and wraps dates in
 * # marks. IsValidOperator gates both paths, so an incompatible operator and type pair throws
 * instead of producing a fragment. GetDbType, GetTypeName and GetOperatorName map the condition to
 * ADO.NET types and text tokens, and SetDbType, SetType and SetOperator map back; unrecognized
 * input to a setter leaves the property unchanged.
 */
using System;
using System.Data;
using System.Globalization;
using Miratix.Kernel.Serialization;
using Newtonsoft.Json;

namespace Miratix.Kernel.Search
{
    /// <summary>
    /// Almacena todos los tipos de condiciones para una búsqueda.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(SearchConditionConverter))]
    public class SearchCondition
    {
        /// <summary>
        /// ToString wraps this in brackets and derives the parameter name from it by replacing
        /// spaces with underscores.
        /// </summary>
        public string Field { get; set; }
        public ConditionOperator Operator { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// Drives quoting, operator validation and DbType mapping; only int, decimal, string,
        /// DateTime and bool are recognized, and any other type falls to the default branches.
        /// </summary>
        public Type ValueType { get; set; }

        /// <summary>
        /// Builds the literal text for ToString(true). Strings double every single quote so the
        /// value stays inside the quoted literal, and % is placed by operator: the value O'Brien
        /// gives '%O''Brien%' with Contenga and 'O''Brien%' with InicieCon. The string, date and
        /// fallback branches dereference Value, so a null Value throws there.
        /// </summary>
        private string FormatValue()
        {
            if (IsStringType(ValueType))
            {
                string text = Value.ToString().Replace("'", "''");
                if (Operator == ConditionOperator.InicieCon)
                    return "'" + text + "%'";
                else if (Operator == ConditionOperator.Contenga)
                    return "'%" + text + "%'";
                else if (Operator == ConditionOperator.TermineCon)
                    return "'%" + text + "'";
                else
                    return "'" + text + "'";
            }
            else if (IsNumericType(ValueType))
            {
                // The invariant culture keeps a point as the decimal separator, so 1.5m renders as
                // 1.5 whatever the thread culture.
                return Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
            else if (IsDateType(ValueType))
            {
                // Only the date part is kept, as yyyy-MM-dd between # delimiters, so the time of
                // day is dropped; the cast throws if Value is not a boxed DateTime.
                return "#" + ((DateTime)Value).ToString("yyyy-MM-dd") + "#";
            }
            else
                return Value.ToString();
        }

        /// <summary>
        /// Only int and decimal count as numeric; long, double and other numeric types fall through
        /// to the generic branches.
        /// </summary>
        private bool IsNumericType(Type type)
        {
            if (type == typeof(int) || type == typeof(decimal))
                return true;
            else
                return false;
        }

        private bool IsDateType(Type type)
        {
            return type == typeof(DateTime);
        }

        private bool IsStringType(Type type)
        {
            return type == typeof(string);
        }

        /// <summary>
        /// Ordering comparisons require a numeric or date type, InicieCon and Contenga require a
        /// string, and every other operator is accepted for any type.
        /// </summary>
        private bool IsValidOperator()
        {

            if (Operator == ConditionOperator.Mayor || 
                Operator == ConditionOperator.MayorIgual ||
                Operator == ConditionOperator.Menor ||
                Operator == ConditionOperator.MenorIgual)
                return IsNumericType(ValueType) || IsDateType(ValueType);

            else if (Operator == ConditionOperator.InicieCon || Operator == ConditionOperator.Contenga)
                return IsStringType(ValueType);

            else
                return true;
        }
        
        public override string ToString()
        {
            return ToString(false);
        }
        
        public string ToString(bool includeRealValues)
        {
            // Doubling ] keeps a field such as a]b inside one bracketed identifier: [a]]b].
            string where = "[" + Field.Replace("]", "]]") + "]";
            if (this.IsValidOperator())
            {
                where += " " + GetOperatorName() + " ";
                if (includeRealValues)
                    where += this.FormatValue();
                else
                {
                    // Only spaces are replaced, so a field with other punctuation, such as a]b,
                    // fails IsValidParameterName and throws.
                    string parameterName = Field.Replace(" ","_");
                    if (!IsValidParameterName(parameterName))
                        throw new InvalidOperationException("El campo " + Field + " no puede utilizarse como nombre de parámetro.");
                    where += "@" + parameterName;
                }
            }
            else
                throw new InvalidOperationException("El operador " + Operator.ToString() + " no puede utilizarse con el tipo " + ValueType.ToString());

            return where;
        }


        /// <summary>
        /// Accepts letters, digits and the characters _ @ # $, and rejects null or empty names.
        /// </summary>
        private static bool IsValidParameterName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '_' && c != '@' && c != '#' && c != '$')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Devuelve el tipo adecuado de System.Data.DbType, según el tipo de valor asignado a la condición.
        /// </summary>
        public DbType GetDbType()
        {
            // Unrecognized types default to String, matching the default of GetTypeName.
            if (ValueType == typeof(int))
                return DbType.Int32;
            else if (ValueType == typeof(decimal))
                return DbType.Decimal;
            else if (ValueType == typeof(string))
                return DbType.String;
            else if (ValueType == typeof(DateTime))
                return DbType.DateTime;
            else if (ValueType == typeof(bool))
                return DbType.Boolean;
            else
                return DbType.String;
        }

        /// <summary>
        /// Reverses GetDbType for Int32, Decimal, String and Boolean; any other DbType leaves
        /// ValueType as it was.
        /// </summary>
        internal void SetDbType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Int32:
                    ValueType = typeof(int);
                    break;
                case DbType.Decimal:
                    ValueType = typeof(decimal);
                    break;
                case DbType.String:
                    ValueType = typeof(string);
                    break;
                case DbType.Boolean:
                    ValueType = typeof(bool);
                    break;
            }
        }

        /// <summary>
        /// Produces the names SetType accepts, so GetTypeName followed by SetType restores
        /// ValueType for the five recognized types; any other type is named string.
        /// </summary>
        internal string GetTypeName()
        {
            if (ValueType == typeof(int))
                return "int";
            else if (ValueType == typeof(decimal))
                return "decimal";
            else if (ValueType == typeof(string))
                return "string";
            else if (ValueType == typeof(DateTime))
                return "datetime";
            else if (ValueType == typeof(bool))
                return "boolean";
            else
                return "string";
        }

        /// <summary>
        /// Supplies the token placed between field and value in ToString. The three text-matching
        /// operators all map to LIKE and differ only in where FormatValue puts %. Unknown operators
        /// yield an empty string.
        /// </summary>
        internal string GetOperatorName()
        {
            switch (Operator)
            {
                case ConditionOperator.Igual:
                    return "=";
                case ConditionOperator.Mayor:
                    return ">";
                case ConditionOperator.MayorIgual:
                    return ">=";
                case ConditionOperator.Menor:
                    return "<";
                case ConditionOperator.MenorIgual:
                    return "<=";
                case ConditionOperator.Diferente:
                    return "<>";
                case ConditionOperator.InicieCon:
                    return "LIKE";
                case ConditionOperator.Contenga:
                    return "LIKE";
                case ConditionOperator.TermineCon:
                    return "LIKE";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// ToUpper makes the match case-insensitive, so starts and Starts both select InicieCon;
        /// unmatched tokens leave Operator unchanged.
        /// </summary>
        internal void SetOperator(string operador)
        {
            switch (operador.ToUpper())
            {
                case "=":
                    Operator = ConditionOperator.Igual;
                    break;
                case ">":
                    Operator = ConditionOperator.Mayor;
                    break;
                case ">=":
                    Operator = ConditionOperator.MayorIgual;
                    break;
                case "<":
                    Operator = ConditionOperator.Menor;
                    break;
                case "<=":
                    Operator = ConditionOperator.MenorIgual;
                    break;
                case "<>":
                    Operator = ConditionOperator.Diferente;
                    break;
                case "STARTS":
                    Operator = ConditionOperator.InicieCon;
                    break;
                case "ENDS":
                    Operator = ConditionOperator.TermineCon;
                    break;
                case "CONTAINS":
                    Operator = ConditionOperator.Contenga;
                    break;
            }
        }

        /// <summary>
        /// Unlike SetOperator this match is case-sensitive: Int matches nothing and leaves
        /// ValueType unchanged.
        /// </summary>
        internal void SetType(string typeName)
        {
            switch (typeName)
            {
                case "int":
                    ValueType = typeof(int);
                    break;
                case "decimal":
                    ValueType = typeof(decimal);
                    break;
                case "string":
                    ValueType = typeof(string);
                    break;
                case "datetime":
                    ValueType = typeof(DateTime);
                    break;
                case "boolean":
                    ValueType = typeof(bool);
                    break;
            }
        }
    }
}
