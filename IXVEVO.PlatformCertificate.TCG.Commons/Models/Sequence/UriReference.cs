namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence
{
    using System.Text;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.X509;

    /// <summary>
    /// Represents the ASN.1 sequence <code>URIReference</code>.
    /// </summary>
    public sealed class UriReference : Asn1Encodable
    {
        /// <summary>
        /// Gets the uniform resource identifier (URI).
        /// </summary>
        public string UniformResourceIdentifier { get; init; }

        /// <summary>
        /// Gets the optional hash algorithm.
        /// </summary>
        public AlgorithmIdentifier HashAlgorithm { get; init; }

        /// <summary>
        /// Gets the optional hash value.
        /// </summary>
        public string HashValue { get; init; }

        /// <summary>
        /// The URI is always written first. The hash algorithm and hash value follow only when they
        /// are set.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            var asn1EncodableVector = new Asn1EncodableVector { new DerIA5String(UniformResourceIdentifier) };

            if (HashAlgorithm != null)
            {
                asn1EncodableVector.Add(HashAlgorithm);
            }

            // The hash value is encoded as the UTF-8 bytes of the string. Both null and empty
            // values are left out.
            if (!string.IsNullOrEmpty(HashValue))
            {
                asn1EncodableVector.Add(new DerBitString(Encoding.UTF8.GetBytes(HashValue)));
            }

            return new DerSequence(asn1EncodableVector);
        }

        /// <summary>
        /// Constructs a object of the <see cref="UriReference"/> sequence.
        /// </summary>
        /// <param name="uniformResourceIdentifier"> The uniform resource identifier (URI) </param>
        /// <param name="hashAlgorithm"> The hash algorithm (optional) </param>
        /// <param name="hashValue"> The hash value (optional) </param>
        public UriReference(string uniformResourceIdentifier, AlgorithmIdentifier hashAlgorithm = null, string hashValue = null)
        {
            UniformResourceIdentifier = uniformResourceIdentifier;
            HashAlgorithm = hashAlgorithm;
            HashValue = hashValue;
        }

        /// <summary>
        /// Constructs a object of the <see cref="UriReference"/> sequence.
        /// </summary>
        /// <param name="asn1Object"> An <see cref="Asn1Object"/> object with URIReference data. </param>
        public UriReference(Asn1Object asn1Object)
        {
            var asn1Sequence = (Asn1Sequence)asn1Object;
            UniformResourceIdentifier = DerIA5String.GetInstance(asn1Sequence[0]).GetString();

            // The optional hash algorithm is a sequence, the hash value a bit string.
            foreach (var asn1Encodable in asn1Sequence.Skip(1))
            {
                if (asn1Encodable is DerBitString hashValue)
                    HashValue = Encoding.UTF8.GetString(hashValue.GetOctets());
                else
                    HashAlgorithm = AlgorithmIdentifier.GetInstance(asn1Encodable);
            }
        }
    }
}
