using Miratix.Kernel.Business;
using System;

namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// Represents a complete Entity.
    /// </summary>
    public class EntityValue : IFieldValue
    {
        /// <summary>
        /// Initializes a new instance of 'EntityValue'.
        /// </summary>
        public EntityValue()
        {
            // The default value is an empty Guid, matching the XML fallback used when Value is
            // null.
            this.Value = Guid.Empty;
            this.DisplayValue = string.Empty;
        }

        /// <summary>
        /// Gets or sets the field value.
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// Gets or sets the old field value.
        /// </summary>
        public object OldValue { get; set; }
        /// <summary>
        /// Gets or sets the field state.
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// Gets or sets the field display value.
        /// </summary>
        public string DisplayValue { get; set; }

        /// <summary>
        /// Gets the value in XML format.
        /// </summary>
        /// <param name="tipoDato"></param>
        /// <returns></returns>
        public string GetXmlValue(TipoDatoInfo tipoDato)
        {
            // A null Value is written as the empty Guid string rather than as an empty attribute;
            // tipoDato is ignored.
            if (this.Value != null)
                return this.Value.ToString();
            else
                return Guid.Empty.ToString();
        }
    }
}
