/*
 * Tests the JSON and progress-reporting HTTP contents. JSON round-trips through the content,
 * progress is reported per chunk across repeated sends, and a stream that cannot seek can be sent
 * only once.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Evvovik.Net.Http;
using Thinktecture.Net.Http.Adapters;
using Xunit;

namespace Evvovik.Tests
{
    public class HttpTests
    {
        [Fact]
        public async Task JsonContentSendsAnObjectThatReadsBack()
        {
            var content = new JsonContent(new Sample { Name = "n", Kind = Kind.Beta });
            Assert.Equal("application/json; charset=utf-8", content.Headers.ContentType.ToString());
            // Properties are camel-cased, the enum is written by name and null members are kept.
            Assert.Equal("{\"name\":\"n\",\"kind\":\"Beta\",\"address\":null,\"endPoint\":null}", await content.ReadAsStringAsync());

            Assert.Equal(Kind.Beta, (await content.ReadAsJsonAsync<Sample>()).Kind);
            // The same extension also works on the adapter wrapping the content.
            Assert.Equal("n", (await new HttpContentAdapter(content).ReadAsJsonAsync<Sample>()).Name);
        }

        [Fact]
        public async Task UploadReportsProgressPerChunkAndCanBeSentAgain()
        {
            var watcher = new ProgressableContentWatcher();
            var changes = 0;
            watcher.ProgressChanged += (s, e) => changes++;
            // If the last argument is the chunk size, the 17 bytes of the body go as 4, 4, 4, 4
            // and 1. That makes five chunks, which the test expects as five ProgressChanged events
            // per send.
            var content = new ProgressableJsonContent(new { Name = "upload" }, watcher, 4);
            var expected = Encoding.UTF8.GetBytes("{\"Name\":\"upload\"}");

            // Sending twice shows the content can be copied again; each send ends at 17 bytes and
            // 100 percent.
            for (var send = 1; send <= 2; send++)
            {
                var target = new MemoryStream();
                await content.CopyToAsync(target);
                Assert.Equal(expected, target.ToArray());
                Assert.Equal(UploadState.UploadComplete, watcher.State);
                Assert.Equal(expected.Length, watcher.BytesUploaded);
                Assert.Equal(100, watcher.UploadPercentage);
                // changes is never reset, so it reads 5 after the first send and 10 after the
                // second.
                Assert.Equal(send * 5, changes);
            }
        }

        private class NonSeekableStream : MemoryStream
        {
            public NonSeekableStream(byte[] buffer)
                : base(buffer)
            {
            }

            /// <summary>
            /// Behaves as a MemoryStream but reports it cannot seek, so the content has no way to
            /// rewind it.
            /// </summary>
            public override bool CanSeek => false;
        }

        [Fact]
        public async Task StreamThatCannotSeekIsSentOnlyOnce()
        {
            var content = new ProgressableStreamContent(new NonSeekableStream(new byte[] { 1, 2, 3 }), new ProgressableContentWatcher());
            await content.CopyToAsync(new MemoryStream());
            // With the stream already read to its end, a second copy throws
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => content.CopyToAsync(new MemoryStream()));
        }
    }
}
