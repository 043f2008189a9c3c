/*
 * Finds which local network interface shares a subnet with a given IP address and reports the
 * local address, network address, mask, prefix length and MAC address. GetContext snapshots every
 * unicast address on every interface; the lookup methods either build a fresh snapshot per call or
 * reuse one passed in, so many addresses can be checked against one snapshot. Each lookup ends in
 * GetSubnetInfoInternal, which masks target and local address with the local prefix length and
 * compares them. On Linux prefix lengths come from parsing the ip command's output, cached and
 * rebuilt on a miss.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using Thinktecture;
using Thinktecture.Net;
using Thinktecture.Net.NetworkInformation;

namespace Evvovik.Net
{
    public class Subnet : ISubnet
    {
        /// <summary>
        /// Cache of prefix lengths keyed by BitConverter's hyphenated hex form of the address
        /// bytes; it stays null until the first Linux lookup.
        /// </summary>
        private Dictionary<string, int> _prefixLengthLookupInLinux;
        private readonly INetworkInterfaceInformation _nicInfo;

        public Subnet(INetworkInterfaceInformation nicInfo)
        {
            _nicInfo = nicInfo ?? throw new ArgumentNullException(nameof(nicInfo));
        }

        /// <inheritdoc />
        public ISubnetContext GetContext()
        {
            // The snapshot is taken now; interface changes made later are not seen by a context
            // that has already been returned.
            var entries = new List<ISubnetContextEntry>();
            foreach (var nic in _nicInfo.GetAllNetworkInterfaces())
            {
                foreach (var addressInfo in nic.GetIPProperties().UnicastAddresses)
                {
                    entries.Add(new SubnetContextEntry(nic, addressInfo));
                }
            }

            return new SubnetContext(entries);
        }

        /// <inheritdoc />
        public ISubnetInfo GetSubnetInfo(IIPAddress address)
        {
            // Converts the wrapper to a System.Net address and defers to the overload below.
            return GetSubnetInfo(address.ToImplementation());
        }

        /// <inheritdoc />
        public ISubnetInfo GetSubnetInfo(IPAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // Builds a fresh context for this single lookup; the overload taking a context avoids
            // re-reading the interfaces when several addresses are checked.
            var info = GetSubnetInfoInternal(address, GetContext());
            if (info != null)
            {
                return info;
            }

            throw new SubnetException($"The subnet of the provided address {address} is unknown.");
        }

        /// <inheritdoc />
        public ISubnetInfo GetSubnetInfo(IPAddress address, ISubnetContext ctx)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            var info = GetSubnetInfoInternal(address, ctx);
            if (info != null)
            {
                return info;
            }

            throw new SubnetException($"The subnet of the provided address {address} is unknown.");
        }

        /// <inheritdoc />
        public bool IsSameSubnet(IPAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            return GetSubnetInfoInternal(address, GetContext()) != null;
        }

        /// <inheritdoc />
        public bool IsSameSubnet(IPAddress address, ISubnetContext ctx)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            return GetSubnetInfoInternal(address, ctx) != null;
        }

        /// <inheritdoc />
        public IPAddress TryGetOwnAddressInSameSubnet(IPAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // Returns null rather than throwing when no local address shares the subnet.
            return GetSubnetInfoInternal(address, GetContext())?.OwnAddress;
        }

        /// <inheritdoc />
        public IPAddress TryGetOwnAddressInSameSubnet(IPAddress address, ISubnetContext ctx)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            return GetSubnetInfoInternal(address, ctx)?.OwnAddress;
        }

        /// <inheritdoc />
        public IPAddress GetOwnAddressInSameSubnet(IPAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // Delegates to the Try variant, which builds its own fresh context, and turns a null
            // result into a SubnetException.
            var ownAddress = TryGetOwnAddressInSameSubnet(address);
            if (ownAddress != null)
            {
                return ownAddress;
            }

            throw new SubnetException($"Own IP address in the same subnet as {address} not found.");
        }

        /// <inheritdoc />
        public IPAddress GetOwnAddressInSameSubnet(IPAddress address, ISubnetContext ctx)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            var ownAddress = TryGetOwnAddressInSameSubnet(address, ctx);
            if (ownAddress != null)
            {
                return ownAddress;
            }

            throw new SubnetException($"Own IP address in the same subnet as {address} not found.");
        }

        private SubnetInfo GetSubnetInfoInternal(IPAddress address, ISubnetContext ctx)
        {
            // Entries are tried in snapshot order and the first match wins, so with overlapping
            // subnets the earlier interface is reported.
            foreach (var entry in ctx.Entries)
            {
                if (address.AddressFamily != entry.Address.AddressFamily)
                {
                    continue;
                }

                // An IPv6 target with scope id 0 matches entries of any scope; a non-zero scope id
                // must equal the entry's, so link-local targets bind to a single interface.
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 && address.ScopeId != 0 && address.ScopeId != entry.Address.ScopeId)
                {
                    continue;
                }

                var prefixLength = GetPrefixLength(entry);
                var networkAddress = TryGetCommonNetworkAddress(address, entry.Address, prefixLength);
                if (networkAddress != null)
                {
                    // The mask length follows the local address's byte count, 4 for IPv4 and 16
                    // for IPv6.
                    var subnetMask = new IPAddress(GetSubnetBytes(entry.Address.GetAddressBytes().Length, prefixLength));
                    return new SubnetInfo(address, entry.Address.ToImplementation(), networkAddress, subnetMask, prefixLength, entry.GetPhysicalAddress().ToImplementation());

                }
            }

            return null;
        }

        private int GetPrefixLength(ISubnetContextEntry entry)
        {
            // On Linux the prefix length is taken from the ip command's output instead of the
            // entry's PrefixLength.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                var key = BitConverter.ToString(entry.Address.GetAddressBytes());
                if (_prefixLengthLookupInLinux != null && _prefixLengthLookupInLinux.TryGetValue(key, out var prefixLength))
                {
                    return prefixLength;
                }

                // Will most likely only happen once in a real environment. In development (with changing IP, docker etc.)...
                _prefixLengthLookupInLinux = GetPrefixLengthLookupInLinux();
                // On a miss the whole table is rebuilt, so addresses that appeared after the last
                // read are found; a miss after the rebuild throws.
                if (_prefixLengthLookupInLinux.TryGetValue(key, out prefixLength))
                {
                    return prefixLength;
                }

                throw new Exception($"Could not fetch prefix length for address: {entry.Address}.");
            }
            else
            {
                return entry.PrefixLength;
            }
        }

        public static Dictionary<string, int> GetPrefixLengthLookupInLinux()
        {
            // Extract IP addresses with /-prefix
            using (var p = new Process
                          {
                              StartInfo =
                              {
                                  FileName = "/bin/bash",
                                  Arguments = "-c \"ip addr show|grep -Po 'inet6? \\K([a-f:\\d.]+\\/[\\d.]+)'\"",
                                  UseShellExecute = false,
                                  RedirectStandardOutput = true
                              }
                          })
            {
                p.Start();
                var output = p.StandardOutput;
                p.WaitForExit();

                // Each non-blank line is split at the slash into an address key and an integer
                // prefix; an address printed twice makes ToDictionary throw, and an unparsable
                // line throws from IPAddress.Parse or int.Parse.
                var results = output.ReadToEnd()
                    .Split('\n')
                    .Where(l => !string.IsNullOrWhiteSpace(l))
                    .Select(line => line.Split('/'))
                    .ToDictionary(pair => BitConverter.ToString(IPAddress.Parse(pair[0].Trim()).GetAddressBytes()), pair => int.Parse(pair[1].Trim()));

                return results;
            }
        }

        private IPAddress TryGetCommonNetworkAddress(IPAddress address, IIPAddress otherAddress, int prefixLength)
        {
            // Both addresses are masked with the local entry's prefix length, not with one derived
            // from the target.
            var a = GetNetworkAddress(otherAddress.ToImplementation(), prefixLength);
            var b = GetNetworkAddress(address, prefixLength);

            if (a != null && b != null && a.Equals(b))
            {
                return a;
            }

            return null;
        }

        /// <inheritdoc />
        public IPAddress GetNetworkAddress(IPAddress address, int prefixLength)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (prefixLength < 0)
            {
                throw new ArgumentException("Prefix length cannot be negative", nameof(prefixLength));
            }

            // Here the prefix length is checked only for being negative; values too large for the
            // address are rejected by GetSubnetBytes.
            var ipAddressBytes = address.GetAddressBytes();
            var subnetMaskBytes = GetSubnetBytes(ipAddressBytes.Length, prefixLength);

            return GetNetworkAddress(ipAddressBytes, subnetMaskBytes);
        }

        /// <inheritdoc />
        public IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (subnetMask == null)
            {
                throw new ArgumentNullException(nameof(subnetMask));
            }

            var ipAddressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();
            return GetNetworkAddress(ipAddressBytes, subnetMaskBytes);
        }

        private IPAddress GetNetworkAddress(byte[] ipAddressBytes, byte[] subnetMaskBytes)
        {
            // Mixing families, such as an IPv4 address with a 16-byte IPv6 mask, fails here
            // instead of producing a partial result.
            if (ipAddressBytes.Length != subnetMaskBytes.Length)
            {
                throw new ArgumentException($"The length of the address must match the length of the subnet mask. Address: {new IPAddress(ipAddressBytes)}, Subnet mask: {new IPAddress(subnetMaskBytes)}.");
            }

            var networkAddressBytes = new byte[ipAddressBytes.Length];
            for (var i = 0; i < networkAddressBytes.Length; i++)
            {
                networkAddressBytes[i] = (byte) (ipAddressBytes[i] & subnetMaskBytes[i]);
            }

            return new IPAddress(networkAddressBytes);
        }

        private byte[] GetSubnetBytes(int addressLength, int prefixLength)
        {
            var subnetMaskBytes = new byte[addressLength];
            var numberOfRestBits = prefixLength % 8;
            var numberOfCompleteBytes = prefixLength / 8;

            // Prefix 33 on IPv4 or 129 on IPv6 throws; an exact maximum such as 32 fills every
            // byte and skips the partial byte below.
            if (prefixLength > addressLength * 8)
            {
                throw new ArgumentException($"The prefix length {prefixLength} is invalid for an address with {addressLength} bytes only.");
            }

            for (var i = 0; i < numberOfCompleteBytes; i++)
            {
                subnetMaskBytes[i] = 255;
            }

            // Without this check a full-length prefix would index one past the end of the array.
            if (addressLength > numberOfCompleteBytes)
            {
                subnetMaskBytes[numberOfCompleteBytes] = ConvertToBitMask(numberOfRestBits);
            }

            return subnetMaskBytes;
        }

        private byte ConvertToBitMask(int numberOfRestBits)
        {
            byte bitMask = 0x00;
            // Sets the top numberOfRestBits bits counting down from the most significant; for 3 it
            // sets 0x20, 0x40 and 0x80, giving 0xE0 (224), and 0 yields 0.
            for (var i = numberOfRestBits - 1; i >= 0; i--)
            {
                bitMask |= (byte) (1 << 7 - i);
            }

            return bitMask;
        }
    }
}
