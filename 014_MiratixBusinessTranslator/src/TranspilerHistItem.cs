using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Translator
{
    /// <summary>Información histórico de transpilador</summary>
    public class TranspilerHistItem
    {
        #region Atributos
        /// <summary>Identificador del registro</summary>
        public int IdTranspilerHist { get; set; }

        /// <summary>Identificador del transpilador</summary>
        public int IdTranspiler { get; set; }

        /// <summary>Referencia de ejecución</summary>
        public string Referencia { get; set; }
        
        /// <summary>Resultado</summary>
        public string Result { get; set; }

        /// <summary>Tiempo de incio</summary>
        public DateTime StartTime { get; set; }

        /// <summary>Tiempo de fin</summary>
        public DateTime EndTime { get; set; }

        /// <summary>Constructor de la clase</summary>
        public TranspilerHistItem()
        {
            // Only the strings get defaults. StartTime and EndTime stay at DateTime.MinValue
            // unless they are filled from a history row.
            Referencia = string.Empty;
            Result = string.Empty;
        }
        #endregion

    }
}
