using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Evvovik.Net.Http.PublicKeys;
using Xunit;

namespace Evvovik.Tests
{
    public class CertificateChainTests
    {
        [Fact]
        public void ChainLinksALeafOfTheTlsCaToTheEmbeddedRoot()
        {
            var leaf = X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "leaf.pem")));
            using (var chain = new CertificateChainBuilder().Build())
            {
                Assert.False(chain.Build(leaf));

                var elements = chain.ChainElements.Cast<X509ChainElement>().Select(e => e.Certificate).ToList();
                Assert.Equal(3, elements.Count);
                Assert.Equal(leaf.Thumbprint, elements[0].Thumbprint);
                Assert.Equal(elements[1].Subject, leaf.Issuer);
                Assert.Equal(elements[2].Subject, elements[2].Issuer);
                Assert.Equal(X509ChainStatusFlags.UntrustedRoot, Assert.Single(chain.ChainStatus).Status);
                Assert.Contains(chain.ChainPolicy.ExtraStore.Cast<X509Certificate2>(), known => known.Thumbprint == elements[2].Thumbprint);
            }
        }
    }
}
