/*
 * Loads two certificates embedded as assembly resources once, in the constructor, and places them
 * in the ExtraStore of every chain that Build returns, with revocation checking turned off. Build
 * can be called any number of times: each call creates a fresh chain, and all of those chains
 * share the same two certificate objects.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Evvovik.Net.Http.PublicKeys
{
    /// <summary>
    /// Creates the public certificate chain, which is used
    /// to validate the server certificate.
    /// </summary>
    public class CertificateChainBuilder
    {
        private readonly X509Certificate2 _rootCert;
        private readonly X509Certificate2 _intermediateCert;

        /// <summary>
        /// Creates a new instance of <see cref="CertificateChainBuilder"/>.
        /// </summary>
        public CertificateChainBuilder()
        {
            _rootCert = LoadCertificate(@"Evvovik.Net.Http.PublicKeys.ValtaraEvvovikEcosystemRootCA.pem");
            _intermediateCert = LoadCertificate(@"Evvovik.Net.Http.PublicKeys.ValtaraEvvovikEcosystemTLSCA.pem");
        }

        /// <summary>
        /// Builds the chain.
        /// </summary>
        /// <returns></returns>
        public X509Chain Build()
        {
            // The returned chain is new on each call and belongs to the caller, who disposes it.
            return new X509Chain
            {
                ChainPolicy =
                {
                    RevocationMode = X509RevocationMode.NoCheck,
                    ExtraStore = { _rootCert, _intermediateCert }
                }
            };
        }

        private X509Certificate2 LoadCertificate(string name)
        {
            using (Stream s = typeof(CertificateChainBuilder).Assembly.GetManifestResourceStream(name))
            {
                // The bytes are read one at a time up to the stream's reported Length. A resource
                // name that does not match yields a null stream, so construction then fails.
                byte[] array = new byte[s.Length];
                for (int i = 0; i < s.Length; i++)
                    array[i] = (byte)s.ReadByte();

                return new X509Certificate2(array);
            }
        }
    }
}
