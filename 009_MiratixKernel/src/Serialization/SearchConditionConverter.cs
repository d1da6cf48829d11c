/*
 * Reads and writes SearchCondition objects as JSON objects with field, operator, value and
 * valueType properties. Reading walks tokens until the object ends and fills the condition through
 * its setters. Writing emits the same four names from the condition's getters.
 */
using System;
using Newtonsoft.Json;
using Miratix.Kernel.Search;

namespace Miratix.Kernel.Serialization
{
    public class SearchConditionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(SearchCondition).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            SearchCondition sc = new SearchCondition();
            // Starts at the token after the opening brace; names not matched below are ignored,
            // and the next Read steps past their value token.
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
                        case "operator":
                            sc.SetOperator(reader.ReadAsString());
                            break;
                        case "value":
                            // Advances onto the value token and keeps the value as the reader
                            // parsed it, with no conversion.
                            reader.Read();
                            sc.Value = reader.Value;
                            // Converts to UTC only when valueType appeared earlier in the same
                            // object, since ValueType is set only by the valueType case.
                            if (sc.ValueType != null && sc.ValueType == typeof(DateTime))
                                sc.Value = ((DateTime)sc.Value).ToUniversalTime();
                            break;
                        case "valueType":
                            sc.SetType(reader.ReadAsString());
                            break;
                    }
                }
            }
            return sc;
        }

        public override void WriteJson(JsonWriter writer, object condition, JsonSerializer serializer)
        {
            SearchCondition sc = (SearchCondition)condition;
            writer.WriteStartObject();
            // Properties are written in the order field, operator, value, valueType, using the
            // names ReadJson matches.
            writer.WritePropertyName("field");
            serializer.Serialize(writer, sc.Field);
            writer.WritePropertyName("operator");
            serializer.Serialize(writer, sc.GetOperatorName());
            writer.WritePropertyName("value");
            serializer.Serialize(writer, sc.Value);
            writer.WritePropertyName("valueType");
            serializer.Serialize(writer, sc.GetTypeName());
            writer.WriteEndObject();
        }
    }
}
