using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evvovik.Json
{
    /// <summary>
    /// A json converter for the <see cref="IPEndPoint"/>.
    /// </summary>
    public class IpEndpointConverter : JsonConverter
    {
        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        public override bool CanConvert(Type objectType) => objectType == typeof(IPEndPoint);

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
            // The property names are written literally, not passed through the contract resolver,
            // so camel-casing settings never rename Address and Port. The address loses its '%'
            // zone suffix, as in the address converter.
            var endpoint = (IPEndPoint)value;
            writer.WriteStartObject();
            writer.WritePropertyName("Address");
            //Strip the network interface from the address.
            writer.WriteValue(endpoint.Address.ToString().Split('%')[0]);
            writer.WritePropertyName("Port");
            writer.WriteValue(endpoint.Port);
            writer.WriteEndObject();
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
            // JToken.Load returns a Null-typed token for JSON null, not a C# null, so this branch
            // is what actually handles null input.
            if (token.Type == JTokenType.Null)
            {
                return null;
            }
            // Reading expects the exact names written above. The JObject indexer compares names
            // case-sensitively, so "address" would not match.
            string address = token["Address"].Value<string>();
            int port = token["Port"].Value<int>();

            //Strip the network interface from the address.
            address = address.Split('%')[0];
            // A port outside 0..65535 makes the IPEndPoint constructor throw
            // ArgumentOutOfRangeException.
            return new IPEndPoint(IPAddress.Parse(address), port);
        }
    }
}
