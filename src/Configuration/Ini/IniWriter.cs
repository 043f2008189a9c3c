/*
 * Produces INI text that IniParser can read back. The path overload creates or replaces the file
 * depending on overwrite and keeps it unshared while writing. The stream overload wraps the stream
 * in a UTF-8 writer that leaves it open. Both end in the TextWriter overload.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Evvovik.Configuration.Ini
{
    /// <summary>
    /// Writes global properties first and then each section. Values are written without quotes,
    /// unless the parser would trim or unquote them, with CR/LF escaped so that each stays on one
    /// line.
    /// </summary>
    public class IniWriter : IIniWriter
    {
        public void Write(IIniFile file, string path, bool overwrite, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // CreateNew throws IOException if the file already exists; Create truncates an
            // existing file.
            using (var fs = File.Open(path, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                Write(file, fs, cancellationToken);
            }
        }

        public void Write(IIniFile file, Stream stream, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The final true keeps the caller's stream open, while disposing the writer still
            // flushes its 1024-character buffer into it.
            using (var writer = new StreamWriter(stream, Encoding.UTF8, 1024, true))
            {
                Write(file, writer, cancellationToken);
            }
        }

        public void Write(IIniFile file, TextWriter writer, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            WriteProperties(file.Properties, writer, cancellationToken);
            foreach (var section in file.Sections)
            {
                cancellationToken.ThrowIfCancellationRequested();
                writer.Write("[");
                writer.Write(section.Name);
                writer.WriteLine("]");
                WriteProperties(section.Properties, writer, cancellationToken);
            }
        }

        private static void WriteProperties(IIniProperties properties, TextWriter writer, CancellationToken cancellationToken = default(CancellationToken))
        {
            foreach (var property in properties)
            {
                cancellationToken.ThrowIfCancellationRequested();
                writer.Write(property.Key);
                writer.Write("=");
                // A CR LF ending, as in "a", CR, LF, "b", comes out as the text a\r\nb. The
                // backslashes added by the first Replace contain no CR, so the second Replace
                // leaves them alone.
                var value = property.Value?.Replace("\n", "\\n")
                    .Replace("\r", "\\r");
                // Leading or trailing blanks, or enclosing quotes, would be lost when parsed again.
                if (value != null && (value.Trim() != value || value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"'))
                {
                    // For example, " x" is written as "\" x\"" and "\"q\"" as "\"\"q\"\"", so the
                    // parser's single unquoting returns the original value.
                    value = "\"" + value + "\"";
                }

                // A null value writes nothing after '=', which the parser reads back as an empty
                // string.
                writer.WriteLine(value);
            }
        }
    }
}
