/*
 * Covers IniParser and IniWriter. A parse, write and parse round trip keeps the content, malformed
 * lines and duplicate keys are rejected, and lookups ignore case and surrounding spaces. Writing
 * to an existing file needs the overwrite flag.
 */
using System;
using System.IO;
using System.Linq;
using Evvovik.Configuration.Ini;
using Xunit;

namespace Evvovik.Tests
{
    public class IniTests
    {
        /// <summary>
        /// Has both comment styles, a quoted value, a blank line and one section after the global
        /// properties.
        /// </summary>
        private const string Text = "; comment\nname = Sample\ngreeting = \"Hello, world\"\n\n[server]\n# comment\nhost = 127.0.0.1\n";

        [Fact]
        public void ParsesWritesAndParsesAgainToTheSameContent()
        {
            var parser = new IniParser();
            var file = parser.Parse(new StringReader(Text));

            // The quotes around the value are removed.
            Assert.Equal("Hello, world", file.Properties.TryGetValue("greeting"));
            Assert.Equal("127.0.0.1", file.Sections.TryGetSection("server").Properties.TryGetValue("host"));

            var writer = new StringWriter();
            new IniWriter().Write(file, writer);
            var again = parser.Parse(new StringReader(writer.ToString()));

            // Global properties are compared sorted by key, so the writer may reorder them.
            Assert.Equal(file.Properties.OrderBy(p => p.Key), again.Properties.OrderBy(p => p.Key));
            Assert.Equal(file.Sections.Select(s => s.Name), again.Sections.Select(s => s.Name));
            Assert.Equal(file.Sections.Single().Properties, again.Sections.Single().Properties);
        }

        [Fact]
        public void RejectsBadLinesAndDuplicatesAndLooksUpIgnoringCase()
        {
            var parser = new IniParser();
            Assert.Throws<FormatException>(() => parser.Parse(new StringReader("[s]\nno separator\n")));
            // Keys that differ only in case count as duplicates within one section.
            Assert.Throws<InvalidOperationException>(() => parser.Parse(new StringReader("[s]\na=1\nA=2\n")));

            var file = parser.Parse(new StringReader(Text));
            // The lookup key is trimmed and matched without regard to case.
            Assert.Equal("Sample", file.Properties.TryGetValue(" NAME "));
            Assert.Equal("127.0.0.1", file.Sections.TryGetSection("SERVER").Properties.TryGetValue("Host"));
        }

        [Fact]
        public void WritesToAnExistingPathOnlyWithOverwrite()
        {
            // GetTempFileName creates an empty file, so the path already exists.
            var path = Path.GetTempFileName();
            try
            {
                var file = new IniParser().Parse(new StringReader(Text));
                var writer = new IniWriter();
                Assert.Throws<IOException>(() => writer.Write(file, path, false));
                // The refused write leaves the file empty.
                Assert.Equal(0, new FileInfo(path).Length);

                writer.Write(file, path, true);
                Assert.Equal("Sample", new IniParser().Parse(path).Properties.TryGetValue("name"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
