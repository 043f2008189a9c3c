// Stand-in for the Thinktecture adapter packages, which no registry here serves: the address and
// network information types that src uses, each handing on to System.Net.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Thinktecture.Net.Adapters;

namespace Thinktecture.Net
{
    /// <summary>
    /// Only three IPAddress members here; the library's IIPAddress mirrors the whole class.
    /// </summary>
    public interface IIPAddress : IWrapper<IPAddress>
    {
        AddressFamily AddressFamily { get; }

        long ScopeId { get; }

        byte[] GetAddressBytes();
    }
}

namespace Thinktecture.Net.Adapters
{
    public class IPAddressAdapter : Adapter<IPAddress>, IIPAddress
    {
        public IPAddressAdapter(IPAddress address)
            : base(address)
        {
        }

        public AddressFamily AddressFamily => Implementation.AddressFamily;

        public long ScopeId => Implementation.ScopeId;

        public byte[] GetAddressBytes() => Implementation.GetAddressBytes();
    }
}

namespace Thinktecture.Net.NetworkInformation
{
    public interface INetworkInterfaceInformation
    {
        INetworkInterface[] GetAllNetworkInterfaces();
    }

    /// <summary>
    /// Only three NetworkInterface members, unlike the library's INetworkInterface, which also
    /// carries name, id, status and the other properties.
    /// </summary>
    public interface INetworkInterface : IWrapper<NetworkInterface>
    {
        NetworkInterfaceType NetworkInterfaceType { get; }

        IPhysicalAddress GetPhysicalAddress();

        IIPInterfaceProperties GetIPProperties();
    }

    public interface IIPInterfaceProperties : IWrapper<IPInterfaceProperties>
    {
        IEnumerable<IUnicastIPAddressInformation> UnicastAddresses { get; }
    }

    public interface IUnicastIPAddressInformation : IWrapper<UnicastIPAddressInformation>
    {
        IIPAddress Address { get; }

        int PrefixLength { get; }
    }

    public interface IPhysicalAddress : IWrapper<PhysicalAddress>
    {
    }
}

namespace Thinktecture.Net.NetworkInformation.Adapters
{
    /// <summary>
    /// This machine's network interfaces, as NetworkInterface lists them.
    /// </summary>
    public class NetworkInterfaceInformationAdapter : INetworkInterfaceInformation
    {
        public INetworkInterface[] GetAllNetworkInterfaces() => NetworkInterface.GetAllNetworkInterfaces()
            .Select(nic => (INetworkInterface)new NetworkInterfaceAdapter(nic))
            .ToArray();
    }

    public class NetworkInterfaceAdapter : Adapter<NetworkInterface>, INetworkInterface
    {
        public NetworkInterfaceAdapter(NetworkInterface nic)
            : base(nic)
        {
        }

        public NetworkInterfaceType NetworkInterfaceType => Implementation.NetworkInterfaceType;

        public IPhysicalAddress GetPhysicalAddress() => new PhysicalAddressAdapter(Implementation.GetPhysicalAddress());

        public IIPInterfaceProperties GetIPProperties() => new IPInterfacePropertiesAdapter(Implementation.GetIPProperties());
    }

    public class IPInterfacePropertiesAdapter : Adapter<IPInterfaceProperties>, IIPInterfaceProperties
    {
        public IPInterfacePropertiesAdapter(IPInterfaceProperties properties)
            : base(properties)
        {
        }

        public IEnumerable<IUnicastIPAddressInformation> UnicastAddresses =>
            Implementation.UnicastAddresses.Select(info => (IUnicastIPAddressInformation)new UnicastIPAddressInformationAdapter(info));
    }

    public class UnicastIPAddressInformationAdapter : Adapter<UnicastIPAddressInformation>, IUnicastIPAddressInformation
    {
        public UnicastIPAddressInformationAdapter(UnicastIPAddressInformation info)
            : base(info)
        {
        }

        public IIPAddress Address => new IPAddressAdapter(Implementation.Address);

        public int PrefixLength => Implementation.PrefixLength;
    }

    public class PhysicalAddressAdapter : Adapter<PhysicalAddress>, IPhysicalAddress
    {
        public PhysicalAddressAdapter(PhysicalAddress address)
            : base(address)
        {
        }
    }
}
