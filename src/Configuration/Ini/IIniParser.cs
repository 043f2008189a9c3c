/*
 * Turns INI text from a file path, a stream or a text reader into an IIniFile, each overload
 * taking a cancellation token.
 */
using System.IO;
using System.Threading;

namespace Evvovik.Configuration.Ini
{
    public interface IIniParser
    {
        IIniFile Parse(string filePath, CancellationToken cancellationToken = default(CancellationToken));

        IIniFile Parse(Stream stream, CancellationToken cancellationToken = default(CancellationToken));

        IIniFile Parse(TextReader reader, CancellationToken cancellationToken = default(CancellationToken));
    }
}
