namespace FensaLin.Custom.Credito
{
    using Miratix.Business.Credito;
    using Miratix.Business.Translator;
    using Miratix.Kernel.Business;
    using Newtonsoft.Json;

    /// <summary>
    /// The request to import a file: the transpiler to run and the uploaded file. It is serialized
    /// with Newtonsoft.Json.
    /// </summary>
    [JsonObject]
    public class CobranzaFormatoInfo
    {
        /// <summary>
        /// Identificador del transpilador a ejecutar
        /// </summary>
        public int IdTranspiler { get; set; }

        /// <summary>
        /// Transpilador que procesara los datos del archivo
        /// </summary>
        public TranspilerInfo Transpiler { get; set; }

        /// <summary>
        /// Archivo a procesar
        /// </summary>
        public FileInfo File { get; set; }
    }
}
