// Stand-in for the Thinktecture adapter packages, which no registry here serves: the socket types
// that src uses, each handing on to System.Net.Sockets.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Thinktecture.Net.Sockets
{
    public interface ISocketAsyncEventArgs : IWrapper<SocketAsyncEventArgs>, IDisposable
    {
        /// <summary>
        /// Raised with this wrapper as its argument when the wrapped operation completes.
        /// </summary>
        event EventHandler<ISocketAsyncEventArgs> Completed;
    }

    /// <summary>
    /// Only Connected and ConnectAsync, unlike the library's ISocket, which mirrors the whole
    /// Socket class.
    /// </summary>
    public interface ISocket : IWrapper<Socket>, IDisposable
    {
        bool Connected { get; }

        bool ConnectAsync(ISocketAsyncEventArgs e);
    }

    public interface IUdpClient : IWrapper<UdpClient>, IDisposable
    {
        Task<int> SendAsync(byte[] datagram, int bytes, IPEndPoint endPoint);
    }
}

namespace Thinktecture.Net.Sockets.Adapters
{
    public class SocketAsyncEventArgsAdapter : DisposableAdapter<SocketAsyncEventArgs>, ISocketAsyncEventArgs
    {
        public SocketAsyncEventArgsAdapter(SocketAsyncEventArgs args)
            : base(args)
        {
            args.Completed += (sender, e) => Completed?.Invoke(sender, this);
        }

        public event EventHandler<ISocketAsyncEventArgs> Completed;
    }

    public class SocketAdapter : DisposableAdapter<Socket>, ISocket
    {
        public SocketAdapter(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
            : base(new Socket(addressFamily, socketType, protocolType))
        {
        }

        public bool Connected => Implementation.Connected;

        public bool ConnectAsync(ISocketAsyncEventArgs e) => Implementation.ConnectAsync(e.ToImplementation());
    }

    public class UdpClientAdapter : DisposableAdapter<UdpClient>, IUdpClient
    {
        public UdpClientAdapter()
            : base(new UdpClient())
        {
        }

        public Task<int> SendAsync(byte[] datagram, int bytes, IPEndPoint endPoint) => Implementation.SendAsync(datagram, bytes, endPoint);
    }
}
