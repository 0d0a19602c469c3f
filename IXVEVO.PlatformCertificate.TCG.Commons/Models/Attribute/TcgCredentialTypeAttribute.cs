namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.Attribute
{
    using System.Collections.Generic;
    using System.Linq;
    using IXVEVO.PlatformCertificate.TCG.Commons.Constant;
    using IXVEVO.PlatformCertificate.TCG.Commons.Models.ObjectIdentifier;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.X509;

    /// <summary>
    /// Represents the ASN.1 <code>id-at-tcgCredentialType</code> attribute.
    /// </summary>
    public sealed class TcgCredentialTypeAttribute : Asn1Encodable
    {
        /// <summary>
        /// Gets the credential type OID.
        /// </summary>
        /// <remarks>
        /// This value is not constrained to the known credential type OIDs.
        /// Use <see cref="GetCredentialTypeDisplayName"/> for the registered name. It is null when the value is not a registered credential type OID.
        /// </remarks>
        public DerObjectIdentifier TcgCredentialType { get; init; }

        /// <summary>
        /// Gets the attribute value identifier.
        /// </summary>
        public static DerObjectIdentifier Id => TcgObjectIdentifiers.TcgAtTcgCredentialType;

        /// <summary>
        /// Encodes the credential type OID first and the attribute OID second.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(TcgCredentialType.ToAsn1Object(), Id);
        }

        /// <summary>
        /// Constructs an object of the <see cref="TcgCredentialTypeAttribute"/> sequence.
        /// </summary>
        /// <param name="tcgCredentialType"> The TCG credential type </param>
        public TcgCredentialTypeAttribute(DerObjectIdentifier tcgCredentialType)
        {
            TcgCredentialType = tcgCredentialType;
        }

        /// <summary>
        /// Constructs an object of the <see cref="TcgCredentialTypeAttribute"/> sequence.
        /// </summary>
        /// <param name="attribute"> A <see cref="X509Attribute"/> object. </param>
        public TcgCredentialTypeAttribute(X509Attribute attribute)
        {
            // Only the first attribute value is read. Its text form may be wrapped in brackets and
            // whitespace, which are stripped before the OID is built.
            var asn1Encodable = attribute.GetValues().FirstOrDefault();
            var charactersToTrim = new[] { '[', ']', ' ', '\t', '\n' };

            TcgCredentialType = asn1Encodable == null
                ? new DerObjectIdentifier(string.Empty)
                : new DerObjectIdentifier(asn1Encodable.ToString()?.Trim(charactersToTrim));
        }

        /// <summary>
        /// Returns a string representing the TCG credential type.
        /// </summary>
        /// <returns>A string representing the TCG credential type.</returns>
        public override string ToString()
        {
            var credentialTypeDisplayName = GetCredentialTypeDisplayName();

            if (!string.IsNullOrEmpty(credentialTypeDisplayName))
            {
                return $"TcgCredentialType: {TcgCredentialType.Id} ({credentialTypeDisplayName})";
            }

            return $"TcgCredentialType: {TcgCredentialType.Id}";
        }

        /// <summary>
        /// Gets the display name of the credential type.
        /// </summary>
        /// <returns>The display name.</returns>
        public string GetCredentialTypeDisplayName()
        {
            // Looks up by OID string. No match returns the default pair, which the check below
            // treats as "not found".
            var result = CredentialType.CredentialTypeObjectIdentifiers.FirstOrDefault(kvp =>
            {
                return kvp.Value == TcgCredentialType.Id;
            });

            // The default pair has a null value, so a real registered entry never equals it.
            if (!result.Equals(default(KeyValuePair<CredentialType.Enumerated, string>)))
            {
                return result.Key.ToString();
            }

            return null;
        }

        /// <summary>
        /// Converts the TCG credential type information to a dictionary with key-value pairs.
        /// </summary>
        /// <returns>A dictionary <c>Dictionary&lt;string, string&gt;</c> containing the key-value pairs representing the TCG credential type information.</returns>
        public Dictionary<string, string> ToKeyValuePairs()
        {
            // "Oid" is always present. "CredentialTypeString" is added only for a registered OID.
            var keyValuePairs = new Dictionary<string, string>
            {
                { "Oid", TcgCredentialType.Id }
            };

            var credentialTypeDisplayName = GetCredentialTypeDisplayName();

            if (!string.IsNullOrEmpty(credentialTypeDisplayName))
            {
                keyValuePairs["CredentialTypeString"] = credentialTypeDisplayName;
            }

            return keyValuePairs;
        }
    }
}
