/*
 * Holds a session origin: username, session id, version, network type, address type and address,
 * set only by the constructor, with value equality over all six fields. Extension methods copy an
 * origin and convert it to and from SDPOrigin. Every path that builds an Origin, the conversions
 * included, goes through the constructor that rejects a username containing a space.
 */
namespace Ozeki.Media.Session
{
    using System;
    using Ozeki.VoIP.SDP.Message.SDPData;
    using Ozeki.VoIP.SDP.Message.SDPFields;
    using Ozeki.Common.Exceptions;

    public class Origin : IEquatable<Origin>
    {
        public string Username { get; private set; }

        public string SessionId { get; private set; }

        public virtual string SessionVersion { get; private set; }

        public NetType NetType { get; private set; }

        public AddressType AddressType { get; private set; }

        public string Uri { get; private set; } 

        public Origin(string username, string sessionId, string sessionVersion, NetType netType, AddressType addressType, string uri)
        {
            // Only the space character is checked; a null username fails on the Contains call
            // rather than with the VoIPException.
            if (username.Contains(" ")) throw new VoIPException((int)VoIPExceptions.UsernameMustNotContainSpaces, "Username must not contain spaces.", null);

            Username = username;
            SessionId = sessionId;
            SessionVersion = sessionVersion;
            NetType = netType;
            AddressType = addressType;
            Uri = uri;
        }

        /// <summary>
        /// Defaults to network type IN and address type IP4.
        /// </summary>
        public Origin(string username, string sessionId, string sessionVersion, string uri)
            : this(username, sessionId, sessionVersion, NetType.IN, AddressType.IP4, uri)
        {

        }

        public override bool Equals(object obj)
        {
            var other = obj as Origin;

            // Null and non-Origin objects are unequal; an Origin is compared field by field.
            if (other == null) return false;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // Sums the six field hashes, which agrees with Equals because equal origins have equal
            // fields; a null string field makes this throw.
            return (Username.GetHashCode() +
                    SessionId.GetHashCode() +
                    SessionVersion.GetHashCode() +
                    NetType.GetHashCode() +
                    AddressType.GetHashCode() +
                    Uri.GetHashCode());
        }

        public bool Equals(Origin other)
        {
            // The cast to object makes this a plain reference check against null, whatever ==
            // operators exist.
            if ((object)other == null) return false;
            // String == compares by ordinal value, so origins differing only in letter case are
            // unequal.
            if (other.Username != this.Username) return false;
            if (other.SessionId != this.SessionId) return false;
            if (other.SessionVersion != this.SessionVersion) return false;
            if (other.NetType != this.NetType) return false;
            if (other.AddressType != this.AddressType) return false;
            if (other.Uri != this.Uri) return false;
            return true;
        }
    }

    public static class OriginEx
    {
        /// <summary>
        /// The copy keeps all six fields, network and address type included.
        /// </summary>
        public static Origin Clone(this Origin origin)
        {
            return new Origin(origin.Username, origin.SessionId, origin.SessionVersion, origin.NetType, origin.AddressType, origin.Uri);
        }

        public static Origin AsOrigin(this SDPOrigin sdpOrigin)
        {
            // Goes through the constructor, so an SDP origin whose username has a space throws
            // here.
            return new Origin(sdpOrigin.Username, sdpOrigin.SessionId, sdpOrigin.SessionVersion, sdpOrigin.Nettype, sdpOrigin.AddrType, sdpOrigin.UnicastAddress);
        }

        public static SDPOrigin AsSDPOrigin(this Origin origin)
        {
            // Fields are passed in the same order AsOrigin reads them, with Uri in the
            // unicast-address position.
            return new SDPOrigin(origin.Username, origin.SessionId, origin.SessionVersion, origin.NetType, origin.AddressType, origin.Uri);
        }
    }
}
