/*
 * Creates Thinktecture IHttpClient wrappers through a factory interface.
 */
using Thinktecture.Net.Http;

namespace Evvovik.Net.Http
{
    public interface IHttpClientFactory
    {
        IHttpClient CreateClient();
    }
}
