/*
 * Exposes a machine fingerprint string computed by the implementation.
 */
namespace Evvovik.HardwareInfo
{
    public interface IHardwareFingerprint
    {
        string Fingerprint { get; }
    }
}
