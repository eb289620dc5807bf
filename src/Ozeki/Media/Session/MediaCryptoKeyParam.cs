using System;
using System.Text;

namespace Ozeki.Media.Session
{
    /// <summary>
    /// Key parameters of an "inline" crypto attribute: keys-or-salt[|lifetime[|MKI:length]].
    /// </summary>
    public class MediaCryptoKeyParam
    {
        // <key-method> is a method used to communicate a key or keys along
        // with various parameters associated with those keys.
        // It is case insensitive keying methods are registered with IANA.
        private const  string keymethod = "inline"; // key-method is static value

        // key or set of keys used to encrypt and/or authenticate the SRTP
        // and/or SRTCP session, encoded in base64.
        public byte[] Key { get; set; }

        // optional number of SRTP/SRTP packets for which this key is valid,
        // the parameter is specified as a decimal number unless it contains
        // the characters "2^" in which case it is a power of two.
        public int Lifetime{ get; set; }


        // optional integer that identifies the order in a sequence of multiple
        // master keys.
        public int Mki { get; set; }


        // is an indication of the byte-length of each MKI value for SRTP and
        // SRTCP streams secured identified by the tag attribute, if there is
        // more than one master key in the crypto context.
        public int MkiLength { get; set; }


        /// <summary>
        /// Throws on a null string, on a method other than "inline", on bad base64, on an empty
        /// key, on non-numeric fields, or on an MKI length outside 1..128.
        /// </summary>
        public MediaCryptoKeyParam(String keyParam)
        {
            if (!keyParam.StartsWith("inline:"))
            {
                throw new ArgumentException("Unknown key method in <" + keyParam + ">");
            }

            // strip http://tools.ietf.org/html/rfc4568#section-9.1
            keyParam = keyParam.Substring(keymethod.Length+1);
            // format of this part:
            // inline:keys-or-salt[|lifetime[|MKI:MKI length]]
            // the possible "none" encryption method is not considered here
            String[] parts = keyParam.Split('|');
        
            Key = System.Convert.FromBase64String(parts[0]);
            if (Key.Length < 1)
            {
                throw new ArgumentException("Key must be present");
            }

            int partsIndex = 1;

            // A second field without a colon is the lifetime; with a colon it is the MKI, because
            // the lifetime is optional.
            if ((parts.Length > 1) && (!parts[1].Contains(":")))
            {
                if (parts[1].StartsWith("2^"))
                {
                    // For example, "2^20" gives 1048576. The cast to int overflows for exponents
                    // of 31 or more.
                    Lifetime = (int) Math.Pow(2, Double.Parse(parts[1].Substring(2)));
                }
                else
                {
                    Lifetime = Int32.Parse(parts[1]);
                }
                partsIndex++;
            }

            // test to see if this part is MKI
            if ((parts.Length > partsIndex) && (parts[partsIndex].Contains(":")))
            {
                String[] mkilen = parts[partsIndex].Split(':');
                Mki = Int32.Parse(mkilen[0]);
                // Throws IndexOutOfRange if the part has no value after the colon.
                MkiLength = Int32.Parse(mkilen[1]);
                if ((MkiLength < 1) || (MkiLength > 128))
                {
                    throw new ArgumentException("mki length must be in range 1..128 inclusive");
                }
            }
        }


        /// <summary>
        /// Stores the key array as given, without copying it.
        /// </summary>
        public MediaCryptoKeyParam(byte[] key, int lifetime, int mki, int mkilength)
        {
            Key = key;
            Lifetime = lifetime;
            Mki = mki;
            MkiLength = mkilength;
        }

        /// <summary>
        /// Creates the keyParams string from key, lifetime, mklen and mki for the SDP
        /// </summary>
        public string Encode()
        {
            StringBuilder builder = new StringBuilder();

            // inline:keys-or-salt[|lifetime[|MKI:MKI length]]
            builder.Append(keymethod);
            builder.Append(':');
            builder.Append(Convert.ToBase64String(Key));
            // A value of 0 or less leaves the lifetime out. It is always written as a decimal,
            // never in the "2^" form.
            if (Lifetime > 0)
            {
                builder.Append('|');
                builder.Append(Lifetime);
            }
            // The MKI pair is written only when MkiLength is positive, so an MKI of 0 with length
            // 0 is omitted.
            if (MkiLength > 0)
            {
                builder.Append('|');
                builder.Append(Mki);
                builder.Append(':');
                builder.Append(MkiLength);
            }
            return builder.ToString();
       }
    }
}
