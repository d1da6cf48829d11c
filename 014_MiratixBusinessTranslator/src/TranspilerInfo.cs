using Miratix.Kernel.Business;
using Miratix.Kernel.Custom;
using Newtonsoft.Json;
using System;

namespace Miratix.Business.Translator
{
    /// <summary>Información de transpilación</summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class TranspilerInfo : CatalogInfo
    {
        #region Atributos
        /// <summary>Nombre del transpilador</summary>
        [JsonProperty]
        public string Nombre { get; set; }

        /// <summary>Identificador del dataset de entrada</summary>
        [JsonProperty]
        public int IdDatasetInput { get; set; }

        /// <summary>Identificador del dataset de salida</summary>
        [JsonProperty]
        public int IdDatasetOutput { get; set; }

        /// <summary>Indica el XML con la información de entrada</summary>
        [JsonProperty]
        public string DataInput { get; set; }

        /// <summary>Indica el XML con la información de salida</summary>
        [JsonProperty]
        public string DataOuput { get; set; }

        /// <summary>Ensamblado para transpiladores customizados</summary>
        [JsonProperty]
        public int IdEnsambladoCustom { get; set; }

        /// <summary>Clase custom</summary>
        [JsonProperty]
        public string CustomClass { get; set; }

        /// <summary>Regresa la fecha de inicio</summary>
        public DateTime StartDate { get; set; }

        /// <summary>Regresa la fecha de fin</summary>
        public DateTime EndDate { get; set; }
        #endregion

        #region Propiedades
        /// <summary>Regresa el dataset de entrada</summary>
        public DatasetInfo DatasetInput { get; set; }

        /// <summary>Regresa el dataset de salida</summary>
        public DatasetInfo DatasetOutput { get; set; }

        /// <summary>Regresa el ensamblado customizado</summary>
        public EnsambladoInfo CustomEnsamblado { get; set; }

        /// <summary>Referencia del proceso de ejecución</summary>
        public string Referencia { get;  set; }

        /// <summary>Resultado</summary>
        public string Result { get; set; }
        #endregion

        #region Constructores
        /// <summary>Constructor de la clase</summary>
        public TranspilerInfo()
        {
            // DatasetInput, DatasetOutput and CustomEnsamblado start null. Transpiler loads the
            // datasets by id when they are null. CustomEnsamblado is set only by GetDetail, yet it
            // is needed whenever CustomClass is not empty.
            Nombre = string.Empty;
            DataInput = string.Empty;
            DataOuput = string.Empty;
            CustomClass = string.Empty;
            Referencia = string.Empty;
            Result = string.Empty;
            // Transpiler overwrites both dates when it runs, so these values remain only on an
            // instance that never runs.
            StartDate = DateTime.Now;
            EndDate = DateTime.Now;
        }
        #endregion
    }
}
