/*
 * Derives an identifier for the machine from the MAC addresses of its Ethernet and Gigabit
 * Ethernet interfaces. The addresses are upper-cased, sorted ordinally and joined, so the order in
 * which interfaces are enumerated does not change the result. The SHA-1 hash of that ASCII text
 * becomes 40 uppercase hex characters, computed on first access and then cached.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Thinktecture.Net.NetworkInformation;

namespace Evvovik.HardwareInfo
{
    public class HardwareFingerprint : IHardwareFingerprint
    {
        private readonly INetworkInterfaceInformation _nicInfo;

        private string _fingerprint;
        /// <summary>
        /// With no matching interface or address, the hashed text is the empty string, which still
        /// produces a 40-character fingerprint.
        /// </summary>
        public string Fingerprint => _fingerprint ?? (_fingerprint = CalculateFingerprint());

        public HardwareFingerprint(INetworkInterfaceInformation nicInfo)
        {
            _nicInfo = nicInfo ?? throw new ArgumentNullException(nameof(nicInfo));
        }

        private string CalculateFingerprint()
        {
            var macAddresses = GetMacAddresses();
            using (var sha1 = SHA1.Create())
            {
                // "X2" writes each of the 20 hash bytes as two uppercase hex digits, with no
                // separators.
                var bytes = sha1.ComputeHash(Encoding.ASCII.GetBytes(macAddresses));
                return string.Join(string.Empty, bytes.Select(b => b.ToString("X2")));
            }
        }

        private string GetMacAddresses()
        {
            return _nicInfo.GetAllNetworkInterfaces()
                .Where(nic => nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet ||
                              nic.NetworkInterfaceType ==
                              System.Net.NetworkInformation.NetworkInterfaceType.GigabitEthernet)
                .Select(i => i.GetPhysicalAddress())
                .Where(a => a != null)
                .Select(i => i.ToString())
                .Where(i => !string.IsNullOrWhiteSpace(i))
                .Select(i => i.ToUpperInvariant())
                .OrderBy(i => i, StringComparer.Ordinal)
                .Aggregate(string.Empty, (current, i) => current + i);
        }
    }
}
