using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Thinktecture;

namespace Evvovik.Json
{
    /// <summary>
    /// An utility for the JSON serialization.
    /// </summary>
    public class JsonUtility : IJsonUtility
    {
        /// <summary>
        /// Serializes data to a JSON stream.
        /// </summary>
        /// <param name="destStream">The output stream.</param>
        /// <param name="data">The data to serialize.</param>
        /// <param name="jsonSettings">The <see cref="JsonSerializerSettings"/>.</param>
        /// <param name="leaveOpen">Indicates, if the stream should be left open.</param>
        public void Serialize<T>(Thinktecture.IO.IStream destStream, T data, JsonSerializerSettings jsonSettings = null, bool leaveOpen = false)
        {
            // Unwraps the adapter to its underlying Stream, so this overload has the same defaults
            // and the same leaveOpen behaviour as the Stream overload.
            Serialize(destStream.ToImplementation(), data, jsonSettings, leaveOpen);
        }

        /// <summary>
        /// Serializes data to a JSON stream.
        /// </summary>
        /// <param name="destStream">The output stream.</param>
        /// <param name="data">The data to serialize.</param>
        /// <param name="jsonSettings">The <see cref="JsonSerializerSettings"/>.</param>
        /// <param name="leaveOpen">Indicates, if the stream should be left open.</param>
        public void Serialize<T>(Stream destStream, T data, JsonSerializerSettings jsonSettings = null, bool leaveOpen = false)
        {
            if (destStream == null)
            {
                throw new ArgumentNullException(nameof(destStream));
            }
            // No byte-order mark is written, and an invalid character throws instead of being
            // replaced. With leaveOpen false, disposing this writer also closes destStream.
            using (var sw = new StreamWriter(destStream, new UTF8Encoding(false, true), 1024, leaveOpen))
            {
                using (var jw = new JsonTextWriter(sw))
                {
                    // The defaults apply only when no settings are passed. Settings that are
                    // passed are used as they are, without these converters and without
                    // camel-casing, so such callers must add them if they want the same output.
                    jsonSettings = jsonSettings ?? new JsonSerializerSettings
                    {
                        Formatting = Formatting.None,
                        Converters =
                        {
                            new IpAddressConverter(),
                            new IpEndpointConverter(),
                            new StringEnumConverter()
                        },
                        ContractResolver = new CamelCasePropertyNamesContractResolver()
                    };
                    // Create uses only these settings, so global JsonConvert.DefaultSettings do
                    // not apply here. Deserialize uses CreateDefault and does apply them.
                    var ser = JsonSerializer.Create(jsonSettings);
                    ser.Serialize(jw, data);
                }
            }
        }

        /// <summary>
        /// Serializes data to a JSON string.
        /// </summary>
        /// <param name="data">The data to serialize.</param>
        /// <param name="jsonSettings">The <see cref="JsonSerializerSettings"/>.</param>
        /// <param name="leaveOpen">Indicates, if the stream should be left open.</param>
        public string Serialize<T>(T data, JsonSerializerSettings jsonSettings = null, bool leaveOpen = false)
        {
            using (var ms = new MemoryStream())
            {
                // The stream is always left open here, so the MemoryStream survives the writer's
                // disposal and can be rewound and read.
                Serialize(ms, data, jsonSettings, true);
                // Without rewinding, ReadToEnd would start at the end of the stream and return an
                // empty string.
                ms.Position = 0;
                using (var sr = new StreamReader(ms))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Deserializes JSON data into the specified type.
        /// </summary>
        /// <param name="sourceStream">The JSON stream.</param>
        /// <param name="jsonSettings">The <see cref="JsonSerializerSettings"/>.</param>
        /// <returns>A <typeparamref name="T"/> instance.</returns>
        public T Deserialize<T>(Thinktecture.IO.IStream sourceStream, JsonSerializerSettings jsonSettings = null)
        {
            return Deserialize<T>(sourceStream.ToImplementation(), jsonSettings);
        }

        /// <summary>
        /// Deserializes JSON data into the specified type.
        /// </summary>
        /// <param name="sourceStream">The JSON stream.</param>
        /// <param name="jsonSettings">The <see cref="JsonSerializerSettings"/>.</param>
        /// <returns>A <typeparamref name="T"/> instance.</returns>
        public T Deserialize<T>(Stream sourceStream, JsonSerializerSettings jsonSettings = null)
        {
            if (sourceStream == null)
            {
                throw new ArgumentNullException(nameof(sourceStream));
            }
            // Invalid UTF-8 bytes throw instead of becoming replacement characters. Disposing the
            // reader closes sourceStream, and this overload has no leaveOpen option.
            using (var sr = new StreamReader(sourceStream, new UTF8Encoding(false, true)))
            {
                using (var jr = new JsonTextReader(sr))
                {
                    jsonSettings = jsonSettings ?? new JsonSerializerSettings
                    {
                        Formatting = Formatting.None,
                        Converters =
                        {
                            new IpAddressConverter(),
                            new IpEndpointConverter(),
                            new StringEnumConverter()
                        },
                        ContractResolver = new CamelCasePropertyNamesContractResolver()
                    };
                    // CreateDefault applies JsonConvert.DefaultSettings first and these settings
                    // on top of them.
                    JsonSerializer ser = JsonSerializer.CreateDefault(jsonSettings);
                    return ser.Deserialize<T>(jr);
                }
            }
        }
    }
}
