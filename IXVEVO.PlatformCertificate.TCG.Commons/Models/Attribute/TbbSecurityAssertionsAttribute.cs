namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Attribute
{
    using System.Linq;
    using IXVEVO.PlatformCertificate.TCG.Commons.Constant;
    using IXVEVO.PlatformCertificate.TCG.Commons.Models.Sequence;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.X509;

    /// <summary>
    /// Represents the ASN.1 <code>id-at-tbbSecurityAssertions</code> attribute.
    /// </summary>
    public sealed class TbbSecurityAssertionsAttribute : Asn1Encodable
    {
        /// <summary>
        /// Gets the TBB security assertions.
        /// </summary>
        public TbbSecurityAssertions TbbSecurityAssertions { get; init; }

        /// <summary>
        /// Gets the attribute value identifier.
        /// </summary>
        public static DerObjectIdentifier Id => TcgObjectIdentifiers.TcgAtTbbSecurityAssertions;

        /// <summary>
        /// Encodes the assertions sequence first and the attribute OID second.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(TbbSecurityAssertions.ToAsn1Object(), Id);
        }

        /// <summary>
        /// Constructs an object of the <see cref="TbbSecurityAssertionsAttribute"/> sequence.
        /// </summary>
        /// <param name="tbbSecurityAssertions"> The TBB security assertions </param>
        public TbbSecurityAssertionsAttribute(TbbSecurityAssertions tbbSecurityAssertions)
        {
            TbbSecurityAssertions = tbbSecurityAssertions;
        }

        /// <summary>
        /// Constructs an object of the <see cref="TbbSecurityAssertionsAttribute"/> sequence.
        /// </summary>
        /// <param name="attribute"> A  <see cref="X509Attribute"/> object. </param>
        public TbbSecurityAssertionsAttribute(X509Attribute attribute)
        {
            // Only the first attribute value is read. Any further values are ignored.
            var asn1Object = attribute.GetValues().FirstOrDefault()?.ToAsn1Object();

            // An attribute with no values produces the default assertions: version V1, not
            // certified.
            TbbSecurityAssertions = asn1Object == null
                ? new TbbSecurityAssertions()
                : new TbbSecurityAssertions(asn1Object);
        }
    }
}
