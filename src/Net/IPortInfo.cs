/*
 * Asynchronously checks whether a local port is in use, defaulting to IPv4 TCP, and searches for a
 * free port from a given port number, with cancellation.
 */
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovik.Net
{
    public interface IPortInfo
    {
        Task<bool> IsPortInUse(int port, AddressFamily addressFamily = AddressFamily.InterNetwork, ProtocolType protocolType = ProtocolType.Tcp,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<int> GetNextFreePort(int port, CancellationToken cancellationToken = default(CancellationToken));
    }
}
