/*
 * Runs a stub HTTP server on a free loopback port and checks when ServiceConnectivity reports the
 * service reachable and when it does not, including after the server is gone.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Net;
using Evvovik.Net.Http;
using Microsoft.Extensions.Logging.Abstractions;
using ServiceStub;
using Xunit;

namespace Evvovik.Tests
{
    public class ServiceConnectivityTests
    {
        [Fact]
        public async Task AsksTheServerWhetherTheServiceAnswers()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var baseAddress = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            // The probe listener only reserves a free port number; it is stopped so the stub
            // server can bind that port.
            probe.Stop();
            var connectivity = new ServiceConnectivity(NullLogger.Instance, new DefaultHttpClientFactory());

            using (new ServiceStubServer(baseAddress.ToString(), "Updater"))
            {
                // The lowercase name still matches the stub's "Updater", so the name comparison
                // ignores case.
                Assert.True(await connectivity.IsReachable(baseAddress, "updater", "F1", CancellationToken.None));
                Assert.False(await connectivity.IsReachable(baseAddress, "Other", "F1", CancellationToken.None));
                Assert.False(await connectivity.IsReachable(baseAddress, "Updater", "", CancellationToken.None));
            }

            Assert.False(await connectivity.IsReachable(baseAddress, "Updater", "F1", CancellationToken.None));
        }
    }
}
