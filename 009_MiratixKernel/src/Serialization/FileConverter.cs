/*
 * Converts file records to and from a flat JSON object with the keys _id, owner, contentType,
 * extension, fileUri, originalFileName and content. Each call creates a FileService to handle the
 * binary content: WriteJson encodes it and ReadJson decodes it. The content key is written only
 * for records whose ID is Guid.Empty, so a record with a real ID is sent as metadata only.
 */
using System;
using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Serialization
{
    public class FileConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(FileInfo).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            FileService service = new FileService();
            FileInfo fileInf = new FileInfo();

            // Json.NET calls ReadJson with the reader on the object's StartObject token, so each
            // Read moves into the properties, and the loop stops at the first EndObject. Keys
            // missing from the switch are passed over, and their scalar value is consumed by the
            // next Read.
            while (reader.Read() && reader.TokenType != JsonToken.EndObject)
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    switch ((string)reader.Value)
                    {
                        case "_id":
                            object value = reader.ReadAsString();
                            // An empty _id string is replaced by the text of Guid.Empty so that
                            // Guid.Parse returns the empty Guid instead of failing; for example ""
                            // becomes 00000000-0000-0000-0000-000000000000.
                            if ((string)value == String.Empty)
                            {
                                Guid id = Guid.Empty;
                                value = id.ToString();
                            }
                            fileInf.ID = Guid.Parse((string)value);
                            break;

                        case "owner":
                            fileInf.Owner = reader.ReadAsString();
                            break;

                        case "contentType":
                            fileInf.ContentType = reader.ReadAsString();
                            break;

                        case "extension":
                            fileInf.Extension = reader.ReadAsString();
                            break;

                        case "fileUri":
                            fileInf.FileUri = reader.ReadAsString();
                            break;

                        case "originalFileName":
                            fileInf.OriginalFileName = reader.ReadAsString();
                            break;

                        case "content":
                            fileInf.Content = service.DecodeContent(reader.ReadAsString());
                            break;

                    }
                }
            }

            return fileInf;
        }

        public override void WriteJson(JsonWriter writer, Object fileInf, JsonSerializer serializer)
        {
            FileService service = new FileService();
            FileInfo fi = (FileInfo)fileInf;

            writer.WriteStartObject();
            

            writer.WritePropertyName("_id");
            serializer.Serialize(writer, fi.ID);

            writer.WritePropertyName("owner");
            serializer.Serialize(writer, fi.Owner);

            writer.WritePropertyName("contentType");
            serializer.Serialize(writer, fi.ContentType);

            writer.WritePropertyName("extension");
            serializer.Serialize(writer, fi.Extension);

            writer.WritePropertyName("fileUri");
            serializer.Serialize(writer, fi.FileUri);

            writer.WritePropertyName("originalFileName");
            serializer.Serialize(writer, fi.OriginalFileName);

            // Only a record with ID == Guid.Empty gets a content key, so reading back a record
            // with a non-empty ID leaves Content as the new FileInfo set it.
            if (fi.ID == Guid.Empty)
            {
                writer.WritePropertyName("content");
                serializer.Serialize(writer, service.EncodeContent(fi.Content));
            }
            
            
            writer.WriteEndObject();
        }
    }
}
