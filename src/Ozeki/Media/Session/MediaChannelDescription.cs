/*
 * Models one media line of a session description: the media type, port, transport protocol,
 * direction, codecs, per-payload-type format parameters, connection addresses, crypto offers and
 * extra attributes. Every constructor chains to the four-argument one, which creates all the
 * collections empty. The longer overloads then copy the supplied sequences into those collections
 * and skip any sequence that is null. RealPort keeps the port given at construction, so Disable
 * can zero Port and Enable can put it back. The extension class adds a Clone built on the
 * nine-argument constructor, plus send and receive checks that combine direction and port.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.Media.Session
{
    public class MediaChannelDescription
    {
        /// <summary>
        /// Port that Enable restores. Clone sets it separately because it passes the current Port,
        /// which is 0 after Disable; without that step a cloned disabled channel could never be
        /// re-enabled on its old port.
        /// </summary>
        internal int RealPort {get;set;}
        public MediaType MediaType {get; private set;}
        public int Port{get; private set;}
        public MediaProtocol MediaProtocol{get; private set;}
        public List<CodecDescription> SupportedCodecs {get; private set;}
        public CommunicationMode CommunicationMode{get;set;}
        public Dictionary<Int32, string> MediaFormats { get; private set; }
        public List<string> Connections { get; private set; }
        public List<CryptoDescription> AvailableCryptos { get; private set; }
        public List<MediaAttribute> Attributes { get; private set; }

        public MediaChannelDescription(MediaType mediaType, int port, MediaProtocol mediaProtocol, CommunicationMode communicationMode)
        {
            this.MediaType = mediaType;
            Port = port;
            RealPort = port;
            MediaProtocol = mediaProtocol;
            CommunicationMode = communicationMode;

            SupportedCodecs = new List<CodecDescription>();
            MediaFormats = new Dictionary<Int32, String>();
            Connections = new List<string>();
            AvailableCryptos = new List<CryptoDescription>();
            // Every list and the dictionary exist before any overload copies into them, so none of
            // these properties is ever null.
            Attributes = new List<MediaAttribute>();
        }

        internal MediaChannelDescription(MediaType mediaType, int port, MediaProtocol mediaProtocol, CommunicationMode commMode, IEnumerable<CodecDescription> codecs, Dictionary<Int32, String> fmtpValues, IEnumerable<CryptoDescription> cryptos)
            : this(mediaType, port, mediaProtocol, commMode, codecs, fmtpValues, cryptos, null, null)
        {
        }

        public MediaChannelDescription(MediaType mediaType, int port, MediaProtocol mediaProtocol, CommunicationMode commMode, IEnumerable<CodecDescription> codecs, Dictionary<Int32, String> fmtpValues, IEnumerable<CryptoDescription> cryptos, IEnumerable<MediaAttribute> attributes, IEnumerable<string> connections)
            : this(mediaType, port, mediaProtocol, commMode)
        {
            if (codecs != null)
            {
                foreach (CodecDescription codec in codecs)
                {
                    SupportedCodecs.Add(codec);
                }
            }

            if (fmtpValues != null)
            {
                foreach (KeyValuePair<Int32, String> fmtpLine in fmtpValues)
                {
                    // The source is itself a Dictionary, so its keys are unique and Add cannot
                    // throw on a duplicate here.
                    MediaFormats.Add(fmtpLine.Key, fmtpLine.Value);
                }
            }	

            if (cryptos != null)
            {
                foreach (CryptoDescription crypto in cryptos)
                {
                    AvailableCryptos.Add(crypto);
                }
            }

            if (attributes != null)
            {
                foreach (MediaAttribute attr in attributes)
                {
                    Attributes.Add(attr);
                }
            }

            if (connections != null)
            {
                foreach (string conn in connections)
                {
                    Connections.Add(conn);
                }
            }
        }

        /// <summary>
        /// Copies only connections and codecs. The format, attribute and crypto collections stay
        /// empty.
        /// </summary>
        protected MediaChannelDescription(MediaType mediaType, int port, MediaProtocol mediaProtocol, CommunicationMode communicationMode, IEnumerable<string> connections, IEnumerable<CodecDescription> codecs)
            : this(mediaType, port, mediaProtocol, communicationMode)
        {
            if (connections != null)
            {
                foreach (string conn in connections)
                {
                    Connections.Add(conn);
                }
            }

            if (codecs != null)
            {
                foreach (CodecDescription codec in codecs)
                {
                    SupportedCodecs.Add(codec);
                }
            }

            AvailableCryptos = new List<CryptoDescription>();
        }

        /// <summary>
        /// Passes no connections, so a channel built this way has codecs only.
        /// </summary>
        public MediaChannelDescription(MediaType mediaType, int port, MediaProtocol mediaProtocol, CommunicationMode communicationMode, IEnumerable<CodecDescription> codecs)
            :this(mediaType,port,mediaProtocol,communicationMode, null, codecs)
        {
        }

        /// <summary>
        /// Forces SendReceive whatever direction the channel had before it was disabled, as well as
        /// restoring the original port.
        /// </summary>
        internal void Enable() 
        {
            Port = RealPort;
            CommunicationMode = CommunicationMode.SendReceive;
        }

        /// <summary>
        /// Port 0 makes CanSendMedia and CanReceiveMedia return false and drops the channel from
        /// MediaDescription.ActiveMediaTypes. CommunicationMode is left unchanged.
        /// </summary>
        internal void Disable()
        {
            Port = 0;
        }

        /// <summary>
        /// Returns a string with a=fmtp attribute of the specified codec. If not exist, returns null.
        /// </summary>
        internal string GetFmtpString(int payloadType)
        {
            if (MediaFormats.ContainsKey(payloadType))
            {
                return MediaFormats[payloadType];
            }

            return null;
        }
    }


    public static class MediaChannelDescriptionEx
    {
        internal static MediaChannelDescription Clone(this MediaChannelDescription mcd)
        {
            // The copy gets new lists and a new dictionary, but the elements inside them are the
            // same objects; for example, CryptoDescription instances are shared with the source
            // channel.
            return new MediaChannelDescription(mcd.MediaType, mcd.Port, mcd.MediaProtocol, mcd.CommunicationMode, mcd.SupportedCodecs, mcd.MediaFormats, mcd.AvailableCryptos, mcd.Attributes, mcd.Connections) { RealPort = mcd.RealPort };
        }

        /// <summary>
        /// Returns false only for Inactive, ReceiveOnly or port 0. For example, SendOnly on port
        /// 5004 gives true, and SendReceive on port 0 gives false. Any other mode, Unknown
        /// included, passes.
        /// </summary>
        public static bool CanSendMedia(this MediaChannelDescription channelDesc)
        {
            if (channelDesc.CommunicationMode == CommunicationMode.Inactive)
                return false;
            if (channelDesc.CommunicationMode == CommunicationMode.ReceiveOnly)
                return false;
            if (channelDesc.Port == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Mirrors CanSendMedia with SendOnly in place of ReceiveOnly, so a SendReceive channel on
        /// a nonzero port passes both checks.
        /// </summary>
        public static bool CanReceiveMedia(this MediaChannelDescription channelDesc)
        {
            if (channelDesc.CommunicationMode == CommunicationMode.SendOnly)
                return false;
            if (channelDesc.CommunicationMode == CommunicationMode.Inactive)
                return false;
            if (channelDesc.Port == 0)
                return false;

            return true;
        }
    }
}
