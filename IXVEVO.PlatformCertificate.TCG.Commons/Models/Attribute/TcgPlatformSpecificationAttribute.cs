namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Attribute
{
    using System.Linq;
    using IXVEVO.PlatformCertificate.TCG.Commons.Constant;
    using IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.X509;

    /// <summary>
    /// Represents the ASN.1 <code>id-at-tcgPlatformSpecification</code> attribute.
    /// </summary>
    public sealed class TcgPlatformSpecificationAttribute : Asn1Encodable
    {
        /// <summary>
        /// Gets the platform specification.
        /// </summary>
        public TcgPlatformSpecification TcgPlatformSpecificationSequence { get; init; }

        /// <summary>
        /// Gets the attribute value identifier.
        /// </summary>
        public static DerObjectIdentifier Id => TcgObjectIdentifiers.TcgAtTcgPlatformSpecification;

        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(TcgPlatformSpecificationSequence.ToAsn1Object(), Id);
        }

        /// <summary>
        /// Constructs an object of the <see cref="TcgPlatformSpecificationAttribute"/> sequence.
        /// </summary>
        /// <param name="tcgPlatformSpecification"> The platform specification </param>
        public TcgPlatformSpecificationAttribute(TcgPlatformSpecification tcgPlatformSpecification)
        {
            TcgPlatformSpecificationSequence = tcgPlatformSpecification;
        }

        /// <summary>
        /// Constructs an object of the <see cref="TcgPlatformSpecificationAttribute"/> sequence.
        /// </summary>
        /// <param name="attribute"> A  <see cref="X509Attribute"/> object. </param>
        public TcgPlatformSpecificationAttribute(X509Attribute attribute)
        {
            // Only the first attribute value is read. No value produces the default specification
            // of version 0.0.0 with an empty class.
            var asn1Object = attribute.GetValues().FirstOrDefault()?.ToAsn1Object();

            TcgPlatformSpecificationSequence = asn1Object == null
                ? new TcgPlatformSpecification()
                : new TcgPlatformSpecification(asn1Object);
        }
    }
}
