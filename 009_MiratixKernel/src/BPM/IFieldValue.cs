/*
 * Contract for a field's current and previous value, its state and display text, with XML output
 * chosen by data type.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public interface IFieldValue
    {
        object Value { get; set; }
        object OldValue { get; set; }
        string State { get; set; }
        string DisplayValue { get; set; }
        string GetXmlValue(TipoDatoInfo tipoDato);

    }
}
