/*
 * Display texts for fourteen extension types, kept as string constants.
 */
namespace VELVENIXCommon.Model.Extension
{
    public class Extensions
    {
        public const string SipExtension = "SIP extension";

        public const string Callqueue = "Call queue";

        public const string Ringgroup = "Ring group";

        public const string Smsextension = "SMS extension";

        public const string Webphoneextension = "Webphone extension";

        public const string Ozmlextension = "OzML extension";

        public const string Apiextension = "API extension";

        public const string Dialerextension = "Dialer extension";

        public const string Sqlsms = "SQL SMS";

        public const string Voicemail = "Voicemail";

        public const string Conferenceroom = "Conference room";

        public const string Sqlozml = "SQL OzML";

        /// <summary>
        /// Unlike its identifier, this value has spaces and a slash, so any text match must use
        /// this exact string.
        /// </summary>
        public const string Echosoundtest = "Echo / sound test";

        public const string Exelauncher = "Exe launcher";
    }
}
