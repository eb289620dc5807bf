/*
 * Checks the SRTP crypto attribute types, both parsing a remote key and generating a local one,
 * along with the encoding of key parameters. Also checks the tables that answer an offered
 * communication mode and put a call on or off hold, DTMF name and number mapping, and that
 * IntroPromptType values survive data contract serialization.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Ozeki.Media.Session;
using Ozeki.VoIP;
using VELVENIXCommon.Model.Call;
using VELVENIXCommon.Model.Config;
using Xunit;
using static Ozeki.Media.Session.CommunicationMode;

namespace VELVENIX.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// Base64 text used as key material; the first test expects the parsed key to equal its
        /// decoded bytes.
        /// </summary>
        private const string Key = "WVNfX19zZW1jdGwgKCkgewkyMjA7fQp9CnVubGVz";

        [Fact]
        public void RemoteCryptoIsParsed()
        {
            // Key parameters are "inline:" key, then lifetime, then MKI and its length in bytes,
            // all split by bars.
            var crypto = new CryptoDescription(1, "AES_CM_128_HMAC_SHA1_80", "inline:" + Key + "|2^20|1:4", "");
            Assert.True(crypto.IsSupportedCryptoDescreption());
            Assert.Equal(Convert.FromBase64String(Key), crypto.CryptoKeyParam.Key);
            // A lifetime written as 2^20 is read as 1 << 20, that is 1048576.
            Assert.Equal(1 << 20, crypto.CryptoKeyParam.Lifetime);
            Assert.Equal(128, crypto.SrtpCryptoSuite.EncKeyLength);
            // Only the "inline:" key method is accepted; "uri:" throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new CryptoDescription(1, "AES_CM_128_HMAC_SHA1_80", "uri:" + Key, ""));
        }

        [Fact]
        public void LocalCryptoGetsFreshKeyOfSuiteLength()
        {
            // Without key parameters a local description makes its own key for the suite.
            var first = new CryptoDescription(2, "AES_CM_256_HMAC_SHA1_32");
            var second = new CryptoDescription(2, "AES_CM_256_HMAC_SHA1_32");
            // The AES 256 suite needs a 256-bit key plus a 112-bit salt, (256 + 112) / 8 = 46
            // bytes.
            Assert.Equal((256 + 112) / 8, first.CryptoKeyParam.Key.Length);
            // Two descriptions for the same suite must get different keys.
            Assert.NotEqual(first.KeyParamsString, second.KeyParamsString);
            // The generated parameter string must parse back to the same key bytes.
            Assert.Equal(first.CryptoKeyParam.Key, new MediaCryptoKeyParam(first.KeyParamsString).Key);
            Assert.False(new CryptoDescription(3, "F8_128_HMAC_SHA1_80").IsSupportedCryptoDescreption());
        }

        [Fact]
        public void KeyParamParsesAndEncodes()
        {
            var param = new MediaCryptoKeyParam("inline:" + Key + "|2^20|1:4");
            Assert.Equal(1048576, param.Lifetime);
            Assert.Equal(1, param.Mki);
            Assert.Equal(4, param.MkiLength);
            // Encode writes the lifetime in decimal, so 2^20 comes back as 1048576.
            Assert.Equal("inline:" + Key + "|1048576|1:4", param.Encode());

            // With one field after the key it is taken as MKI:length, and the lifetime stays 0.
            var noLifetime = new MediaCryptoKeyParam("inline:" + Key + "|7:2");
            Assert.Equal(0, noLifetime.Lifetime);
            Assert.Equal(7, noLifetime.Mki);
            // An MKI length of 200 is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new MediaCryptoKeyParam("inline:" + Key + "|1:200"));
        }

        [Fact]
        public void CommunicationModesAnswerAndHold()
        {
            // Answering a unicast offer swaps send and receive; Unknown is kept.
            Assert.Equal(CommunicationMode.ReceiveOnly, CommunicationMode.SendOnly.AnswerUnicast());
            Assert.Equal(CommunicationMode.Unknown, CommunicationMode.Unknown.AnswerUnicast());
            // Rows are the remote offer, columns the local mode, in the order of modes.
            CommunicationMode[] modes = { SendReceive, SendOnly, ReceiveOnly, Inactive };
            // Each answer keeps only what both sides allow: a remote SendOnly against a local
            // SendReceive gives ReceiveOnly, while two ReceiveOnly sides give Inactive.
            CommunicationMode[,] answers =
            {
                { SendReceive, SendOnly, ReceiveOnly, Inactive },
                { ReceiveOnly, Inactive, ReceiveOnly, Inactive },
                { SendOnly, SendOnly, Inactive, Inactive },
                { Inactive, Inactive, Inactive, Inactive },
            };
            for (int remote = 0; remote < 4; remote++)
                for (int local = 0; local < 4; local++)
                    Assert.Equal(answers[remote, local], CommunicationModeHelper.AnswerRemoteCommunicationMode(modes[remote], modes[local]));
            // Holding drops receiving: SendReceive becomes SendOnly and ReceiveOnly becomes
            // Inactive.
            Assert.Equal(CommunicationMode.SendOnly, CommunicationModeHelper.LocalHold(CommunicationMode.SendReceive, CommunicationMode.SendReceive));
            Assert.Equal(CommunicationMode.Inactive, CommunicationModeHelper.LocalHold(CommunicationMode.ReceiveOnly, CommunicationMode.SendReceive));
            // Unholding Inactive against SendOnly gives back SendReceive.
            Assert.Equal(CommunicationMode.SendReceive, CommunicationModeHelper.LocalUnhold(CommunicationMode.Inactive, CommunicationMode.SendOnly));
        }

        [Fact]
        public void DtmfEventsConvert()
        {
            Assert.Equal(DtmfNamedEvents.DtmfHashMark, DtmfNamedEventConverter.FromString("#"));
            Assert.Equal(DtmfNamedEvents.Dtmf7, DtmfNamedEventConverter.FromString("7"));
            // "*" is signal 10, and an unknown character gives -1 rather than throwing.
            Assert.Equal(10, DtmfNamedEventConverter.SignalFromString("*"));
            Assert.Equal(-1, DtmfNamedEventConverter.SignalFromString("x"));
            Assert.Equal("D", DtmfNamedEventConverter.DtmfNamedEventsToString(DtmfNamedEvents.DtmfD));
            Assert.Equal("5", DtmfNamedEventConverter.DtmfNamedEventsToString(5));
            // Number 12 maps to the A event.
            Assert.Equal(DtmfNamedEvents.DtmfA, DtmfNamedEventConverter.FromInt(12));
        }

        [Fact]
        public void IntroPromptTypesCrossTheServiceBoundary()
        {
            // Each value is written and read back through a DataContractSerializer, so it must
            // survive the service boundary unchanged.
            var serializer = new DataContractSerializer(typeof(IntroPromptType));
            foreach (IntroPromptType type in new[] { IntroPromptType.File, IntroPromptType.Text })
            {
                var stream = new MemoryStream();
                serializer.WriteObject(stream, type);
                stream.Position = 0;
                Assert.Equal(type, serializer.ReadObject(stream));
            }
        }
    }
}
