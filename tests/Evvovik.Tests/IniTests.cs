using System.IO;
using System.Linq;
using Evvovik.Configuration.Ini;
using Xunit;

namespace Evvovik.Tests
{
    public class IniTests
    {
        private const string Text = "; comment\nname = Sample\ngreeting = \"Hello, world\"\n\n[server]\n# comment\nhost = 127.0.0.1\n";

        [Fact]
        public void ParsesWritesAndParsesAgainToTheSameContent()
        {
            var parser = new IniParser();
            var file = parser.Parse(new StringReader(Text));

            Assert.Equal("Hello, world", file.Properties.TryGetValue("greeting"));
            Assert.Equal("127.0.0.1", file.Sections.TryGetSection("server").Properties.TryGetValue("host"));

            var writer = new StringWriter();
            new IniWriter().Write(file, writer);
            var again = parser.Parse(new StringReader(writer.ToString()));

            Assert.Equal(file.Properties.OrderBy(p => p.Key), again.Properties.OrderBy(p => p.Key));
            Assert.Equal(file.Sections.Select(s => s.Name), again.Sections.Select(s => s.Name));
            Assert.Equal(file.Sections.Single().Properties, again.Sections.Single().Properties);
        }
    }
}
