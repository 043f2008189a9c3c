using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evvovik.Json
{
    /// <summary>
    /// Represents a converter for the <see cref="IPAddress"/> class.
    /// </summary>
    /// <seealso cref="JsonConverter" />
    public class IpAddressConverter : JsonConverter
    {
        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        public override bool CanConvert(Type objectType) => typeof(IPAddress).IsAssignableFrom(objectType);

        /// <summary>
        /// Writes the JSON representation of the object.
        /// </summary>
        /// <param name="writer">The <see cref="JsonWriter" /> to write to.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The calling serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Casting null to a reference type yields null rather than throwing, so the check
            // below still catches a null value. The zone suffix is then cut at '%', so
            // "fe80::1%12" is written as "fe80::1".
            var address = (IPAddress)value;
            if (address == null)
            {
                writer.WriteNull();
                return;
            }
            //Strip the network interface from the address.
            writer.WriteValue(address.ToString().Split('%')[0]);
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
            var token = JToken.Load(reader);
            if (token == null)
            {
                return null;
            }
            // A JSON null loads as a null-typed token, and Value<string>() returns null for it, so
            // null input comes back as null instead of reaching Parse.
            var address = token.Value<string>();
            if (address == null)
            {
                return null;
            }
            //Strip the network interface from the address.
            address = address.Split('%')[0];
            // Any zone suffix has already been dropped. Text that is not an IP address makes Parse
            // throw FormatException.
            return IPAddress.Parse(address);
        }
    }
}
