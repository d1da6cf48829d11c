/*
 * Maps SortOrder to and from a JSON object holding a field name and a direction. The direction is
 * written from GetDirection and read back as a string through SetDirection.
 */
using System;
using Newtonsoft.Json;
using Miratix.Kernel.Search;


namespace Miratix.Kernel.Serialization
{
    public class SortOrderConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(SortOrder).IsAssignableFrom(objectType);
        }


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            SortOrder sc = (SortOrder)value;
            writer.WriteStartObject();
            writer.WritePropertyName("field");
            serializer.Serialize(writer, sc.Field);
            writer.WritePropertyName("direction");
            serializer.Serialize(writer, sc.GetDirection());
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            SortOrder sc = new SortOrder();
            // Stops at the first end-object token; names other than field and direction are
            // ignored, and their values are stepped past by the next Read.
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                    break;
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    switch ((string)reader.Value)
                    {
                        case "field":
                            sc.Field = reader.ReadAsString();
                            break;
                        case "direction":
                            sc.SetDirection(reader.ReadAsString());
                            break;
                    }
                }
            }
            return sc;
        }
    }
}
