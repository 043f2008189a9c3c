using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Threading;
using Thinktecture.Net.Sockets;

namespace Evvovik.Net
{
    /// <summary>
    /// Decides whether a port is in use by trying to connect to it on the loopback address.
    /// </summary>
    public class PortInfo : IPortInfo
    {
        private readonly ISocketFactory _socketFactory;
        private readonly IThreadingUtility _threadingUtility;
        private readonly TimeSpan _connectTimeout;

        /// <summary>
        ///     Creates a new instance of <see cref="PortInfo" />.
        /// </summary>
        /// <param name="socketFactory">
        ///     The <see cref="ISocketFactory" />.
        /// </param>
        /// <param name="threadingUtility">
        ///     The <see cref="IThreadingUtility" />.
        /// </param>
        public PortInfo(ISocketFactory socketFactory, IThreadingUtility threadingUtility)
            : this(socketFactory, threadingUtility, TimeSpan.FromMinutes(1))
        {
        }

        /// <summary>
        ///     Creates a new instance of <see cref="PortInfo" />.
        /// </summary>
        /// <param name="socketFactory">
        ///     The <see cref="ISocketFactory" />.
        /// </param>
        /// <param name="threadingUtility">
        ///     The <see cref="IThreadingUtility" />.
        /// </param>
        /// <param name="connectTimeout">
        ///     Timeout for connecting and thus determining if a port is in use.
        /// </param>
        /// <exception cref="ArgumentException">
        ///     Connect timeout is negative.
        /// </exception>
        public PortInfo(ISocketFactory socketFactory, IThreadingUtility threadingUtility, TimeSpan connectTimeout)
        {
            // A zero timeout is allowed; then a pending connect is not waited for and usually
            // reports the port as free.
            if (connectTimeout < TimeSpan.Zero)
            {
                throw new ArgumentException("Connect timeout cannot be negative", nameof(connectTimeout));
            }

            _socketFactory = socketFactory ?? throw new ArgumentNullException(nameof(socketFactory));
            _threadingUtility = threadingUtility ?? throw new ArgumentNullException(nameof(threadingUtility));
            _connectTimeout = connectTimeout;
        }

        /// <summary>
        ///     Returns a value indicating whether a port is in use or not.
        /// </summary>
        /// <param name="port">
        ///     Port in question.
        /// </param>
        /// <param name="addressFamily">
        ///     <see cref="AddressFamily" />. Default is <see cref="AddressFamily.InterNetwork" />.
        /// </param>
        /// <param name="protocolType">
        ///     <see cref="ProtocolType" />. Default is <see cref="ProtocolType.Tcp" />.
        /// </param>
        /// <param name="cancellationToken">
        ///     A <see cref="CancellationToken" />. Default is <see cref="CancellationToken.None" />.
        /// </param>
        /// <returns>
        ///     A <see cref="Task" /> which returns <see langword="true" /> if the given <paramref name="port" /> is already in use.
        /// </returns>
        public Task<bool> IsPortInUse(int port, AddressFamily addressFamily = AddressFamily.InterNetwork, ProtocolType protocolType = ProtocolType.Tcp, CancellationToken cancellationToken = default)
        {
            // Runs on the thread pool because the connect is waited on synchronously.
            return _threadingUtility.Fetch(() =>
                {
                    using (var socket = _socketFactory.CreateSocket(addressFamily, SocketType.Stream, protocolType))
                    {
                        try
                        {
                            using (var args = _socketFactory.CreateSocketAsyncEventArgs(new IPEndPoint(addressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Loopback : IPAddress.Loopback, port)))
                            {
                                // Linked so that the caller's cancellation also ends the wait
                                // below.
                                var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                                try
                                {
                                    void OnSocketOperationCompleted(object sender, ISocketAsyncEventArgs e)
                                    {
                                        // Wakes the waiting thread as soon as the connect
                                        // completes, before the timeout runs out.
                                        cts.Cancel();
                                    }

                                    args.Completed += OnSocketOperationCompleted;

                                    // False means the connect finished synchronously and Completed
                                    // will not be raised, so no wait is needed.
                                    if (socket.ConnectAsync(args))
                                    {
                                        cts.Token.WaitHandle.WaitOne(_connectTimeout);
                                    }

                                    args.Completed -= OnSocketOperationCompleted;
                                    cts.Cancel();
                                    // The caller's cancellation also ends the wait; the port is then
                                    // not known to be free.
                                    cancellationToken.ThrowIfCancellationRequested();

                                    // A refused or timed out connect leaves the socket unconnected
                                    // and counts as free.
                                    return socket.Connected;
                                }
                                finally
                                {
                                    cts?.Dispose();
                                }
                            }
                        }
                        catch (SocketException ex)
                        {
                            // Only a refused connection means free; any other socket error is
                            // passed on.
                            if (ex.SocketErrorCode == SocketError.ConnectionRefused)
                            {
                                return false;
                            }

                            throw;
                        }
                    }
                },
                cancellationToken);
        }

        /// <summary>
        /// Scans upward from the given port and returns the first one that is free on IPv4/TCP.
        /// Each port can wait up to the connect timeout.
        /// </summary>
        public async Task<int> GetNextFreePort(int port, CancellationToken cancellationToken = default)
        {
            while (port <= IPEndPoint.MaxPort)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!await IsPortInUse(port, AddressFamily.InterNetwork, ProtocolType.Tcp, cancellationToken))
                {
                    return port;
                }

                port++;
            }
            
            // Every port from the start up to 65535 is taken.
            throw new SocketException((int)SocketError.AddressAlreadyInUse);
        }
    }
}
