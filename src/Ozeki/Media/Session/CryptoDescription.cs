using System.Security.Cryptography;

namespace Ozeki.Media.Session
{
    public class CryptoDescription
    {
        // Value that identifies a particular crypto attribute.
        public uint  Tag { get; set; }
        
        // Value that identifies the cryptosuite in use.
        public string CryptoSuiteString { get; set; }
        
        // Contains a cryptosuite-specific string that holds the keying
        // material for the SRTP session, formatted according to the method 
        // definition.
        public string KeyParamsString { get; set; }

        // This attribute is reserved for future extension of SRTP.  At the
        // time of writing there are no known session parameters, however,
        // an implementation MUST ignore attributes containing parameters it
        // does not know about.
        public string SessionParams { get; set; }


        /// <summary>
        /// Parsed from the key-params and suite strings at construction; later changes to the
        /// string properties do not update these.
        /// </summary>
        public MediaCryptoKeyParam CryptoKeyParam { get; private set; }
        public SRTPCryptoSuite SrtpCryptoSuite { get; private set; }


        /// <summary>
        /// One shared generator for all instances; key bytes come from a cryptographic source
        /// rather than System.Random.
        /// </summary>
        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();


        /// <summary>
        /// Parses an offered crypto attribute. Throws if keyParams does not start with "inline:" or
        /// holds no key, so a bad remote line fails here.
        /// </summary>
        public CryptoDescription(uint tag, string cryptoSuite, string keyParams, string sessionParams)
        {
            Tag = tag;
            CryptoSuiteString = cryptoSuite;
            KeyParamsString = keyParams;
            SessionParams = sessionParams;
            CryptoKeyParam = new MediaCryptoKeyParam(keyParams);
            SrtpCryptoSuite = new SRTPCryptoSuite(cryptoSuite);
        }


        /// <summary>
        /// Builds a local offer with a fresh random key for the named suite, with no lifetime or
        /// MKI, so the encoded string is only "inline:" plus base64.
        /// </summary>
        public CryptoDescription(uint tag, string cryptoSuite)
        {
            Tag = tag;
            CryptoSuiteString = cryptoSuite;
            SrtpCryptoSuite = new SRTPCryptoSuite(cryptoSuite);
            SessionParams = "";

            // The suite must be parsed first, because the key length comes from its bit lengths.
            CryptoKeyParam = new MediaCryptoKeyParam(GenerateRandomKey(SrtpCryptoSuite), 0, 0, 0);
            KeyParamsString = CryptoKeyParam.Encode();
        }


        private byte[] GenerateRandomKey(SRTPCryptoSuite cryptoSuite)
        {
            // Master key plus salt in bytes, for example (128 + 112) / 8 = 30 for the 128-bit
            // suites. For an unsupported suite both lengths are 0, giving an empty key.
            int keyLen = (cryptoSuite.EncKeyLength + cryptoSuite.SaltKeyLength) / 8;
            byte[] keyBytes = new byte[keyLen];
            random.GetBytes(keyBytes);

            return keyBytes;
        }

        /// <summary>
        /// Checks whether the crypto suite of this description is supported.
        /// </summary>
        public bool IsSupportedCryptoDescreption()
        {
            return SrtpCryptoSuite.IsSupportedCrypto;
        }


        /// <summary>
        /// Returns only the suite name, not the tag or key.
        /// </summary>
        public override string ToString()
        {
            return this.CryptoSuiteString;
        }


    }
}
