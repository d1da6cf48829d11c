using System;

namespace Miratix.Business.Analytic
{
    /// <summary>
    /// Entidad que representa la información de una Fuente para los textos del Dashboard.
    /// </summary>
    public class FontInfo : ICloneable
    {
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public FontInfo()
        {
            // Fuente starts empty, not null. The numeric and boolean members default to 0 and
            // false.
            this.Fuente = String.Empty;
        }
        /// <summary>
        /// Nombre de la fuente
        /// </summary>
        public string Fuente { get; set; }
        /// <summary>
        /// Estilo de la fuente
        /// </summary>
        public int Esitilo { get; set; }
        /// <summary>
        /// Tamaño de la fuente
        /// </summary>
        public int Tamanio { get; set; }
        /// <summary>
        /// Indica si el texto esta tachado o no
        /// </summary>
        public bool Tachado { get; set; }
        /// <summary>
        /// Indica si el texto esta subrayado o no
        /// </summary>
        public bool Subrayado { get; set; }

        /// <summary>
        /// The shallow copy is independent because every member is a value type or an immutable
        /// string. It copies the runtime type, so subclasses keep their fields.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
