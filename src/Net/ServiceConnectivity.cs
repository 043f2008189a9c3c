/*
 * Checks whether a named service answers at an API base address by sending a GET with the service
 * name and fingerprint as query values and reading a JSON boolean back. Once its arguments pass
 * the null checks, IsReachable does not throw for request or cancellation failures; each one is
 * logged and turned into false. HandleRequestException picks the log level for HTTP request
 * failures, so recognised connection problems are logged at debug level and anything unrecognised
 * at error level.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Evvovik.Net.Http;

namespace Evvovik.Net
{
    public class ServiceConnectivity : IServiceConnectivity
    {
        private readonly ILogger _logger;
        private readonly IHttpClientFactory _clientFactory;

        /// <summary>
        ///     Creates a new instance of <see cref="ServiceConnectivity" />.
        /// </summary>
        /// <param name="logger">
        ///     The logger.
        /// </param>
        /// <param name="clientFactory">
        ///     An <see cref="IHttpClientFactory" />.
        /// </param>
        public ServiceConnectivity(ILogger logger, IHttpClientFactory clientFactory)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        }

        /// <inheritdoc />
        public async Task<bool> IsReachable(Uri apiBaseUrl, string serviceName, string fingerprint, CancellationToken cancellationToken)
        {
            if (apiBaseUrl == null)
            {
                throw new ArgumentNullException(nameof(apiBaseUrl));
            }

            if (serviceName == null)
            {
                throw new ArgumentNullException(nameof(serviceName));
            }

            if (fingerprint == null)
            {
                throw new ArgumentNullException(nameof(fingerprint));
            }

            // Query keys come from nameof, so they are the literal parameter names serviceName and
            // fingerprint; keys and values are both URL-encoded. The relative path resolves
            // against apiBaseUrl by URI rules, so a base without a trailing slash loses its last
            // path segment.
            var requestUri = new Uri(apiBaseUrl, $"Server/IsService?{WebUtility.UrlEncode(nameof(serviceName))}={WebUtility.UrlEncode(serviceName)}&{WebUtility.UrlEncode(nameof(fingerprint))}={WebUtility.UrlEncode(fingerprint)}");
            try
            {
                using (var client = _clientFactory.CreateClient())
                {
                    using (var response = await client.GetAsync(requestUri, cancellationToken))
                    {
                        // A non-success status throws HttpRequestException here, which the
                        // handlers below log, so the method then returns false rather than reading
                        // the body.
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsJsonAsync<bool>();
                    }
                }
            }
            catch (AggregateException ex) when (ex.InnerException is HttpRequestException innerEx)
            {
                HandleRequestException(apiBaseUrl, serviceName, innerEx);
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation through the token, or an HttpClient timeout surfacing as
                // OperationCanceledException, is logged only at trace level and yields false
                // instead of propagating.
                _logger.LogTrace(ex, "Task has been cancelled during checking reachability of the {ServiceName} on {Address}", serviceName, apiBaseUrl);
            }
            catch (HttpRequestException ex)
            {
                HandleRequestException(apiBaseUrl, serviceName, ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during checking whether {Service} can be reached on {Address}", serviceName, apiBaseUrl);
            }

            // Reached only after one of the handlers above has run.
            return false;
        }

        private void HandleRequestException(Uri apiBaseUrl, string serviceName, HttpRequestException ex)
        {
            // Only the low 16 bits of the HResult are compared, so a code matches whatever
            // facility bits sit above it.
            var code = ex.HResult & 0xFFFF;

            switch (code)
            {
                // The connection to the server could not be established
                case 12029:
                    _logger.LogDebug("{ServiceName} cannot be reached on {Address}", serviceName, apiBaseUrl);
                    break;
                // The operation timed out
                case 12002:
                    _logger.LogDebug("Timeout during trying to reach {ServiceName} on {Address}", serviceName, apiBaseUrl);
                    break;
                default:
                {
                    var inner = ex.InnerException as WebException;
                    // connection failed
                    if (inner != null || ex.InnerException?.GetType().FullName == "System.Net.Http.CurlException" && ex.InnerException.HResult == 7)
                    {
                        _logger.LogDebug(ex, "Connection to {ServiceName} failed on {Address}. Status: {Status}", serviceName, apiBaseUrl, inner?.Status);
                        break;
                    }
                    if (ex.InnerException is IOException)
                    {
                        _logger.LogDebug(ex, "IOException during reachability check, probably another valid IP has been found and this call has been cancelled. Connection to {ServiceName} failed on {Address}.", serviceName, apiBaseUrl);
                        break;
                    }

                    // Anything not matched above is logged at error level together with the
                    // exception.
                    _logger.LogError(ex, "Error during checking whether {Service} can be reached on {Address}", serviceName, apiBaseUrl);

                    break;
                }
            }
        }
    }
}
