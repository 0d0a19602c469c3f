namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.ObjectIdentifier
{
    using System;
    using System.Collections.Generic;
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the registries that a component class may belong to.
    /// </summary>
    public class ComponentClassRegistry
    {
        public enum Enumerated
        {
            /// <summary>
            /// TCG component class registry.
            /// </summary>
            Tcg,

            /// <summary>
            /// IETF component class registry.
            /// </summary>
            Ietf,

            /// <summary>
            /// DMTF component class registry.
            /// </summary>
            Dmtf
        }

        /// <summary>
        /// Every Enumerated member needs an entry here, or ToDerObjectIdentifier throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Enumerated, string> _componentClassRegistries = new()
        {
            { Enumerated.Tcg, "2.23.133.18.3.1" },
            { Enumerated.Ietf, "2.23.133.18.3.2" },
            { Enumerated.Dmtf, "2.23.133.18.3.3" }
        };

        /// <summary>
        /// Gets the component class registry.
        /// </summary>
        public Enumerated Type { get; init; }

        /// <summary>
        /// Constructs an object of the <see cref="ComponentClassRegistry"/> OID.
        /// </summary>
        /// <param name="type"> The component class registry </param>
        public ComponentClassRegistry(Enumerated type)
        {
            Type = type;
        }

        /// <summary>
        /// Converts the <see cref="Type"/> to a <see cref="DerObjectIdentifier"/>.
        /// </summary>
        /// <returns>A <see cref="DerObjectIdentifier"/> of <see cref="Type"/>.</returns>
        public DerObjectIdentifier ToDerObjectIdentifier()
        {
            return new DerObjectIdentifier(_componentClassRegistries[Type]);
        }

        /// <summary>
        /// Equality and the hash code depend only on Type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not ComponentClassRegistry componentClassRegistry)
            {
                return false;
            }

            return Type == componentClassRegistry.Type;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type);
        }
    }
}
