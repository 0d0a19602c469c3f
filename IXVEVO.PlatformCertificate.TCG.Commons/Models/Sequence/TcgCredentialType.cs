namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence
{
    using IXVEVO.PlatformCertificate.TCG.Commons.Models.ObjectIdentifier;
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the ASN.1 sequence <code>TCGCredentialType</code>.
    /// </summary>
    public sealed class TcgCredentialType : Asn1Encodable
    {
        /// <summary>
        /// Gets the credential type.
        /// </summary>
        public CredentialType CredentialType { get; init; }

        /// <summary>
        /// Wraps the credential type OID as the single element of a sequence.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(CredentialType.ToDerObjectIdentifier());
        }

        /// <summary>
        /// Constructs a object of the <see cref="TcgCredentialType"/> sequence.
        /// </summary>
        /// <param name="credentialType"> The credential type </param>
        public TcgCredentialType(CredentialType credentialType)
        {
            CredentialType = credentialType;
        }
    }
}
