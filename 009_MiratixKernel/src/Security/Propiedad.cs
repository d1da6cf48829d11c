/*
 * Holds a named property value converted from text into a typed object according to a data type
 * name, plus a list type for sets of such values.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;

namespace Miratix.Kernel.Security
{
    internal class Propiedad
    {
        public Propiedad()
		{
		}
    }
    public class PropiedadValor
    {
        private string _PropertyName;
        public string PropertyName { get { return _PropertyName; } }
        private object _PropertyValue;
        public object PropertyValue { get { return _PropertyValue; } }
        string _DataType;

        /// <summary>
        /// The type name is matched case-insensitively. boolean, integer and decimal are parsed,
        /// and any other name returns the original text. Example: ("Boolean", "true") yields the
        /// bool true. Text that does not parse throws, which makes the constructor fail.
        /// </summary>
        private object GetValue(string dataType, string value)
        {
            switch (dataType.ToLower())
            {
                case "boolean":
                    return bool.Parse(value);
                case "string":
                    return value;
                case "integer":
                    return int.Parse(value);
                case "decimal":
                    return decimal.Parse(value);
                default:
                    return value;
            }
        }

        public PropiedadValor(string name, string value, string dataType)
        {
            _PropertyName = name;
            _DataType = dataType;
            _PropertyValue = GetValue(dataType, value);
        }
    }

    public class PropiedadValorCollection : List<PropiedadValor>
    {
        public PropiedadValorCollection()
        {
        }
    }
}
