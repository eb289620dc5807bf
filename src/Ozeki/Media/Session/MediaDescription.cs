/*
 * Holds a whole session description: the session name, the origin, an optional session-level
 * connection address, the media channels and the session attributes. Every per-type lookup walks
 * MediaChannels in order and stops at the first channel of the requested type. A later channel of
 * that same type is never consulted, even when the first one lacks the payload type. GetConnection
 * prefers the session-level address and otherwise falls back to the first connection of the first
 * channel. GetLocalAddressToConnection builds on GetConnection and asks the network helper which
 * local address faces that peer. Clone rebuilds the description from a cloned origin, cloned
 * channels and cloned attributes.
 */
using System.Collections.Generic;

namespace Ozeki.Media.Session
{
    public class MediaDescription
    {
        public string SessionName { get; set; }

        public string Connection { get; private set; }

        public Origin Origin { get; set; }

        public List<MediaChannelDescription> MediaChannels { get; private set; }

        /// <summary>
        /// Never null after construction, because a null argument is replaced by an empty list.
        /// </summary>
        public IEnumerable<SessionAttribute> Attributes { get; private set; }



        public MediaDescription(string sessionName, Origin origin, string connection, List<MediaChannelDescription> channels)
            :this(sessionName, origin, connection, channels, null) 
        {
        }

        public MediaDescription(string sessionName, Origin origin, string connection, List<MediaChannelDescription> channels, IEnumerable<SessionAttribute> attributes)
        {
            SessionName = sessionName;
            Origin = origin;
            Connection = connection;
            // Stores the caller's list itself, not a copy, so later changes made through either
            // reference are visible in both. Among these members, only GetCommunicationMode checks
            // this property for null.
            MediaChannels = channels;
            Attributes = attributes ?? new List<SessionAttribute>();
        }


	/// <summary>
	/// Built anew on each read. It lists the type of every channel whose port is nonzero and whose
	/// mode is not Inactive, and it keeps duplicates. For example, audio on port 0 plus video
	/// SendOnly on 5006 yields only Video.
	/// </summary>
	public IEnumerable<MediaType> ActiveMediaTypes
        {
            get
            {
                List<MediaType> list = new List<MediaType>();
                foreach (MediaChannelDescription mcd in MediaChannels)
                {
                    if (mcd.Port != 0 && mcd.CommunicationMode != CommunicationMode.Inactive)
                        list.Add(mcd.MediaType);
                }

                return list;
            }
        }

        
        public string GetConnection()
        {
            // A null or empty session-level address both count as absent and trigger the fallback
            // to the first channel.
            if (!string.IsNullOrEmpty(this.Connection))
                return this.Connection;
            else
            {
                if (MediaChannels.Count == 0)
                    return null;

                if (MediaChannels[0].Connections.Count == 0)
                    return null;

                return MediaChannels[0].Connections[0];
            }
        }


        public CodecDescription GetCodecDescription(MediaType mediaType, int payloadType)
        {
            foreach (MediaChannelDescription desc in MediaChannels)
            {
                // The first channel of the requested type decides the result. If its codecs lack
                // the payload type, the method returns null without checking later channels.
                if (desc.MediaType == mediaType)
                {
                    foreach (CodecDescription codecDesc in desc.SupportedCodecs)
                    {
                        if (codecDesc.CodecPayloadType == payloadType)
                        {
                            return codecDesc;
                        }
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The session's direction is taken from the first audio channel. A description with only
        /// video channels returns Unknown, even though those channels have their own modes.
        /// </summary>
        public CommunicationMode GetCommunicationMode()
        {
            if (MediaChannels == null) return CommunicationMode.Unknown; 

            foreach (MediaChannelDescription desc in MediaChannels)
	        {
                 if (desc.MediaType == MediaType.Audio)
                 {
                     return desc.CommunicationMode;
                 }
	        }

            return CommunicationMode.Unknown;
        }
    }


    public static class MediaDescriptionEx
    {
        /// <summary>
        /// Perform a deep clone of this MediaDescription instance
        /// </summary>
        public static MediaDescription Clone(this MediaDescription mediaDescription)
        {
            if (mediaDescription == null) return null;

            // The origin is cloned first, so the copy never shares an Origin instance with the
            // source.
            Origin origin = mediaDescription.Origin.Clone();

            List<MediaChannelDescription> newChannels = new List<MediaChannelDescription>();

            // MediaChannels
            foreach (MediaChannelDescription mcd in mediaDescription.MediaChannels)
            {
                // Each channel goes through the channel Clone extension, which keeps RealPort, so
                // disabled channels in the copy can still be re-enabled.
                newChannels.Add(mcd.Clone());
            }


            // Attributes
            List<SessionAttribute> newAttributes = new List<SessionAttribute>();
            // This loop needs no null check, because the constructor guarantees a non-null
            // Attributes sequence.
            foreach (SessionAttribute attr in mediaDescription.Attributes)
            {
                    newAttributes.Add(attr.Clone());
            }

            return new MediaDescription(mediaDescription.SessionName, origin, mediaDescription.Connection, newChannels, newAttributes);
        }

        /// <summary>
        /// Returns a string with a=fmtp attribute of the selected media. If not exist, returns null.
        /// </summary>
        public static string GetFmtpString(this MediaDescription mediaDescription, MediaType mediaType, int payloadType)
        {
            foreach (MediaChannelDescription desc in mediaDescription.MediaChannels)
            {
                // Same first-match rule as GetCodecDescription. The result is null when the first
                // channel of this type has no format line for the payload type.
                if (desc.MediaType == mediaType)
                {
                    if (desc.MediaFormats.ContainsKey(payloadType))
                    {
                        return desc.MediaFormats[payloadType];
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the MediaChannelDescription based on mediaType
        /// </summary>
        /// <param name="mediaType">MediaType</param>
        /// <returns>The MediaChannelDescription of the MediaDescription Channel whose MediaType property value is the mediaType</returns>
        public static MediaChannelDescription GetChannelDescription(this MediaDescription mediaDescription, MediaType mediaType)
        {
            // Returns the first channel of the type, or null if there is none.
            foreach (MediaChannelDescription desc in mediaDescription.MediaChannels)
            {
                if (desc.MediaType == mediaType)
                {
                    return desc;
                }
            }
            return null;
        }

        /// <summary>
        /// Get the own address from the interface used to communicate with the peer.
        /// </summary>
        public static string GetLocalAddressToConnection(this MediaDescription mediaOffer)
        {
            if (mediaOffer == null)
                return null;

            string connectionAddress = mediaOffer.GetConnection();

            if (connectionAddress == null)
                return null;

            // remote address
            System.Net.IPAddress remoteIP;
            // Only literal IP addresses parse. A host name fails, leaves remoteIP null and makes
            // the method return null.
            System.Net.IPAddress.TryParse(connectionAddress, out remoteIP);

            if (remoteIP == null)
                return null;

            // local address
            Ozeki.Network.NetworkInfo info = Network.IPAddressExtensions.GetNetworkInformation(remoteIP);

            // Null when the network helper finds no local address for that remote address.
            if (info.LocalAddress == null)
                return null;

            return info.LocalAddress.ToString();
        }
    }
}
