/*
 * Converts a flags enum to JSON as an array of the names of its set flags, and back again. It
 * handles only the enum type given to the constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BPM.Json.Converters
{
    /// <summary>
    /// Writes a flags value as an array of the names of its set flags, and reads it back.
    /// </summary>
    public class EnumArrayConverter : JsonConverter
    {
        private readonly Type _enumType;

        public EnumArrayConverter(Type enumType)
        {
            _enumType = enumType;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == _enumType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            long bits = Convert.ToInt64(value);
            writer.WriteStartArray();
            foreach (object flag in Enum.GetValues(_enumType))
            {
                long flagBits = Convert.ToInt64(flag);
                // Zero-valued names are skipped because every value contains them. For
                // AttachPermisionType, 3 writes ["Download","Preview"], while bits with no named
                // member, such as 16, are written as nothing.
                if (flagBits != 0 && (bits & flagBits) == flagBits)
                    writer.WriteValue(Enum.GetName(_enumType, flag));
            }
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            long bits = 0;
            // The names are ORed back into one value; Enum.Parse throws on a name the enum lacks.
            foreach (string name in serializer.Deserialize<List<string>>(reader))
                bits |= Convert.ToInt64(Enum.Parse(_enumType, name));
            return Enum.ToObject(_enumType, bits);
        }
    }
}
