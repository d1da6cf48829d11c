/*
 * A field value that carries a file, along with the current value, the old value, a state string
 * and display text. The constructor creates an empty FileInfo and empty display text.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Kernel.BPM
{
    public class FileValue : IFieldValue
    {
        public object Value { get; set; }
        public object OldValue { get; set; }
        public string State { get; set; }
        public string DisplayValue { get; set; }
        public FileInfo File { get; set; }

        public FileValue()
        {
            File = new FileInfo();
            DisplayValue = string.Empty;
        }

        /// <summary>
        /// Ignores tipoDato and returns Value.ToString(); when Value is null it returns the text of
        /// Guid.Empty, so the result is never null.
        /// </summary>
        public string GetXmlValue(TipoDatoInfo tipoDato)
        {
            if(Value!=null)
                return Value.ToString();
            else
                return (Guid.Empty).ToString();
        }
    }
}
