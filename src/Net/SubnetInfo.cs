/*
 * Immutable result of a Subnet lookup: the queried address, the matching local address, their
 * shared network address, the mask and prefix length used, and the MAC address of the interface
 * owning the local address.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Evvovik.Net
{
    public class SubnetInfo : ISubnetInfo
    {
        /// <inheritdoc />
        public IPAddress ProvidedAddress { get; }

        /// <inheritdoc />
        public IPAddress OwnAddress { get; }

        /// <inheritdoc />
        public IPAddress NetworkAddress { get; }

        /// <inheritdoc />
        public IPAddress SubnetMask { get; }

        /// <inheritdoc />
        public int PrefixLength { get; }

        /// <inheritdoc />
        public PhysicalAddress MacAddress { get; }

        /// <summary>
        /// Every address and the MAC address must be non-null; the prefix length is stored
        /// unchecked, so its agreement with SubnetMask rests on the caller, and Subnet derives both
        /// from one value.
        /// </summary>
        public SubnetInfo(IPAddress providedAddress, IPAddress ownAddress, IPAddress networkAddress, IPAddress subnetMask, int prefixLength, PhysicalAddress macAddress)
        {
            if (providedAddress == null)
            {
                throw new ArgumentNullException(nameof(providedAddress));
            }

            if (ownAddress == null)
            {
                throw new ArgumentNullException(nameof(ownAddress));
            }

            if (networkAddress == null)
            {
                throw new ArgumentNullException(nameof(networkAddress));
            }

            if (subnetMask == null)
            {
                throw new ArgumentNullException(nameof(subnetMask));
            }

            if (macAddress == null)
            {
                throw new ArgumentNullException(nameof(macAddress));
            }

            ProvidedAddress = providedAddress;
            OwnAddress = ownAddress;
            NetworkAddress = networkAddress;
            SubnetMask = subnetMask;
            PrefixLength = prefixLength;
            MacAddress = macAddress;
        }
    }
}
