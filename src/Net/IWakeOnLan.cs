/*
 * Wakes a machine by its MAC address, given as text or as a PhysicalAddress, asynchronously with
 * cancellation.
 */
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovik.Net
{
    public interface IWakeOnLan
    {
        Task Wake(string macAddress, CancellationToken cancellationToken = default(CancellationToken));

        Task Wake(PhysicalAddress macAddress, CancellationToken cancellationToken = default(CancellationToken));
    }
}
