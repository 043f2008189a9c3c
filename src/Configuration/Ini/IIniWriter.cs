/*
 * Writes an IIniFile as INI text to a path, a stream or a text writer; the path form says whether
 * an existing file may be replaced.
 */
using System.IO;
using System.Threading;

namespace Evvovik.Configuration.Ini
{
    public interface IIniWriter
    {
        void Write(IIniFile file, string path, bool overwrite, CancellationToken cancellationToken = default(CancellationToken));

        void Write(IIniFile file, Stream stream, CancellationToken cancellationToken = default(CancellationToken));

        void Write(IIniFile file, TextWriter writer, CancellationToken cancellationToken = default(CancellationToken));
    }
}
