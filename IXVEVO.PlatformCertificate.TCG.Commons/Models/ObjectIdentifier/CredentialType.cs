namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.ObjectIdentifier
{
    using System;
    using System.Collections.Generic;
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the object identifiers of the credential types that certificate attributes may carry.
    /// </summary>
    public class CredentialType
    {
        /// <summary>
        /// Gets the object identifiers of the credential types.
        /// </summary>
        public static Dictionary<Enumerated, string> CredentialTypeObjectIdentifiers => _credentialTypeObjectIdentifiers;

        /// <summary>
        /// The member names are also used as the display names in TcgCredentialTypeAttribute.
        /// </summary>
        public enum Enumerated
        {
            /// <summary>
            /// Platform credential.
            /// </summary>
            Platform,

            /// <summary>
            /// Delta platform credential.
            /// </summary>
            DeltaPlatform
        }

        /// <summary>
        /// GetCredentialTypeDisplayName searches these values in reverse. An OID added here becomes
        /// recognised there too.
        /// </summary>
        private static readonly Dictionary<Enumerated, string> _credentialTypeObjectIdentifiers = new()
        {
            { Enumerated.Platform, "2.23.133.8.2" },
            { Enumerated.DeltaPlatform, "2.23.133.8.5" }
        };

        /// <summary>
        /// Gets the credential type.
        /// </summary>
        public Enumerated Type { get; init; }

        /// <summary>
        /// Constructs an object of the <see cref="CredentialType"/> OID.
        /// </summary>
        /// <param name="type"> The credential type </param>
        public CredentialType(Enumerated type)
        {
            Type = type;
        }

        /// <summary>
        /// Converts the <see cref="Type"/> to a <see cref="DerObjectIdentifier"/>.
        /// </summary>
        /// <returns> A <see cref="DerObjectIdentifier"/> of <see cref="Type"/>. </returns>
        public DerObjectIdentifier ToDerObjectIdentifier()
        {
            return new DerObjectIdentifier(_credentialTypeObjectIdentifiers[Type]);
        }

        /// <summary>
        /// Equality and the hash code depend only on Type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not CredentialType credentialType)
            {
                return false;
            }

            return Type == credentialType.Type;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type);
        }
    }
}
