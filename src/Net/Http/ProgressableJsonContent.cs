/*
 * Serializes an object once to UTF-8 JSON bytes and sends them as progress-tracked HTTP content
 * labelled as JSON.
 */
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Text;

namespace Evvovik.Net.Http
{
    public class ProgressableJsonContent : ProgressableByteArrayContent
    {
        public ProgressableJsonContent(object obj, IProgressableContentWatcher progressWatcher, int? bufferSize = default(int?))
            : base(GetContentByteArray(obj), progressWatcher, bufferSize)
        {
            // Overwrites the Content-Type the stream base class added, so the header matches the
            // JSON payload.
            Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = Encoding.UTF8.WebName };
        }

        /// <summary>
        /// Runs once in the constructor, so later changes to the object are not sent.
        /// </summary>
        private static byte[] GetContentByteArray(object obj)
        {
            var json = JsonConvert.SerializeObject(obj);
            return Encoding.UTF8.GetBytes(json);
        }
    }
}
