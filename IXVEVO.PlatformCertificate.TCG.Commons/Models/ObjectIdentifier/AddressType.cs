namespace IXVEVO.PlatformCertificate.TCG.Commons.Models.ObjectIdentifier
{
    using System;
    using System.Collections.Generic;
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Represents the MAC address types that a <code>ComponentAddress</code> may carry.
    /// </summary>
    /// <remarks>
    /// Only the MAC object identifiers are represented. A cellular adapter is identified by its <i>IMEI</i>, not by a MAC address, so it carries no address OID.
    /// </remarks>
    public class AddressType
    {
        public enum Enumerated
        {
            /// <summary>
            /// Ethernet MAC address.
            /// </summary>
            EthernetMac,

            /// <summary>
            /// WLAN MAC address.
            /// </summary>
            WlanMac,

            /// <summary>
            /// Bluetooth MAC address.
            /// </summary>
            BluetoothMac
        }

        /// <summary>
        /// Every Enumerated member needs an entry here. A missing entry makes ToDerObjectIdentifier
        /// throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Enumerated, string> _addressTypeObjectIdentifiers = new()
        {
            { Enumerated.EthernetMac, "2.23.133.17.1" },
            { Enumerated.WlanMac, "2.23.133.17.2" },
            { Enumerated.BluetoothMac, "2.23.133.17.3" }
        };

        /// <summary>
        /// Gets the address type.
        /// </summary>
        public Enumerated Type { get; init; }

        /// <summary>
        /// Constructs an object of the <see cref="AddressType"/> OID.
        /// </summary>
        /// <param name="type"> The address type </param>
        public AddressType(Enumerated type)
        {
            Type = type;
        }

        /// <summary>
        /// Converts the <see cref="Type"/> to a <see cref="DerObjectIdentifier"/>.
        /// </summary>
        /// <returns>A <see cref="DerObjectIdentifier"/> of <see cref="Type"/>.</returns>
        public DerObjectIdentifier ToDerObjectIdentifier()
        {
            return new DerObjectIdentifier(_addressTypeObjectIdentifiers[Type]);
        }

        /// <summary>
        /// Equality and the hash code depend only on Type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not AddressType addressType)
            {
                return false;
            }

            return Type == addressType.Type;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type);
        }

        /// <summary>
        /// Creates the <see cref="AddressType"/> matching a <code>TCGComponentIdentifier</code> <code>ComponentClassValue</code>.
        /// </summary>
        /// <remarks>
        /// The cellular identifiers (<code>00090007</code>, <code>00090008</code>, <code>00090009</code>) carry an IMEI rather than a MAC address, so they have no <see cref="AddressType"/> and are rejected.
        /// </remarks>
        /// <param name="componentClassValue"> The component class value, e.g. <code>00090002</code> </param>
        /// <returns>The matching <see cref="AddressType"/>.</returns>
        /// <exception cref="ArgumentException"> The class value is a cellular identifier, which has no MAC <see cref="AddressType"/>. </exception>
        public static AddressType CreateInstanceByComponentClassValue(string componentClassValue)
        {
            // Any class value not listed, including null, maps to the Ethernet MAC type.
            return componentClassValue switch
            {
                "00090000" or "00090002" or "00090006" => new AddressType(Enumerated.EthernetMac),
                "00090007" or "00090008" or "00090009" =>
                    throw new ArgumentException("A cellular adapter is identified by its IMEI and carries no ComponentAddress. AddressType is a closed enumeration of the Ethernet, WLAN and Bluetooth MAC OIDs, so a cellular identifier cannot be expressed as one.", nameof(componentClassValue)),
                "00090003" => new AddressType(Enumerated.WlanMac),
                "00090004" => new AddressType(Enumerated.BluetoothMac),
                _ => new AddressType(Enumerated.EthernetMac)
            };
        }
    }
}
