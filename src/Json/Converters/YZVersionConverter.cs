/*
 * Converts a Version to JSON as its string, such as "1.0", and back, with null kept as null.
 */
using System;
using Newtonsoft.Json;

namespace BPM.Client.Json.Converters
{
    /// <summary>
    /// Writes a Version as its string, such as "1.0", and reads it back.
    /// </summary>
    public class YZVersionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Version);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            // Version's string constructor needs two to four numeric parts, so "1" or "abc"
            // throws.
            return new Version(Convert.ToString(reader.Value));
        }
    }
}
