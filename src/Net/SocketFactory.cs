/*
 * Produces the socket and connect-argument wrappers that PortInfo uses to probe a loopback port,
 * so the probing code works against interfaces rather than raw sockets.
 */
using System.Net;
using System.Net.Sockets;
using Thinktecture;
using Thinktecture.Net.Sockets;
using Thinktecture.Net.Sockets.Adapters;

namespace Evvovik.Net
{
    /// <summary>
    ///     A default implementation to instantiate an <see cref="ISocket" />.
    /// </summary>
    public class SocketFactory : ISocketFactory
    {
        /// <inheritdoc />
        public ISocket CreateSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
        {
            return new SocketAdapter(addressFamily, socketType, protocolType);
        }

        /// <inheritdoc />
        public ISocketAsyncEventArgs CreateSocketAsyncEventArgs(IPEndPoint endPoint)
        {
            // The endpoint becomes the remote endpoint, which a later ConnectAsync with these
            // arguments targets.
            return new SocketAsyncEventArgs
                   {
                       RemoteEndPoint = endPoint
                   }.ToInterface();
        }
    }
}
