using System.Net.Http;

namespace Evvovik.Net.Http
{
    /// <summary>
    /// A factory that creates default http clients.
    /// </summary>
    /// <seealso cref="IHttpClientFactory" />
    public class DefaultHttpClientFactory : IHttpClientFactory
    {
        /// <summary>
        /// Creates a new client.
        /// </summary>
        /// <returns>A new instance of <see cref="HttpClient"/>.</returns>
        public Thinktecture.Net.Http.IHttpClient CreateClient() => new Thinktecture.Net.Http.Adapters.HttpClientAdapter();
    }
}
