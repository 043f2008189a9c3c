/*
 * Checks that JsonUtility round-trips one fixed Sample both as a string and through stream
 * adapters. It also checks that StreamConverter writes a Stream property as a Base64 string and
 * reads it back into a MemoryStream. The expected JSON literal pins the exact casing and the shape
 * used for enums, IP addresses and endpoints.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Evvovik.Json;
using Newtonsoft.Json;
using Thinktecture.IO.Adapters;
using Xunit;

namespace Evvovik.Tests
{
    public enum Kind
    {
        Alpha,
        Beta
    }

    public class Sample
    {
        public string Name { get; set; }
        public Kind Kind { get; set; }
        public IPAddress Address { get; set; }
        public IPEndPoint EndPoint { get; set; }
    }

    public class JsonTests
    {
        private static readonly Sample Data = new Sample
        {
            Name = "n",
            Kind = Kind.Beta,
            Address = IPAddress.Loopback,
            EndPoint = new IPEndPoint(IPAddress.Parse("::1"), 8080)
        };

        private static void AssertSame(Sample actual)
        {
            Assert.Equal(Data.Name, actual.Name);
            Assert.Equal(Data.Kind, actual.Kind);
            Assert.Equal(Data.Address, actual.Address);
            Assert.Equal(Data.EndPoint, actual.EndPoint);
        }

        [Fact]
        public void RoundTripsThroughStringAndStreams()
        {
            var utility = new JsonUtility();
            var json = utility.Serialize(Data);
            // Top-level names come out camelCase, the enum as its name and the address as dotted
            // text, while the endpoint object keeps PascalCase Address and Port.
            Assert.Equal("{\"name\":\"n\",\"kind\":\"Beta\",\"address\":\"127.0.0.1\",\"endPoint\":{\"Address\":\"::1\",\"Port\":8080}}", json);
            AssertSame(utility.Deserialize<Sample>(new MemoryStream(Encoding.UTF8.GetBytes(json))));

            var stream = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after writing, so the test can rewind it to
            // 0 and read the same bytes back.
            utility.Serialize(new StreamAdapter(stream), Data, leaveOpen: true);
            stream.Position = 0;
            AssertSame(utility.Deserialize<Sample>(new StreamAdapter(stream)));
        }

        public class Upload
        {
            public Stream Body { get; set; }
        }

        /// <summary>
        /// Hands out at most 100 bytes per Read, so the 500-byte payload takes at least five reads;
        /// the second serialization matches only if the converter keeps reading until the stream
        /// ends.
        /// </summary>
        private class ShortReadStream : MemoryStream
        {
            public ShortReadStream(byte[] bytes) : base(bytes) { }

            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 100));
        }

        [Fact]
        public void StreamConverterWritesBase64AndReadsItBack()
        {
            var bytes = new byte[500];
            new Random(1).NextBytes(bytes);
            var settings = new JsonSerializerSettings { Converters = { new StreamConverter() } };

            var json = JsonConvert.SerializeObject(new Upload { Body = new MemoryStream(bytes) }, settings);
            Assert.Equal("{\"Body\":\"" + Convert.ToBase64String(bytes) + "\"}", json);

            Assert.Equal(json, JsonConvert.SerializeObject(new Upload { Body = new ShortReadStream(bytes) }, settings));

            var back = JsonConvert.DeserializeObject<Upload>(json, settings);
            Assert.Equal(bytes, ((MemoryStream)back.Body).ToArray());
        }
    }
}
