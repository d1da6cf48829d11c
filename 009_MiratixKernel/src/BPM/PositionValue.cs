/*
 * A field value holding a Position with an icon and display text, next to the current value, the
 * old value and a state string. A new instance starts at Position(0, 0) with empty display text.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Geolocation;
using Newtonsoft.Json;

namespace Miratix.Kernel.BPM
{
    public class PositionValue : IFieldValue
    {
        public object Value { get; set; }
        public object OldValue { get; set; }
        public string State { get; set; }
        public Position Point { get; set; }
        public string Icon { get; set; }
        public string DisplayValue { get; set; }

        public PositionValue()
        {
            Point = new Position(0, 0);
            DisplayValue = string.Empty;
        }

        /// <summary>
        /// Ignores both tipoDato and Value; the XML value is Point serialized to JSON by Json.NET,
        /// so a new instance yields the JSON of Position(0, 0).
        /// </summary>
        public string GetXmlValue(TipoDatoInfo tipoDato)
        {
            return JsonConvert.SerializeObject(Point);
        }
    }
}
