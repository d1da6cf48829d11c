/*
 * Maps a WorkflowShape to a nested JSON layout with id, _clientID, state, a type name, a position
 * object {x, y} and a size object {width, height}, and reads type, position and size back from
 * that layout. The shape's one-letter type code and the JSON type name are translated in both
 * directions.
 */
using System;
using Newtonsoft.Json;
using Miratix.Kernel.BPM;

namespace Miratix.Kernel.Serialization
{
	public class WorkflowShapeConverter : JsonConverter
	{

		public override bool CanConvert(Type objectType)
		{
			return typeof(WorkflowShape).IsAssignableFrom(objectType);
		}

		public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
		{
			WorkflowShape shape = (WorkflowShape)value;

			writer.WriteStartObject();

			writer.WritePropertyName("id");
			serializer.Serialize(writer, shape.ID);

			writer.WritePropertyName("_clientID");
			serializer.Serialize(writer, shape._clientID);

			writer.WritePropertyName("state");
			serializer.Serialize(writer, shape.State);

			writer.WritePropertyName("type");
			// Only "R" becomes basic.Rect; every other code, null included, is written as
			// basic.Rhombus.
			if (shape.Type == "R")
				serializer.Serialize(writer, "basic.Rect");
			else
				serializer.Serialize(writer, "basic.Rhombus");

			writer.WritePropertyName("position");
			writer.WriteStartObject();
			writer.WritePropertyName("x");
			serializer.Serialize(writer, shape.PositionX);
			writer.WritePropertyName("y");
			serializer.Serialize(writer, shape.PositionY);
			writer.WriteEndObject();

			writer.WritePropertyName("size");
			writer.WriteStartObject();
			writer.WritePropertyName("width");
			serializer.Serialize(writer, shape.Width);
			writer.WritePropertyName("height");
			serializer.Serialize(writer, shape.Height);
			writer.WriteEndObject();

			writer.WriteEndObject();
		}

		public override Boolean CanRead
		{
			get { return false; }
		}

		public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
		{
			WorkflowShape shape = new WorkflowShape();

			// The outer loop stops at the shape's EndObject. The nested position and size loops
			// consume their own closing braces first, so those braces do not end the outer loop.
			while (reader.Read())
			{
				if (reader.TokenType == JsonToken.EndObject)
					break;

				if (reader.TokenType == JsonToken.PropertyName)
				{
					switch ((string)reader.Value)
					{
						case "type":
							string typeStr = reader.ReadAsString();
							// This reverses the write mapping: basic.Rect gives "R" and any other
							// string gives "D", so a shape written with a code such as "X" comes
							// back as "D".
							if (typeStr == "basic.Rect")
								shape.Type = "R";
							else
								shape.Type = "D";
							break;

						case "position":
							while (reader.Read())
							{
								if (reader.TokenType == JsonToken.EndObject)
									break;

								if (reader.TokenType == JsonToken.PropertyName)
								{
									switch ((string)reader.Value)
									{
										case "x":
											// The cast from the nullable result requires x, y,
											// width and height to be numbers; a JSON null makes
											// the cast throw.
											shape.PositionX = (Int32)reader.ReadAsInt32();
											break;

										case "y":
											shape.PositionY = (Int32)reader.ReadAsInt32();
											break;
									}
								}
							}
							break;

						case "size":
							while (reader.Read())
							{
								if (reader.TokenType == JsonToken.EndObject)
									break;

								if (reader.TokenType == JsonToken.PropertyName)
								{
									switch ((string)reader.Value)
									{
										case "width":
											shape.Width = (Int32)reader.ReadAsInt32();
											break;

										case "height":
											shape.Height = (Int32)reader.ReadAsInt32();
											break;
									}
								}
							}
							break;
					}
				}
			}

			return shape;
		}

	}
}
