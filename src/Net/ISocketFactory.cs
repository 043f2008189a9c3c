/*
 * Creates Thinktecture socket wrappers and socket async event args for an endpoint through a
 * factory interface.
 */
using System.Net;
using System.Net.Sockets;
using Thinktecture.Net.Sockets;

namespace Evvovik.Net
{
    public interface ISocketFactory
    {
        ISocket CreateSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType);

        ISocketAsyncEventArgs CreateSocketAsyncEventArgs(IPEndPoint endPoint);
    }
}
