/*
 * Maps dotted object identifier strings of the PKCS #1 RSA family to their algorithm names, held
 * in one static dictionary behind a read-only property.
 */
namespace IXVEVO.PlatformCertificate.TCG.Commons.Constant
{
    using System.Collections.Generic;

    public static class SignatureAlgorithms
    {
        /// <summary>
        /// Hands out the shared dictionary itself, so callers can change what every other caller
        /// sees; indexing an unlisted OID throws KeyNotFoundException, while TryGetValue does not.
        /// </summary>
        public static Dictionary<string, string> SignatureAlgorithmsDict => _signatureAlgorithmsDict;

        /// <summary>
        /// Keys compare by ordinal string equality, so a lookup must match the dotted form exactly,
        /// with no spaces or leading zeros.
        /// </summary>
        private static readonly Dictionary<string, string> _signatureAlgorithmsDict = new()
        {
            { "1.2.840.113549.1.1.1", "rsaEncryption" },
            { "1.2.840.113549.1.1.2", "md2WithRSAEncryption" },
            { "1.2.840.113549.1.1.3", "md4withRSAEncryption" },
            { "1.2.840.113549.1.1.4", "md5WithRSAEncryption" },
            { "1.2.840.113549.1.1.5", "sha1-with-rsa-signature" },
            { "1.2.840.113549.1.1.6", "rsaOAEPEncryptionSET" },
            { "1.2.840.113549.1.1.7", "id-RSAES-OAEP" },
            { "1.2.840.113549.1.1.8", "id-mgf1" },
            { "1.2.840.113549.1.1.9", "id-pSpecified" },
            { "1.2.840.113549.1.1.10", "rsassa-pss" },
            { "1.2.840.113549.1.1.11", "sha256WithRSAEncryption" },
            { "1.2.840.113549.1.1.12", "sha384WithRSAEncryption" },
            { "1.2.840.113549.1.1.13", "sha512WithRSAEncryption" },
            { "1.2.840.113549.1.1.14", "sha224WithRSAEncryption" },
        };
    }
}
