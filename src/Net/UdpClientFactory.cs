using System.Net.Sockets;
using Thinktecture.Net.Sockets;
using Thinktecture.Net.Sockets.Adapters;

namespace Evvovik.Net
{
    /// <summary>
    ///     Default implementation for an <see cref="IUdpClientFactory" />.
    /// </summary>
    public class UdpClientFactory : IUdpClientFactory
    {
        /// <inheritdoc />
        public IUdpClient CreateClient()
        {
            // Each call returns a new, unbound client that the caller owns and must dispose.
            return new UdpClientAdapter();
        }
    }
}
