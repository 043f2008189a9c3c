/*
 * Exercises the network helpers against the real machine: the MAC-based hardware fingerprint,
 * subnet arithmetic and lookups, TCP port probing and Wake-on-LAN sending. Live interfaces and
 * loopback sockets bound to port 0 supply the inputs, so expected values are recomputed from the
 * host or read back from the sockets. Each subnet lookup is checked twice, once directly and once
 * with a context from GetContext, and both must agree.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Evvovik.HardwareInfo;
using Evvovik.Net;
using Evvovik.Threading;
using Thinktecture.Net.NetworkInformation.Adapters;
using Xunit;

namespace Evvovik.Tests
{
    public class NetTests
    {
        [Fact]
        public void FingerprintHashesTheSortedEthernetAddresses()
        {
            var fingerprint = new HardwareFingerprint(new NetworkInterfaceInformationAdapter()).Fingerprint;

            var addresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
                .Select(n => n.GetPhysicalAddress().ToString().ToUpperInvariant())
                .Where(a => a.Length > 0)
                .OrderBy(a => a, StringComparer.Ordinal);
            // The expected value repeats the fingerprint rule: uppercase MAC text of Ethernet and
            // gigabit interfaces, empty addresses dropped, ordinal sort, concatenation, SHA-1 of
            // the ASCII bytes, uppercase hex; the 20 hash bytes give the 40 characters matched
            // below.
            var expected = Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(string.Concat(addresses))));

            Assert.Matches("^[0-9A-F]{40}$", fingerprint);
            Assert.Equal(expected, fingerprint);
            Assert.Equal(fingerprint, new HardwareFingerprint(new NetworkInterfaceInformationAdapter()).Fingerprint);
        }

        [Fact]
        public void GetsNetworkAddressesByPrefixAndByMask()
        {
            var subnet = new Subnet(new NetworkInterfaceInformationAdapter());
            Assert.Equal(IPAddress.Parse("10.1.32.0"), subnet.GetNetworkAddress(IPAddress.Parse("10.1.47.200"), 20));
            Assert.Equal(IPAddress.Parse("2001:db8:1:2::"), subnet.GetNetworkAddress(IPAddress.Parse("2001:db8:1:2:3:4:5:6"), 64));
            // The mask overload: 130 AND 128 is 128, so the last octet drops its low seven bits.
            Assert.Equal(IPAddress.Parse("192.168.5.128"), subnet.GetNetworkAddress(IPAddress.Parse("192.168.5.130"), IPAddress.Parse("255.255.255.128")));
        }

        [Fact]
        public void FindsOwnAddressForLoopbackAndNoneForAForeignAddress()
        {
            var subnet = new Subnet(new NetworkInterfaceInformationAdapter());
            var context = subnet.GetContext();
            // An address the test expects to lie outside every local subnet, so the lookups below
            // report no match.
            var foreign = IPAddress.Parse("203.0.113.9");

            foreach (var info in new[] { subnet.GetSubnetInfo(IPAddress.Loopback), subnet.GetSubnetInfo(IPAddress.Loopback, context) })
            {
                Assert.Equal(IPAddress.Loopback, info.OwnAddress);
                Assert.Equal(IPAddress.Parse("127.0.0.0"), info.NetworkAddress);
                Assert.Equal(IPAddress.Parse("255.0.0.0"), info.SubnetMask);
                Assert.Equal(8, info.PrefixLength);
            }

            Assert.Equal(IPAddress.Loopback, subnet.GetOwnAddressInSameSubnet(IPAddress.Loopback));
            Assert.Equal(IPAddress.Loopback, subnet.GetOwnAddressInSameSubnet(IPAddress.Loopback, context));
            Assert.False(subnet.IsSameSubnet(foreign));
            Assert.False(subnet.IsSameSubnet(foreign, context));
            Assert.Null(subnet.TryGetOwnAddressInSameSubnet(foreign));
            Assert.Null(subnet.TryGetOwnAddressInSameSubnet(foreign, context));
            // For the same address TryGetOwnAddressInSameSubnet returns null while
            // GetOwnAddressInSameSubnet throws SubnetException.
            Assert.Throws<SubnetException>(() => subnet.GetOwnAddressInSameSubnet(foreign));
            Assert.Throws<SubnetException>(() => subnet.GetOwnAddressInSameSubnet(foreign, context));
        }

        [Fact]
        public async Task TellsPortsInUseFromFreeOnes()
        {
            var portInfo = new PortInfo(new SocketFactory(), new ThreadingUtility());
            // Port 0 lets the operating system pick a free port, which is then read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.True(await portInfo.IsPortInUse(port));
                var next = await portInfo.GetNextFreePort(port);
                Assert.True(next > port);
                Assert.False(await portInfo.IsPortInUse(next));
            }
            finally
            {
                listener.Stop();
            }

            Assert.False(await portInfo.IsPortInUse(port));

            var listener6 = new TcpListener(IPAddress.IPv6Loopback, 0);
            listener6.Start();
            try
            {
                Assert.True(await portInfo.IsPortInUse(((IPEndPoint)listener6.LocalEndpoint).Port, AddressFamily.InterNetworkV6));
            }
            finally
            {
                listener6.Stop();
            }
        }

        [Fact]
        public async Task WakeOnLanSendsTheMagicPacketToTheTarget()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Without a timeout a missing datagram would make Receive block the test forever;
                // with it, Receive throws after five seconds.
                receiver.Client.ReceiveTimeout = 5000;
                // The target is the loopback receiver rather than a broadcast address, so the sent
                // packet can be captured.
                var wakeOnLan = new WakeOnLan(new UdpClientFactory(), new ThreadingUtility(), (IPEndPoint)receiver.Client.LocalEndPoint);
                var mac = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB };
                // A magic packet is six 0xFF bytes followed by the six-byte MAC repeated 16 times,
                // 102 bytes in all.
                var expected = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(b => b)).ToArray();
                IPEndPoint from = null;

                await wakeOnLan.Wake("01:23:45:67:89:AB");
                Assert.Equal(expected, receiver.Receive(ref from));
                await wakeOnLan.Wake(new PhysicalAddress(mac));
                Assert.Equal(expected, receiver.Receive(ref from));

                // An unparsable address must throw FormatException; the short delay then gives any
                // stray datagram time to arrive, and none may.
                await Assert.ThrowsAsync<FormatException>(() => wakeOnLan.Wake("no hardware address"));
                await Task.Delay(100);
                Assert.Equal(0, receiver.Available);
            }
        }
    }
}
