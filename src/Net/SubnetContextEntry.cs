/*
 * Pairs one network interface with one of its unicast addresses so a subnet lookup can read the
 * address and prefix length and, on a match, the interface's MAC address.
 */
using System;
using Thinktecture.Net;
using Thinktecture.Net.NetworkInformation;

namespace Evvovik.Net
{
    public class SubnetContextEntry : ISubnetContextEntry
    {
        private readonly INetworkInterface _nic;
        private readonly IUnicastIPAddressInformation _addressInfo;

        /// <inheritdoc />
        public IIPAddress Address => _addressInfo.Address;

        /// <inheritdoc />
        public int PrefixLength => _addressInfo.PrefixLength;

        /// <inheritdoc />
        public IPhysicalAddress GetPhysicalAddress()
        {
            // Queried from the interface on each call; Subnet calls it only for the matching
            // entry.
            return _nic.GetPhysicalAddress();
        }

        public SubnetContextEntry(INetworkInterface nic, IUnicastIPAddressInformation addressInfo)
        {
            if (nic == null)
            {
                throw new ArgumentNullException(nameof(nic));
            }

            if (addressInfo == null)
            {
                throw new ArgumentNullException(nameof(addressInfo));
            }

            _nic = nic;
            _addressInfo = addressInfo;
        }
    }
}
