using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Evvovik.Json;

namespace Evvovik.Net.Http
{
    /// <summary>
    /// Creates a new JSON body.
    /// </summary>
    /// <seealso cref="HttpContent" />
    public class JsonContent : HttpContent
    {
        private readonly UTF8Encoding _encoding;
        private readonly JsonSerializerSettings _jsonSettings;
        private readonly object _obj;

        /// <summary>
        /// Initializes a new instance of <see cref="JsonContent"/>.
        /// </summary>
        /// <param name="obj">The object to parse to JSON.</param>
        /// <param name="additionalConverters">Additional <see cref="JsonConverter"/></param>
        public JsonContent(object obj, params JsonConverter[] additionalConverters) : this(obj, (JsonSerializerSettings)null)
        {
            // The chained constructor passes null settings, so the defaults always exist before
            // the extra converters are appended. Newtonsoft uses the first converter that matches,
            // so the default converters take precedence for IP types and enums.
            _jsonSettings.Converters = _jsonSettings.Converters.Concat(additionalConverters).ToList();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="JsonContent"/>.
        /// </summary>
        /// <param name="obj">The object to parse to JSON.</param>
        /// <param name="settings">A <see cref="JsonSerializerSettings"/> instance.</param>
        public JsonContent(object obj, JsonSerializerSettings settings = null)
        {
            _obj = obj;
            // Strict encoding without a byte-order mark, so the body starts directly with the JSON
            // text described by the charset below.
            _encoding = new UTF8Encoding(false, true);
            _jsonSettings = settings ?? new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                Converters =
                {
                    new IpAddressConverter(),
                    new IpEndpointConverter(),
                    new Newtonsoft.Json.Converters.StringEnumConverter()
                },
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };
            // The charset header says utf-8, which matches _encoding.
            Headers.ContentType = new MediaTypeHeaderValue("application/json")
            {
                CharSet = Encoding.UTF8.WebName
            };
        }

        /// <summary>
        /// One completed task is shared by all instances, so no task is allocated per request.
        /// </summary>
        private static readonly Task _completedTask = Task.FromResult(0);

        /// <summary>
        /// Serialize the content to a stream.
        /// </summary>
        /// <param name="stream">The destination stream.</param>
        /// <param name="context">A transport context.</param>
        /// <returns>A task.</returns>
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // The transport owns the request stream and keeps using it after serialization, so it
            // is left open here.
            using (var sw = new StreamWriter(stream, _encoding, 1024, true))
            {
                using (var jw = new JsonTextWriter(sw))
                {
                    JsonSerializer ser = JsonSerializer.CreateDefault(_jsonSettings);
                    ser.Serialize(jw, _obj);
                }
            }
            // Serialization runs synchronously, so the work is already finished when this task is
            // returned.
            return _completedTask;
        }

        /// <summary>
        /// Computes the length of the content.
        /// </summary>
        /// <param name="length">The length of the content.</param>
        /// <returns><c>True</c> if the method succeeded; <c>False</c> otherwise.</returns>
        protected override bool TryComputeLength(out long length)
        {
            // The length is not known until the object is serialized. Returning false leaves the
            // transport to send the body without a precomputed Content-Length.
            length = 0;
            return false;
        }
    }
}
