using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Translator
{
    /// <summary>Información de los parámetros</summary>
    public class ParameterInfo : TrackableItem
    {
        #region Atributos
        /// <summary>Identificador</summary>
        public int ID { get; set; }

        /// <summary>Nombre del campo</summary>
        public string Field { get; set; }

        /// <summary>Etiqueta</summary>
        public string Label { get; set; }

        /// <summary>Valor por default</summary>
        public string DefaultValue { get; set; }

        /// <summary>Expresión regular</summary>
        public string Regex { get; set; }

        /// <summary>Indica si el campo se debe de ocultar</summary>
        public bool Hidden { get; set; }

        /// <summary>Tipo de dato</summary>
        public string Type { get; set; }

        /// <summary>Datos</summary>
        public string Value { get; set; }
        #endregion       
    }
}
