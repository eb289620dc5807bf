/*
 * Converts media session descriptions to SDP messages and back. CreateSDPMessage fills in the
 * session name, a zero time field, the origin, an optional IP4 connection and session attributes.
 * It then builds one media section per channel through AsSDPMediaDescription, which writes rtpmap,
 * fmtp, crypto and direction attributes from the channel's codecs and mode. CreateMediaDescription
 * goes the other way: AsMediaChannelDescription maps each media section's type and protocol, takes
 * the direction from its attributes, and resolves codecs from the format list. The codec manager
 * is the only shared state, and it is consulted only for formats that have no rtpmap attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common; 
using Ozeki.Media;
using Ozeki.Media.Codec;
using Ozeki.Media.Session;
using Ozeki.VoIP.SDP.Message;
using Ozeki.VoIP.SDP.Message.SDPData;
using Ozeki.VoIP.SDP.Message.SDPFields;
using Ozeki.VoIP.SDP.Message.SDPFields.SDPAttributes;

namespace Ozeki.VoIP.SDP.SDPProvider
{
  internal class SimpleSDPProvider : ISDPProvider
  {
    /// <summary>
    /// Used only by GetCodecs, to describe payload formats that arrive without a matching rtpmap
    /// attribute.
    /// </summary>
    private ICodecFactoryManager _codecManager;

    public SimpleSDPProvider(DependencyContainer container)
    {
      // The manager is resolved once, at construction, and kept for the life of the provider.
      _codecManager = container.Resolve<ICodecFactoryManager>();
    }

    public SimpleSDPProvider(ICodecFactoryManager codecManager)
    {
      _codecManager = codecManager;
    }
    
    public virtual SDPMessage CreateSDPMessage(MediaDescription desc)
    {
      SDPMessage sdp = new SDPMessage();

      sdp.SessionName = new SDPSessionName(desc.SessionName);

      // Writes the single time field "0 0", which SDP reads as a session not bounded in time.
      SetTime(sdp, 0UL, 0UL);

      sdp.Origin = desc.Origin.AsSDPOrigin();

      // The session-level connection line is written only when an address is set, and it is always
      // tagged IN IP4 whatever the address text holds.
      if (desc.Connection != null)
      {
        sdp.Connection = new SDPConnection(NetType.IN, AddressType.IP4, new SDPConnectionAddress(desc.Connection));
      }

      List<SDPMediaDescription> mediaDescriptions = new List<SDPMediaDescription>();
      // Media sections keep the same order as the channels.
      foreach (MediaChannelDescription mcd in desc.MediaChannels)
      {
        mediaDescriptions.Add(AsSDPMediaDescription(mcd));
      }            
      sdp.MediaDescriptions = mediaDescriptions;

      List<SDPAttribute> attributes = new List<SDPAttribute>();
      foreach (SessionAttribute attrib in desc.Attributes)
      {
        attributes.Add(new SDPAttribute(attrib.Name, attrib.Value));
      }


      sdp.Attributes = attributes;

      return sdp;
    }

    /// <summary>
    /// Reuses an existing Times object but replaces any earlier time fields with exactly this one
    /// start/stop pair.
    /// </summary>
    protected void SetTime(SDPMessage sdp, ulong start, ulong stop)
    {
      if (sdp.Times == null)
      {
        sdp.Times = new SDPTimeData();
      }

      sdp.Times.TimeFields = new SDPTime[] { new SDPTime(start, stop) };
    }

    /// <summary>
    /// Attributes are added in a fixed order: rtpmap and fmtp per codec, then crypto lines, then
    /// one direction attribute, then the channel's remaining attributes.
    /// </summary>
    protected virtual SDPMediaDescription AsSDPMediaDescription(MediaChannelDescription mcd)
    {
      SDPMediaDescription sdpMediaDescription = new SDPMediaDescription();

      SDPMediaType mediaType = AsSDPMediaType(mcd.MediaType);
      MediaTransportProtocol transportProtocol = AsSDPMediaTransportProtocol(mcd.MediaProtocol);

      uint port = (uint)mcd.Port;

      // A channel with no codecs is advertised with port 0, the SDP marker for a disabled stream.
      // For example, port 5004 with an empty codec list yields port 0, and no direction attribute
      // is written later.
      if ((mcd.SupportedCodecs == null) || (mcd.SupportedCodecs.Count == 0))
      {
        port = 0;
      } 
            
      sdpMediaDescription.Media = new SDPMedia(mediaType, transportProtocol, port, 0);

      // Each channel-level connection is written as IN IP4, in list order.
      if (mcd.Connections != null)
      {
        List<SDPConnection> connections = new List<SDPConnection>(mcd.Connections.Count);
        foreach (String con in mcd.Connections)
        {
          connections.Add(new SDPConnection(NetType.IN, AddressType.IP4, new SDPConnectionAddress(con)));
        }
        sdpMediaDescription.Connections = connections;
      }

      List<SDPAttribute> attributes = new List<SDPAttribute>();

      if (mcd.SupportedCodecs != null)
      {
        foreach (CodecDescription codec in mcd.SupportedCodecs)
        {
          attributes.Add(new SDPAttrRtpmap((uint)codec.CodecPayloadType, codec.Name,
            codec.SampleRate));                                    

          // The m-line format list follows codec order, so codecs with payload types 0 and 8 give
          // the formats "0 8".
          sdpMediaDescription.Media.Fmt.Add(codec.CodecPayloadType.ToString());

          // An fmtp line is added only when MediaFormats has an entry keyed by the payload type.
          // Its value is "payload params", so payload 101 with "0-15" gives "101 0-15".
          if (mcd.MediaFormats.ContainsKey(codec.CodecPayloadType)) //has format specific parameters
          {
            attributes.Add(new SDPAttrFmtp("fmtp", String.Format("{0} {1}", codec.CodecPayloadType, mcd.MediaFormats[codec.CodecPayloadType])));
          }
                    
        }
      }

      if (mcd.AvailableCryptos != null)
      {
        foreach (CryptoDescription crypto in mcd.AvailableCryptos)
        {
          attributes.Add(new SDPAttrCrypto(crypto.Tag, crypto.CryptoSuiteString, crypto.KeyParamsString, crypto.SessionParams));
        }
      }

      // The direction attribute is written only for an active port. An Unknown mode throws
      // ArgumentException, and a value outside the enum adds no direction at all.
      if (port > 0) //network communication
      {
        switch (mcd.CommunicationMode)
        {
          case CommunicationMode.Unknown:
            throw new ArgumentException("Unknown communication mode!");                        
          case CommunicationMode.SendOnly:
            attributes.Add(new SDPAttrSendOnly());
            break;
          case CommunicationMode.ReceiveOnly:
            attributes.Add(new SDPAttrReceiveOnly());
            break;
          case CommunicationMode.SendReceive:
            attributes.Add(new SDPAttrSendRecv());
            break;
          case CommunicationMode.Inactive:
            attributes.Add(new SDPAttrInactive());
            break;
         

          default:
            break;
        }
      }

      // Other attributes are skipped when an equal one is already in the list, as judged by
      // SDPAttribute equality.
      foreach (MediaAttribute attr in mcd.Attributes) //add other attributes
      {
        SDPAttribute sdpAttr = new SDPAttribute(attr.Name, attr.Value);
        if (attributes.Contains(sdpAttr))
        {
          continue;
        }
        string sdpAttrName = attr.Name.ToLower();
        // Direction names are matched case-insensitively and dropped, so the only direction
        // written is the one derived from CommunicationMode, and none appears when the port is 0.
        if (sdpAttrName == "sendonly" || sdpAttrName == "recvonly" || sdpAttrName == "inactive" || sdpAttrName == "sendrecv")
        {
          continue;
        }
        attributes.Add(sdpAttr);
      }


      sdpMediaDescription.Attributes = attributes;
                   
      return sdpMediaDescription;
    }

    /// <summary>
    /// This mapping loses detail: RTP_AVPF becomes RTP_AVP, and every TCP variant becomes TCP. Read
    /// back through AsPHSMediaProtocol, such a channel returns as RTP_AVP or TCP. Unlisted values
    /// throw NotSupportedException.
    /// </summary>
    protected MediaTransportProtocol AsSDPMediaTransportProtocol(MediaProtocol mp)
    {
      switch (mp)
      {
        case MediaProtocol.RTP_AVP:
          return MediaTransportProtocol.RTP_AVP;
        case MediaProtocol.RTP_SAVP:
          return MediaTransportProtocol.RTP_SAVP;
        case MediaProtocol.TCP:
          return MediaTransportProtocol.TCP;
        case MediaProtocol.RTP_AVPF:
          return MediaTransportProtocol.RTP_AVP;
        case MediaProtocol.TCP_BFCP:
          return MediaTransportProtocol.TCP;
        case MediaProtocol.TCP_TLS:
          return MediaTransportProtocol.TCP;
        case MediaProtocol.TCP_TLS_BFCP:
          return MediaTransportProtocol.TCP;
      }
      throw new NotSupportedException("Conversational error!");
    }

    /// <summary>
    /// Data and Control are both written as application, so they come back as Application on the
    /// reverse path. Unlisted values throw NotSupportedException.
    /// </summary>
    protected SDPMediaType AsSDPMediaType(MediaType mt)
    {

      switch (mt)
      {
        case MediaType.Application:
            return SDPMediaType.application;
        case MediaType.Audio:
            return SDPMediaType.audio;
        case MediaType.Message:
            return SDPMediaType.message;
        case MediaType.Text:
            return SDPMediaType.text;
        case MediaType.Video:
            return SDPMediaType.video;
        case MediaType.Data:
            return SDPMediaType.application;
        case MediaType.Control:
            return SDPMediaType.application;
      }
      throw new NotSupportedException("Conversational error!");
    }

    /// <summary>
    /// Returns the mode of the first channel, whatever its media type. A null description or one
    /// with no channels gives Unknown.
    /// </summary>
    public CommunicationMode GetCommunicationMode(MediaDescription md)
    {
            
      if (md == null)
      {
        return CommunicationMode.Unknown;
      }
      var firstAudioStream = md.MediaChannels.FirstOrDefault();
      if (firstAudioStream == null)
      {
        return CommunicationMode.Unknown;
      }
      return firstAudioStream.CommunicationMode;
    }


    /// <summary>
    /// Does nothing here; it is virtual so that derived providers can react to received messages.
    /// </summary>
    public virtual void ProcessSDPMessage(SDPMessage message)
    {
            
    }

    /// <summary>
    /// The session-level connection address stays null when the message has no connection line, and
    /// the origin is converted through AsOrigin.
    /// </summary>
    public MediaDescription CreateMediaDescription(SDPMessage message)
    {
      List<MediaChannelDescription> mediaChannels = new List<MediaChannelDescription>();
      foreach (SDPMediaDescription md in message.MediaDescriptions)
      {
        mediaChannels.Add(AsMediaChannelDescription(md));
      }

      List<SessionAttribute> atrList = new List<SessionAttribute>();
      foreach (SDPAttribute a in message.Attributes)
      {
        atrList.Add(new SessionAttribute(a.AttrName, a.AttrValue));
      }

      string connectionAddress = null;
      if (message.Connection != null)
      {
        connectionAddress = message.Connection.ConnectionAddress.Address;
      }
      Origin origin = message.Origin.AsOrigin();
      return new MediaDescription(message.SessionName.Name, origin, connectionAddress, mediaChannels, atrList);
    }

    private MediaChannelDescription AsMediaChannelDescription(SDPMediaDescription sdpMd)
    {
      MediaType mediaType = AsPHSMediaType(sdpMd.Media.MediaType);
      MediaProtocol mediaProtocol = AsPHSMediaProtocol(sdpMd.Media.TransportProtocol);
      // Calls the private overload, which reads direction attributes rather than a stored mode.
      CommunicationMode commMode = GetCommunicationMode(sdpMd);
      IEnumerable<CodecDescription> supCodecs = GetCodecs(sdpMd, mediaType);
      List<CryptoDescription> cryptos = GetCryptos(sdpMd);
      Dictionary<int, String> fmtpValues = GetFmtpValues(sdpMd);

      List<string> connections = new List<string>();
      foreach (SDPConnection con in sdpMd.Connections)
      {
        connections.Add(con.ConnectionAddress.Address);
      }

      List<MediaAttribute> atrList = new List<MediaAttribute>();
      foreach (SDPAttribute a in sdpMd.Attributes)
      {
        atrList.Add(new MediaAttribute(a.AttrName, a.AttrValue));
      }

      // The unsigned SDP port is cast to int for the channel description.
      MediaChannelDescription mcd = new MediaChannelDescription(mediaType,
                                    (int)sdpMd.Media.Port,
                                    mediaProtocol,
                                    commMode, supCodecs, fmtpValues, cryptos, atrList, connections);

      return mcd;
    }

    /// <summary>
    /// SendReceive is the default when no direction attribute is present. Otherwise the first
    /// recvonly, sendonly or inactive attribute in list order decides, so [sendonly, recvonly]
    /// gives SendOnly.
    /// </summary>
    private CommunicationMode GetCommunicationMode(SDPMediaDescription sdpMd)
    {
      CommunicationMode commMode = CommunicationMode.SendReceive;
      foreach (SDPAttribute attr in sdpMd.Attributes)
      {
        if (attr is SDPAttrReceiveOnly)
        {
          commMode = CommunicationMode.ReceiveOnly;
          break;
        }
        if (attr is SDPAttrSendOnly)
        {
          commMode = CommunicationMode.SendOnly;
          break;
        }
        if (attr is SDPAttrInactive)
        {
          commMode = CommunicationMode.Inactive;
          break;
        }
      }
      return commMode;
    }

    /// <summary>
    /// Keys are the parsed format numbers. An fmtp whose format is not an integer is dropped, and
    /// for a repeated format the first value is kept.
    /// </summary>
    private Dictionary<int, String> GetFmtpValues(SDPMediaDescription sdpMd)
    {
      Dictionary<int, String> fmtpValues = new Dictionary<int, String>();
      IEnumerable<SDPAttrFmtp> fmtps = sdpMd.Attributes.Where(attr => attr is SDPAttrFmtp).Cast<SDPAttrFmtp>();
      int format;
      foreach (SDPAttrFmtp fmtp in fmtps)
      {
        if (int.TryParse(fmtp.Format, out format))
        {
          if (!fmtpValues.ContainsKey(format))
          {
            fmtpValues.Add(format, fmtp.FormatSpecificParameters);
          }
        }
      }
      return fmtpValues;
    }

    private List<CryptoDescription> GetCryptos(SDPMediaDescription sdpMd)
    {
      List<CryptoDescription> cryptos = (new List<CryptoDescription>());
      IEnumerable<SDPAttrCrypto> cList = sdpMd.Attributes.Where(attr => attr is SDPAttrCrypto).Cast<SDPAttrCrypto>();
      if (cList != null)
      {
        foreach (SDPAttrCrypto crypto in cList)
        {
          // A crypto attribute whose CryptoDescription constructor throws is silently left out, so
          // the result holds only those that build.
          try
          {
            cryptos.Add(new CryptoDescription(crypto.Tag, crypto.CryptoSuite, crypto.KeyParams, crypto.SessionParams));
          }
          catch (Exception)
          {

          }
        }
      }
      return cryptos;
    }

    /// <summary>
    /// Walks the m-line formats in order, so the codec order follows the offer. Non-numeric formats
    /// are skipped. A format is first matched against rtpmap attributes by payload type, taking the
    /// first match.
    /// </summary>
    private IEnumerable<CodecDescription> GetCodecs(SDPMediaDescription sdpMd, MediaType mediaType)
    {
      List<CodecDescription> supCodecs = new List<CodecDescription>(); //store the codecs
      IEnumerable<SDPAttrRtpmap> encCodecs = sdpMd.Attributes.Where(attr =>
          attr is SDPAttrRtpmap).Cast<SDPAttrRtpmap>();

      Type compCodec = typeof(CodecPayloadType);

      foreach (string mediaFormat in sdpMd.Media.Fmt)
      {
        int format;
        if (int.TryParse(mediaFormat, out format))
        {
          bool found = false;
          foreach (SDPAttrRtpmap map in encCodecs)
          {
            if (map.PayloadType == format)
            {
              supCodecs.Add(new CodecDescription((int)map.PayloadType, map.EncodingName, map.ClockRate, 1, mediaType, map.EncodingParameters));
              found = true;
              break;
            }
          }
          // Without an rtpmap entry, a format is kept only if the codec manager knows it, it is a
          // defined CodecPayloadType value, and an equal description is not already listed. For
          // example, "0 8 101" with an rtpmap only for 101 takes 0 and 8 from the manager.
          if (!found)
          {
            CodecDescription cd = _codecManager.GetCodecDescription(format, mediaType);
            if (cd != null && Enum.IsDefined(compCodec, format))
            {
              if (!supCodecs.Contains(cd))
              {
                supCodecs.Add(cd);
              }
            }
          }
        }
      }
      return supCodecs;
    }

    /// <summary>
    /// Only the five listed SDP media types map; any other throws NotSupportedException.
    /// </summary>
    private static MediaType AsPHSMediaType(SDPMediaType mt)
    {
      switch (mt)
      {
        case SDPMediaType.application:
            return MediaType.Application;
        case SDPMediaType.audio:
            return MediaType.Audio;
        case SDPMediaType.message:
            return MediaType.Message;
        case SDPMediaType.text:
            return MediaType.Text;
        case SDPMediaType.video:
            return MediaType.Video;
      }
      throw new NotSupportedException("Unreacable statement!");
    }

    /// <summary>
    /// Only RTP_AVP, RTP_SAVP and TCP map back; any other transport throws ArgumentException.
    /// </summary>
    private static MediaProtocol AsPHSMediaProtocol(MediaTransportProtocol mtp)
    {
      switch (mtp)
      {
        case MediaTransportProtocol.RTP_AVP:
            return MediaProtocol.RTP_AVP;
        case MediaTransportProtocol.RTP_SAVP:
            return MediaProtocol.RTP_SAVP;
        case MediaTransportProtocol.TCP:
            return MediaProtocol.TCP;                
        default:
          throw new ArgumentException("Invalid media transport protocol conversion!");
      }
    }
  }
}
