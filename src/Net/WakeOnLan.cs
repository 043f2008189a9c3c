using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Threading;
using Thinktecture.Net.NetworkInformation;
using Thinktecture.Net.Sockets;

namespace Evvovik.Net
{
    /// <summary>
    /// The implementation for Wake On Lan requests.
    /// </summary>
    public class WakeOnLan : IWakeOnLan
    {
        private readonly IThreadingUtility _threadingUtility;
        private readonly IUdpClientFactory _clientFactory;
        private readonly IPEndPoint _targetEndPoint;

        /// <summary>
        /// Initializes a new instance of <see cref="WakeOnLan"/>.
        /// </summary>
        /// <param name="clientFactory">The <see cref="IUdpClient"/> factory.</param>
        /// <param name="threadingUtility"></param>
        public WakeOnLan(IUdpClientFactory clientFactory, IThreadingUtility threadingUtility)
            : this(clientFactory, threadingUtility, new IPEndPoint(IPAddress.Broadcast, 4000))
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="WakeOnLan"/>.
        /// </summary>
        /// <param name="clientFactory">The <see cref="IUdpClient"/> factory.</param>
        /// <param name="threadingUtility"></param>
        /// <param name="targetEndPoint">The endpoint the magic packet is sent to.</param>
        public WakeOnLan(IUdpClientFactory clientFactory, IThreadingUtility threadingUtility, IPEndPoint targetEndPoint)
        {
            _threadingUtility = threadingUtility ?? throw new ArgumentNullException(nameof(threadingUtility));
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _targetEndPoint = targetEndPoint ?? throw new ArgumentNullException(nameof(targetEndPoint));
        }

        /// <summary>
        /// Transmit the magic bytes package to wake the computer related with the mac address.
        /// </summary>
        /// <param name="macAddress">The physical mac address of the target computer.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A <see cref="Task"/>.</returns>
        public Task Wake(string macAddress, CancellationToken cancellationToken = default)
        {
            // Colons are removed before parsing, so "01:23:45:67:89:AB" becomes "0123456789AB". A
            // null address throws before anything else runs.
            macAddress = macAddress?.Replace(":", string.Empty).Trim() ?? throw new ArgumentNullException(nameof(macAddress));
            return Wake(PhysicalAddress.Parse(macAddress), cancellationToken);
        }

        /// <summary>
        /// Transmit the magic bytes package to wake the computer related with the mac address.
        /// </summary>
        /// <param name="macAddress">The physical mac address of the target computer.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A <see cref="Task"/>.</returns>
        public async Task Wake(PhysicalAddress macAddress, CancellationToken cancellationToken = default)
        {
            if (macAddress == null)
            {
                throw new ArgumentNullException(nameof(macAddress));
            }

            byte[] macAddr = macAddress.GetAddressBytes();
            // The client is disposed only after the send has finished, or after waiting on it has
            // been cancelled.
            using (IUdpClient client = _clientFactory.CreateClient())
            {
                // 102 bytes: a 6-byte header of 0xFF followed by 16 copies of the 6-byte address
                // (17 * 6).
                var packet = new byte[17 * 6];

                for (int i = 0; i < 6; i++)
                {
                    packet[i] = 0xFF;
                }

                // Counting starts at 1 so the copies follow the header. Copy i fills bytes i*6 to
                // i*6+5, so the last copy fills bytes 96 to 101.
                for (int i = 1; i <= 16; i++)
                {
                    // Only a 6-byte address fills the packet exactly. A longer one runs past the
                    // end on the last copy, and a shorter one leaves zero bytes in the gaps.
                    for (int j = 0; j < macAddr.Length; j++)
                    {
                        packet[i * 6 + j] = macAddr[j];
                    }
                }

                await _threadingUtility.Fetch(() =>
                {
                    var sendTask = client.SendAsync(packet, packet.Length, _targetEndPoint);
                    // Cancellation makes Wait throw OperationCanceledException. It only stops the
                    // waiting, not a send already in progress.
                    sendTask.Wait(cancellationToken);
                    return sendTask.Result;
                }, cancellationToken);
            }
        }
    }
}
