using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evvovik.Json
{
    /// <summary>
    /// Converter to serialize/deserialize Streams to/from base64.
    /// </summary>
    /// <remarks>
    /// Parts of this converter are based on the following library:
    /// https://github.com/JamesNK/Newtonsoft.Json/blob/master/Src/Newtonsoft.Json/Converters/VersionConverter.cs
    /// </remarks>
    public class StreamConverter : JsonConverter
    {
        /// <summary>
        /// Writes the JSON representation of the object.
        /// </summary>
        /// <param name="writer">The <see cref="JsonWriter" /> to write to.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The calling serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // Write the stream as base64 string.
            WriteStreamAsBase64(writer, (Stream)value);
        }

        /// <summary>
        /// Writes a stream as base64.
        /// </summary>
        /// <param name="writer">The <see cref="JsonWriter"/>.</param>
        /// <param name="stream">The stream to write as base64.</param>
        public static void WriteStreamAsBase64(JsonWriter writer, Stream stream)
        {
            // The string is assembled by hand so the stream's bytes never have to be held in
            // memory at once. The opening quote goes through WriteRawValue so the writer records
            // that a value was written, which keeps separators and property state right. The
            // remaining pieces use WriteRaw, which skips that bookkeeping.
            writer.WriteRawValue("\"");
            // 192 bytes is a multiple of 3 and encodes to exactly 256 base64 characters (192 / 3 *
            // 4) with no padding, so every full block fills base64Buffer exactly.
            byte[] buffer = new byte[256 / 4 * 3];
            char[] base64Buffer = new char[256];
            int bytesRead;
            // Reading starts at the stream's current position. The stream is neither rewound nor
            // disposed here. An empty stream is written as "".
            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Fill the buffer, so that only the last block is padded: a short read (a network
                // stream) would otherwise put padding in the middle of the string.
                int more;
                while (bytesRead < buffer.Length && (more = stream.Read(buffer, bytesRead, buffer.Length - bytesRead)) > 0)
                {
                    bytesRead += more;
                }

                // Only a final short block is padded. For example, 10 bytes give 16 characters
                // ending in "==".
                int base64Chars = Convert.ToBase64CharArray(buffer, 0, bytesRead, base64Buffer, 0);
                for (var i = 0; i < base64Chars; i++)
                {
                    // The base64 alphabet needs no JSON escaping, so writing the characters raw
                    // inside the quotes still gives a valid JSON string.
                    writer.WriteRaw(base64Buffer[i].ToString());
                }
            }
            writer.WriteRaw("\"");
        }

        /// <summary>
        /// Reads the JSON representation of the object.
        /// </summary>
        /// <param name="reader">The <see cref="JsonReader" /> to read from.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value of object being read.</param>
        /// <param name="serializer">The calling serializer.</param>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token == null)
            {
                return null;
            }
            if (token.Type == JTokenType.Null)
            {
                return null;
            }
            // Only a JSON string or null is accepted. A number or an object throws here instead of
            // failing during decoding.
            if (token.Type != JTokenType.String)
            {
                throw new InvalidOperationException("The type of the json token must be string but found: " + token.Type);
            }
            // The whole value is decoded into memory, and the new MemoryStream starts at position
            // 0. Invalid base64 makes FromBase64String throw FormatException.
            return new MemoryStream(Convert.FromBase64String(token.Value<string>()));
        }

        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        public override bool CanConvert(Type objectType) => typeof(Stream).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
    }
}
