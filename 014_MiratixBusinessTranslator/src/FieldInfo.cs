using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Translator
{
    /// <summary>Información del campo del dataset</summary>
    public class FieldInfo : TrackableItem
    {
        #region Atributos
        /// <summary>Identificador del elemento</summary>
        public int ID { get; set; }

        /// <summary>Nombre del campo</summary>
        public string Name { get; set; }

        /// <summary>Campo a consultar</summary>
        public string Field { get; set; }

        /// <summary>Valor por default</summary>
        public string DefaultValue { get; set; }

        /// <summary>Orden de la columna</summary>
        public int OrderColumn { get; set; }

        /// <summary>Renglon inicial (aplica para archivo)</summary>
        public int StartRow { get; set; }

        /// <summary>Tipo de dato</summary>
        public string Type { get; set; }

        /// <summary>Columna inicial</summary>
        public int ColumnStart { get; set; }

        /// <summary>Columna final</summary>
        public int ColumnEnd { get; set; }

        /// <summary>Orden del resultado</summary>
        public int OrderResult { get; set; }
        #endregion

    }
}
