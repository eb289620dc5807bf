/*
 * Maps an SRTP crypto-suite name to its algorithms, bit lengths and key lifetimes. The constructor
 * compares the upper-cased name against six known names. A match fills every field; any other name
 * leaves the numeric fields at 0 and marks the suite unsupported. CryptoDescription reads
 * EncKeyLength and SaltKeyLength to size a generated master key, and its support check reports
 * IsSupportedCrypto. SuppootedCryptos lists the same six names that the constructor accepts.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.Media.Session
{
    public class SRTPCryptoSuite
    {
        // Defines the cryptosuites and the encryption and authentication
        // suites and key lengths to apply for each
        private string rawCryptoSuite;


        // Does the Cryptosuite supported
        public bool IsSupportedCrypto { get; set; }
        
        // define the ecryption algirithm used for the media stream
        public SRTPEncryptAlogirthm EncryptionAlgorithm { get; set; }
        
        // hash, the hash algorithm used for media stream authentication
        public SRTPAuthentication HashAlgoritm { get; set; }

        // encKeyLength, the bit length of the encryption key
        public int EncKeyLength { get; set; }
        
        // salt key length, the bit length of the salt used for encryption
        public int SaltKeyLength { get; set; }

        // bit length of the authentication tag in SRTP 
        public int SrtpAuthTagLength { get; set; }
        
        // bit length of the authentication tag in SRTCP
        public int SrtcpAuthTagLength { get; set; }

        // bit length of the authentication key in SRTP
        public int SrtpAuthKeyLength { get; set; }

        // bit length of the authentication key in SRTCP
        public int SrtcpAuthKeyLength { get; set; }

        // the lifetime (in packets) of the SRTP keys
        public long SrtpLifetime { get; set; }
        
        // the lifetime (in packets) of the SRTCP keys
        public long SrtcpLifetime { get; set; }


        /// <summary>
        /// http://www.rfc-editor.org/rfc/rfc3711.txt (page 5)
        /// identifies the encryption, authentication, key sizes and tag lengths 
        /// </summary>
        public SRTPCryptoSuite(string cryptoSuite)
        {
            rawCryptoSuite = cryptoSuite;

            // Starts as true, and only the final else branch clears it, so any name that matches a
            // branch counts as supported.
            IsSupportedCrypto = true;
            // Upper-casing makes the match case-insensitive, so "aes_cm_128_hmac_sha1_80" matches.
            // A null name throws NullReferenceException here.
            if (cryptoSuite.ToUpperInvariant().Equals(AES_CM_128_HMAC_SHA1_80))
            {
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM;
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication;
                // Key plus salt gives 128 + 112 = 240 bits, so CryptoDescription generates a
                // 30-byte master key for this suite.
                EncKeyLength = 128;
                SaltKeyLength = 112;
                SrtpAuthTagLength = 80;
                SrtcpAuthTagLength = 80;
                SrtpAuthKeyLength = 160;
                SrtcpAuthKeyLength = 160;
                // Math.Pow returns a double, and these powers of two are exact, so the casts give
                // 281474976710656 packets for SRTP and 2147483648 for SRTCP.
                SrtpLifetime = (long) Math.Pow(2, 48);
                SrtcpLifetime = (long) Math.Pow(2, 31);
            }
            else if (cryptoSuite.ToUpperInvariant().Equals(AES_CM_128_HMAC_SHA1_32))
            {
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM;
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication;
                EncKeyLength = 128;
                SaltKeyLength = 112;
                // The _32 suites shorten only the SRTP tag. The SRTCP tag stays at 80 bits in
                // every branch.
                SrtpAuthTagLength = 32;
                SrtcpAuthTagLength = 80;
                SrtpAuthKeyLength = 160;
                SrtcpAuthKeyLength = 160;
                SrtpLifetime = (long) Math.Pow(2, 48);
                SrtcpLifetime = (long) Math.Pow(2, 31);
            }
            else if (cryptoSuite.ToUpperInvariant().Equals(AES_CM_192_HMAC_SHA1_80))
            {
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM;
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication;
                // 192 + 112 = 304 bits gives a 38-byte generated master key.
                EncKeyLength = 192;
                SaltKeyLength = 112;
                SrtpAuthTagLength = 80;
                SrtcpAuthTagLength = 80;
                SrtpAuthKeyLength = 160;
                SrtcpAuthKeyLength = 160;
                // The 192- and 256-bit suites use 2^31 for SRTP as well, unlike the 128-bit
                // suites, which use 2^48.
                SrtpLifetime = (long)Math.Pow(2, 31);
                SrtcpLifetime = (long)Math.Pow(2, 31);
            }
            else if (cryptoSuite.ToUpperInvariant().Equals(AES_CM_192_HMAC_SHA1_32))
            {
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM;
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication;
                EncKeyLength = 192;
                SaltKeyLength = 112;
                SrtpAuthTagLength = 32;
                SrtcpAuthTagLength = 80;
                SrtpAuthKeyLength = 160;
                SrtcpAuthKeyLength = 160;
                SrtpLifetime = (long)Math.Pow(2, 31);
                SrtcpLifetime = (long)Math.Pow(2, 31);
            }
            else if (cryptoSuite.ToUpperInvariant().Equals(AES_CM_256_HMAC_SHA1_80))
            {
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM;
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication;
                // 256 + 112 = 368 bits gives a 46-byte generated master key.
                EncKeyLength = 256;
                SaltKeyLength = 112;
                SrtpAuthTagLength = 80;
                SrtcpAuthTagLength = 80;
                SrtpAuthKeyLength = 160;
                SrtcpAuthKeyLength = 160;
                SrtpLifetime = (long)Math.Pow(2, 31);
                SrtcpLifetime = (long)Math.Pow(2, 31);
            }
            else if (cryptoSuite.ToUpperInvariant().Equals(AES_CM_256_HMAC_SHA1_32))
            {
                EncryptionAlgorithm = SRTPEncryptAlogirthm.Aes_CM;
                HashAlgoritm = SRTPAuthentication.HMAC_SHA1_Authentication;
                EncKeyLength = 256;
                SaltKeyLength = 112;
                SrtpAuthTagLength = 32;
                SrtcpAuthTagLength = 80;
                SrtpAuthKeyLength = 160;
                SrtcpAuthKeyLength = 160;
                SrtpLifetime = (long)Math.Pow(2, 31);
                SrtcpLifetime = (long)Math.Pow(2, 31);
            }
            else
            {
                // The lengths, lifetimes and tag sizes keep their default of 0 here, so callers
                // should test IsSupportedCrypto before using any size.
                EncryptionAlgorithm = SRTPEncryptAlogirthm.UnSupported;
                HashAlgoritm = SRTPAuthentication.UnSupported;
                IsSupportedCrypto = false;
            }
        }
 
 
        /// <summary>
        /// The constructor compares against the constants directly, not against this list, so
        /// changing the list does not change which names are accepted.
        /// </summary>
        public static List<string> SuppootedCryptos = new List<string> { AES_CM_128_HMAC_SHA1_80, AES_CM_128_HMAC_SHA1_32, 
                                                                         AES_CM_192_HMAC_SHA1_80, AES_CM_192_HMAC_SHA1_32, 
                                                                         AES_CM_256_HMAC_SHA1_80, AES_CM_256_HMAC_SHA1_32 };


        #region Supported_Cryptos

        /// <summary>
        /// The constants are all upper case, which lets the constructor's upper-cased input compare
        /// equal. The numbers in each name match the EncKeyLength and SrtpAuthTagLength the
        /// constructor assigns.
        /// </summary>
        public const string AES_CM_128_HMAC_SHA1_80 = "AES_CM_128_HMAC_SHA1_80";
        public const string AES_CM_128_HMAC_SHA1_32 = "AES_CM_128_HMAC_SHA1_32";

        public const string AES_CM_192_HMAC_SHA1_80 = "AES_CM_192_HMAC_SHA1_80";
        public const string AES_CM_192_HMAC_SHA1_32 = "AES_CM_192_HMAC_SHA1_32";

        public const string AES_CM_256_HMAC_SHA1_80 = "AES_CM_256_HMAC_SHA1_80";
        public const string AES_CM_256_HMAC_SHA1_32 = "AES_CM_256_HMAC_SHA1_32";

        #endregion
    }
}
