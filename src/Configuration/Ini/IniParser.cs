/*
 * Reads INI text line by line into an IniFile. The path and stream overloads open what they need,
 * pass it to the TextReader overload and dispose it afterwards. Each trimmed line is skipped if it
 * is blank or a comment, opens a new section if it is bracketed, and otherwise becomes a key and
 * value. Those go into the latest section's properties, or into the top-level properties before
 * any header.
 */
using System;
using System.IO;
using System.Threading;

namespace Evvovik.Configuration.Ini
{
    public class IniParser : IIniParser
    {
        public IIniFile Parse(string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            using (var file = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return Parse(file, cancellationToken);
            }
        }

        public IIniFile Parse(Stream stream, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Disposing this reader also closes the stream passed in.
            using (var reader = new StreamReader(stream))
            {
                return Parse(reader, cancellationToken);
            }
        }

        public IIniFile Parse(TextReader reader, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            var result = new IniFile();
            var currentProperties = result.Properties;
            while (reader.Peek() != -1)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var line = reader.ReadLine()
                               ?.Trim();
                if (string.IsNullOrWhiteSpace(line) || line[0] == ';' || line[0] == '#' || line[0] == '/')
                {
                    // Skip comments and empty lines
                    continue;
                }

                // Because IniSection trims its name, "[ db ]" becomes section "db", while "[]"
                // throws ArgumentException for an empty name.
                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    var section = new IniSection(line.Substring(1, line.Length - 2));
                    // There is no duplicate check: a repeated header adds a second section with
                    // the same name.
                    result.Sections.Add(section);
                    currentProperties = section.Properties;
                    continue;
                }

                ParseKeyValuePair(currentProperties, line);
            }

            return result;
        }

        private static void ParseKeyValuePair(IIniProperties currentProperties, string line)
        {
            // Only the first '=' splits the line, so "url=a=b" gives key "url" and value "a=b"; a
            // line with no '=' at all fails.
            var separatorPosition = line.IndexOf('=');
            if (separatorPosition < 0)
            {
                throw new FormatException("Invalid ini format: " + line);
            }

            var key = line.Substring(0, separatorPosition)
                .Trim();
            var value = line.Substring(separatorPosition + 1)
                .Trim();

            // One pair of quotes is stripped after trimming, so a quoted value such as "  x "
            // keeps its inner blanks; a lone quote character stays as it is.
            if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                // remove enclosing "
                value = value.Substring(1, value.Length - 2);
            }

            // A key repeated within the same scope, ignoring case, throws
            // InvalidOperationException; an empty key, as in "=x", throws ArgumentException.
            currentProperties.Add(key, value);
        }
    }
}
