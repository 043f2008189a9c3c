/*
 * Checks the certificate chain builder and the pinning callback against a leaf certificate loaded
 * from Data/leaf.pem in the test output folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Evvovik.Net.Http;
using Evvovik.Net.Http.PublicKeys;
using Xunit;

namespace Evvovik.Tests
{
    public class CertificateChainTests
    {
        private static X509Certificate2 Leaf() => X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "leaf.pem")));

        [Fact]
        public void ChainLinksALeafOfTheTlsCaToTheEmbeddedRoot()
        {
            var leaf = Leaf();
            using (var chain = new CertificateChainBuilder().Build())
            {
                // Build returns false because the root is not trusted on the machine. The chain
                // still links leaf, intermediate and root, and UntrustedRoot is its only status.
                Assert.False(chain.Build(leaf));

                var elements = chain.ChainElements.Cast<X509ChainElement>().Select(e => e.Certificate).ToList();
                Assert.Equal(3, elements.Count);
                Assert.Equal(leaf.Thumbprint, elements[0].Thumbprint);
                Assert.Equal(elements[1].Subject, leaf.Issuer);
                Assert.Equal(elements[2].Subject, elements[2].Issuer);
                Assert.Equal(X509ChainStatusFlags.UntrustedRoot, Assert.Single(chain.ChainStatus).Status);
                // The self-signed root at the top must be one of the certificates the builder put
                // in ExtraStore.
                Assert.Contains(chain.ChainPolicy.ExtraStore.Cast<X509Certificate2>(), known => known.Thumbprint == elements[2].Thumbprint);
            }
        }

        [Fact]
        public void PinningAcceptsTheKnownChainOnlyForTheRightHost()
        {
            var leaf = Leaf();
            // The callback is what WinHttpHandler calls, and that handler is Windows-only.
            var callback = typeof(ServerCertificatePinningHttpClientFactory).GetMethod("ServerCertificateValidationCallback", BindingFlags.NonPublic | BindingFlags.Instance);
            bool Validate(string publicKey, SslPolicyErrors errors)
            {
                // Each call builds a factory pinned to the given key, with a fresh chain from
                // CertificateChainBuilder.
                var factory = new ServerCertificatePinningHttpClientFactory(publicKey, () => new CertificateChainBuilder().Build());
                using (var remoteChain = new X509Chain())
                {
                    return (bool)callback.Invoke(factory, new object[] { null, leaf, remoteChain, errors });
                }
            }

            // With only a chain error and a pin that matches nothing, the callback still accepts
            // the chain that leads to the known root.
            Assert.True(Validate("other", SslPolicyErrors.RemoteCertificateChainErrors));
            // A host name mismatch is refused, alone or together with chain errors, when the pin
            // is not the leaf's key.
            Assert.False(Validate("other", SslPolicyErrors.RemoteCertificateNameMismatch));
            Assert.False(Validate("other", SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors));
            // The same mismatch is accepted when the pin is the Base64 form of the leaf's public
            // key.
            Assert.True(Validate(Convert.ToBase64String(leaf.GetPublicKey()), SslPolicyErrors.RemoteCertificateNameMismatch));
        }
    }
}
