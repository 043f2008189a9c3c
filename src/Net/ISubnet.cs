/*
 * Subnet queries about the machine's own addresses. An ISubnetContext holds entries of own
 * address, prefix length and physical address. Most queries come in two overloads, one taking a
 * context so that several calls can reuse it and one without. Results give the provided address,
 * the own address in the same subnet, the network address, mask, prefix length and MAC address.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Thinktecture.Net;
using Thinktecture.Net.NetworkInformation;

namespace Evvovik.Net
{
    public interface ISubnet
    {
        ISubnetContext GetContext();

        ISubnetInfo GetSubnetInfo(IIPAddress address);

        ISubnetInfo GetSubnetInfo(IPAddress address);

        ISubnetInfo GetSubnetInfo(IPAddress address, ISubnetContext ctx);

        IPAddress GetOwnAddressInSameSubnet(IPAddress address);

        IPAddress GetOwnAddressInSameSubnet(IPAddress address, ISubnetContext ctx);

        IPAddress TryGetOwnAddressInSameSubnet(IPAddress address);

        IPAddress TryGetOwnAddressInSameSubnet(IPAddress address, ISubnetContext ctx);

        IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask);

        /// <summary>
        /// Takes a CIDR prefix length in place of a mask, for example 24 for 255.255.255.0.
        /// </summary>
        IPAddress GetNetworkAddress(IPAddress address, int prefixLength);

        bool IsSameSubnet(IPAddress address);

        bool IsSameSubnet(IPAddress address, ISubnetContext ctx);
    }

    /// <summary>
    /// Set of local address entries that the context-taking ISubnet overloads work from.
    /// </summary>
    public interface ISubnetContext
    {
        IEnumerable<ISubnetContextEntry> Entries { get; }
    }

    public interface ISubnetContextEntry
    {
        IIPAddress Address { get; }

        int PrefixLength { get; }

        IPhysicalAddress GetPhysicalAddress();
    }

    public interface ISubnetInfo
    {
        IPAddress ProvidedAddress { get; }

        IPAddress OwnAddress { get; }

        IPAddress NetworkAddress { get; }

        IPAddress SubnetMask { get; }

        int PrefixLength { get; }

        PhysicalAddress MacAddress { get; }
    }
}
