/*
 * Creates Thinktecture UDP client wrappers through a factory interface.
 */
using Thinktecture.Net.Sockets;

namespace Evvovik.Net
{
    public interface IUdpClientFactory
    {
        IUdpClient CreateClient();
    }
}
