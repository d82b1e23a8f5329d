/*
 * Holds, for each controller vendor, the settings used to connect to it as data-contract classes
 * that serialize their marked properties. The abstract base gives the subclasses value equality by
 * reflection, so they declare only properties. Two details are equal when they share a runtime
 * type and each public property holds equal values. The hash depends on the type alone.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.WiFi.Contracts
{
    /// <summary>
    /// How to reach a controller. Equal by value, as the controller they belong to is.
    /// </summary>
    [DataContract]
    public abstract class ConnectionDetails
    {
        /// <summary>
        /// Property values go through the static object.Equals, so two nulls match and strings
        /// compare by content. A MerakiConnectionDetails with ApiKey "k" and OrganizationId "1"
        /// equals another with the same two values. It never equals a RuckusConnectionDetails, even
        /// when every property of both is null, because the runtime types differ.
        /// </summary>
        public override bool Equals(object obj) =>
            obj != null && obj.GetType() == GetType() && GetType().GetProperties().All(property => Equals(property.GetValue(this), property.GetValue(obj)));

        /// <summary>
        /// Hashing only the type stays consistent with Equals, since equal objects share a type,
        /// but every instance of one subclass gets the same hash.
        /// </summary>
        public override int GetHashCode() => GetType().GetHashCode();
    }

    [DataContract]
    public sealed class AerohiveConnectionDetails : ConnectionDetails
    {
        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string ClientSecret { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string RedirectUri { get; set; }

        [DataMember]
        public string User { get; set; }
    }

    [DataContract]
    public sealed class MerakiConnectionDetails : ConnectionDetails
    {
        [DataMember]
        public string ApiKey { get; set; }

        [DataMember]
        public string OrganizationId { get; set; }
    }

    [DataContract]
    public sealed class RuckusConnectionDetails : ConnectionDetails
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Hostname { get; set; }
    }

    [DataContract]
    public sealed class UbiquitiConnectionDetails : ConnectionDetails
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public int MaxConcurrentRequests { get; set; }

        [DataMember]
        public ushort Port { get; set; }

        [DataMember]
        public bool IgnoreCertificateErrors { get; set; }

        [DataMember]
        public string SiteName { get; set; }
    }

    [DataContract]
    public sealed class ArubaAirwaveConnectionDetails : ConnectionDetails
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public int MaxConcurrentRequests { get; set; }

        [DataMember]
        public ushort Port { get; set; }

        [DataMember]
        public bool IgnoreCertificateErrors { get; set; }
    }
}
