using System;
using System.Collections;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Thinktecture.Net.Http.Adapters;

namespace Evvovik.Net.Http
{
    /// <summary>
    /// A factory to create clients with additional server certificate pinning.
    /// </summary>
    public class ServerCertificatePinningHttpClientFactory : IHttpClientFactory
    {
        private readonly string _publicKey;
        private readonly Func<X509Chain> _validationChainFactory;

        /// <summary>
        /// A factory to create clients with additional server certificate pinning.
        /// </summary>
        /// <param name="publicKey">The public key used to validate the certificate for.</param>
        /// <param name="validationChainFactory">A delegate to create a certificate chain used
        /// to validate the server certificate.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public ServerCertificatePinningHttpClientFactory(string publicKey, Func<X509Chain> validationChainFactory)
        {
            // The key is later compared, ignoring case, with the base64 form of the server
            // certificate's public key.
            _publicKey = publicKey ?? throw new ArgumentNullException(nameof(publicKey));
            _validationChainFactory = validationChainFactory ?? throw new ArgumentNullException(nameof(validationChainFactory));
        }

        private bool ValidateChainElementsAreCorrect(X509Chain remoteChain, X509Chain localChain)
        {
            var remoteChainElements = remoteChain.ChainElements.Cast<X509ChainElement>();
            var localChainElements = localChain.ChainElements.Cast<X509ChainElement>();

            return remoteChainElements.All(inner => localChainElements.Any(outer => inner.Certificate.SubjectName.Name == outer.Certificate.SubjectName.Name && StructuralComparisons.StructuralEqualityComparer.Equals(inner.Certificate.GetPublicKey(), outer.Certificate.GetPublicKey())));
        }

        private bool ValidateAgainstChain(X509Certificate2 certificate, X509Chain chain)
        {
            // Build follows the policy of the chain passed in, including its ExtraStore and its
            // revocation mode.
            if (chain.Build(certificate))
            {
                return true;
            }

            // We have a self signed certificate, so we can build the chain
            if (chain.ChainStatus.Length == 1 && chain.ChainStatus[0].Status == X509ChainStatusFlags.UntrustedRoot)
            {
                // Only accept the root if it is one of the known certificates of the local chain
                X509Certificate2 root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
                // The last element is the root. Its thumbprint must match one of the ExtraStore
                // certificates, ignoring case. Any other status, or more than one status, is
                // refused below.
                return chain.ChainPolicy.ExtraStore.Cast<X509Certificate2>().Any(known => string.Equals(known.Thumbprint, root.Thumbprint, StringComparison.OrdinalIgnoreCase));
            }

            return false;
        }

        /// <summary>
        /// Creates a client.
        /// </summary>
        /// <returns>The <see cref="Thinktecture.Net.Http.IHttpClient"/>.</returns>
        public Thinktecture.Net.Http.IHttpClient CreateClient()
        {

            // Every client gets its own handler with this callback. WinHttpHandler runs only on
            // Windows.
            return new HttpClientAdapter(new WinHttpHandler
            {
                ServerCertificateValidationCallback = ServerCertificateValidationCallback
            });
        }

        private bool ServerCertificateValidationCallback(object message, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors errors)
        {
            // A certificate that the system already trusts for this host passes without pinning.
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }

            // We have a chain trust error, lets check if we have a matching public key
            if (StringComparer.OrdinalIgnoreCase.Equals(
                Convert.ToBase64String(certificate.GetPublicKey()), _publicKey))
            {
                // We have a pinned certificate, so its fine
                return true;
            }

            // A certificate issued for another host is refused: only the pinned public key above
            // accepts it, a known chain does not.
            if (errors != SslPolicyErrors.RemoteCertificateChainErrors)
            {
                return false;
            }

            // A new local chain is created for each validation and disposed afterwards. The chain
            // the system built is not used for this check.
            using (X509Chain localValidationChain = _validationChainFactory.Invoke())
            {
                // We have a cert error, we need to check if we have a custom chain rule to fix that
                return certificate is X509Certificate2 cert2 && ValidateAgainstChain(cert2, localValidationChain);
            }
        }
    }
}
