/*
 * Builds an offer with an SRTP send-only audio channel and a video channel on port 0, then checks
 * how MediaDescription answers mode, codec, fmtp, channel and address queries. Clone is checked
 * for copying every channel detail into new channel objects that can change without touching the
 * source. The mode-to-send/receive rules of MediaChannelDescription and the value equality and SDP
 * round trip of Origin are checked separately.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;
using Ozeki.Media.Session;
using Xunit;

namespace VELVENIX.Tests
{
    public class SessionDescriptionTests
    {
        /// <summary>
        /// The connection defaults to an IPv4 address; passing a host name lets the address test
        /// see the null case.
        /// </summary>
        private static MediaDescription Offer(string connection = "127.0.0.1")
        {
            // Payload 18 is the only one given an fmtp entry, so payload 0 has none to return.
            var audio = new MediaChannelDescription(MediaType.Audio, 4000, MediaProtocol.RTP_SAVP, CommunicationMode.SendOnly,
                new[] { new CodecDescription(0, "PCMU", 8000, 1, MediaType.Audio, null), new CodecDescription(18, "G729", 8000, 1, MediaType.Audio, 0, 0, null, null) },
                new Dictionary<int, string> { { 18, "annexb=no" } },
                new[] { new CryptoDescription(1, "AES_CM_128_HMAC_SHA1_80") },
                new[] { new MediaAttribute("ptime", "20") }, new[] { "10.0.0.1" });
            // Port 0 keeps video from sending or receiving, so it drops out of ActiveMediaTypes
            // while still being found by GetChannelDescription.
            var video = new MediaChannelDescription(MediaType.Video, 0, MediaProtocol.RTP_AVP, CommunicationMode.SendReceive,
                new[] { new CodecDescription(99, "H264", 90000, 1, MediaType.Video, null) });
            return new MediaDescription("call", new Origin("alice", "1", "2", "192.168.1.5"), connection,
                new List<MediaChannelDescription> { audio, video }, new[] { new SessionAttribute("tool", "x") });
        }

        [Fact]
        public void DescriptionAnswersItsQueries()
        {
            MediaDescription offer = Offer();
            // SendOnly is the audio channel's mode, not the video channel's SendReceive.
            Assert.Equal(CommunicationMode.SendOnly, offer.GetCommunicationMode());
            Assert.Equal("G729", offer.GetCodecDescription(MediaType.Audio, 18).Name);
            // Lookups are keyed by media type and payload together: 18 exists only on the audio
            // channel, so the video lookup gives null.
            Assert.Null(offer.GetCodecDescription(MediaType.Video, 18));
            Assert.Equal(MediaType.Audio, Assert.Single(offer.ActiveMediaTypes));
            Assert.Equal("annexb=no", offer.GetFmtpString(MediaType.Audio, 18));
            // A payload without an fmtp entry gives null, not an empty string.
            Assert.Null(offer.GetFmtpString(MediaType.Audio, 0));
            Assert.Equal(99, offer.GetChannelDescription(MediaType.Video).SupportedCodecs[0].CodecPayloadType);

            // Each channel must come back as a new object with equal codecs, port, fmtp,
            // connections and cryptos.
            MediaDescription copy = offer.Clone();
            Assert.Equal(offer.Origin, copy.Origin);
            Assert.Equal(offer.MediaChannels.Count, copy.MediaChannels.Count);
            for (int i = 0; i < offer.MediaChannels.Count; i++)
            {
                Assert.NotSame(offer.MediaChannels[i], copy.MediaChannels[i]);
                Assert.Equal(offer.MediaChannels[i].SupportedCodecs, copy.MediaChannels[i].SupportedCodecs);
                Assert.Equal(offer.MediaChannels[i].Port, copy.MediaChannels[i].Port);
            }
            Assert.Equal("annexb=no", copy.GetFmtpString(MediaType.Audio, 18));
            Assert.Equal("10.0.0.1", copy.MediaChannels[0].Connections.Single());
            Assert.Equal("AES_CM_128_HMAC_SHA1_80", copy.MediaChannels[0].AvailableCryptos.Single().CryptoSuiteString);
            // Changing the copy's mode and reading the offer again proves the channels are not
            // shared.
            copy.MediaChannels[0].CommunicationMode = CommunicationMode.Inactive;
            Assert.Equal(CommunicationMode.SendOnly, offer.GetCommunicationMode());
        }

        /// <summary>
        /// Sending needs SendReceive or SendOnly, receiving needs SendReceive or ReceiveOnly, and
        /// port 0 turns both off whatever the mode.
        /// </summary>
        [Theory]
        [InlineData(CommunicationMode.SendReceive, 5000, true, true)]
        [InlineData(CommunicationMode.SendOnly, 5000, true, false)]
        [InlineData(CommunicationMode.ReceiveOnly, 5000, false, true)]
        [InlineData(CommunicationMode.Inactive, 5000, false, false)]
        [InlineData(CommunicationMode.SendReceive, 0, false, false)]
        public void ChannelCanSendAndReceiveByMode(CommunicationMode mode, int port, bool send, bool receive)
        {
            var channel = new MediaChannelDescription(MediaType.Audio, port, MediaProtocol.RTP_AVP, mode);
            Assert.Equal(send, channel.CanSendMedia());
            Assert.Equal(receive, channel.CanReceiveMedia());
        }

        [Fact]
        public void LocalAddressToConnectionIsFound()
        {
            // A numeric connection address is returned as it is; a host name gives null.
            Assert.Equal("127.0.0.1", Offer().GetLocalAddressToConnection());
            Assert.Null(Offer("host.example").GetLocalAddressToConnection());
        }

        [Fact]
        public void OriginComparesClonesAndConverts()
        {
            var origin = new Origin("alice", "1", "2", "192.168.1.5");
            Assert.Equal(origin, origin.Clone());
            // Origins compare by value, so a change in one field alone makes them unequal.
            Assert.NotEqual(origin, new Origin("alice", "1", "3", "192.168.1.5"));
            Assert.Equal(origin, origin.AsSDPOrigin().AsOrigin());
            Assert.Equal("192.168.1.5", origin.AsSDPOrigin().UnicastAddress);
            // A user name with a space is refused when the Origin is built, with whatever
            // exception type the constructor chooses.
            Assert.ThrowsAny<System.Exception>(() => new Origin("a b", "1", "2", "x"));
        }
    }
}
