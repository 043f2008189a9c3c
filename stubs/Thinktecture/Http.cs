// Stand-in for the Thinktecture adapter packages, which no registry here serves: the HTTP types
// that src uses, each handing on to System.Net.Http.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Thinktecture.Net.Http
{
    /// <summary>
    /// The library's IHttpContent also mirrors HttpContent's headers and read methods; this one
    /// exposes only the wrapped content and Dispose.
    /// </summary>
    public interface IHttpContent : IWrapper<HttpContent>, IDisposable
    {
    }

    public interface IHttpResponseMessage : IWrapper<HttpResponseMessage>, IDisposable
    {
        IHttpContent Content { get; }

        IHttpResponseMessage EnsureSuccessStatusCode();
    }

    public interface IHttpClient : IWrapper<HttpClient>, IDisposable
    {
        Task<IHttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken);
    }
}

namespace Thinktecture.Net.Http.Adapters
{
    public class HttpContentAdapter : DisposableAdapter<HttpContent>, IHttpContent
    {
        public HttpContentAdapter(HttpContent content)
            : base(content)
        {
        }
    }

    public class HttpResponseMessageAdapter : DisposableAdapter<HttpResponseMessage>, IHttpResponseMessage
    {
        public HttpResponseMessageAdapter(HttpResponseMessage response)
            : base(response)
        {
        }

        public IHttpContent Content => new HttpContentAdapter(Implementation.Content);

        public IHttpResponseMessage EnsureSuccessStatusCode()
        {
            Implementation.EnsureSuccessStatusCode();
            return this;
        }
    }

    public class HttpClientAdapter : DisposableAdapter<HttpClient>, IHttpClient
    {
        public HttpClientAdapter()
            : base(new HttpClient())
        {
        }

        public HttpClientAdapter(HttpMessageHandler handler)
            : base(new HttpClient(handler))
        {
        }

        public async Task<IHttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken) =>
            new HttpResponseMessageAdapter(await Implementation.GetAsync(requestUri, cancellationToken).ConfigureAwait(false));
    }
}
