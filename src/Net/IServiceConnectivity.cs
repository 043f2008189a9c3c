/*
 * Asynchronously checks whether a named service at an API base URL is reachable, passing a
 * fingerprint along.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovik.Net
{
    public interface IServiceConnectivity
    {
        Task<bool> IsReachable(Uri apiBaseUrl, string serviceName, string fingerprint, CancellationToken cancellationToken);
    }
}
