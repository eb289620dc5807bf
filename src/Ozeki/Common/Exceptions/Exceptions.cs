/*
 * Error codes for the library, split by area into separate numeric ranges: VoIP codes start at
 * 10000, media codes at 20000 and license codes at 30000. The shown values of each enum stay
 * inside their own range, so a code number alone tells which area it belongs to.
 */
namespace Ozeki.Common.Exceptions
{
    public enum LicenseExceptions
    {
        LicenseIsAlreadySet = 30000,
        UserIDCannotBeEmpty = 30001,
        LicenseKeyCannotBeEmpty = 30002,
        InvalidUsernameOrLicenseKey = 30003,
        NotAllowCalls = 30004,
        TrialPeriodExpired = 30005,
        NotAllowLines = 30006,
    }

    public enum MediaExceptions
    {
        PlaybackDeviceNotInitialized = 20000,
        RecordingDeviceNotInitialized = 20001,
        VADDetectorCreatingFailed = 20002,
        VADDetectorDisposed = 20003,
        InvalidPCMDataLength = 20004,
        UnexpectedError = 20005,
        AECCreationFailed = 20006,
        AECDisposed = 20007,
        /// <summary>
        /// No member is given 20008, so the numbering jumps from AECDisposed (20007) straight to
        /// 20009.
        /// </summary>
        SPPCreationFailed = 20009,
        SPPDisposed = 20010,
        SourceMediaFormatIsNull = 20011,
        DestinationMediaFormatIsNull = 20012,
        SourceCannotBeNull = 20013,
        DestinationCannotBeNull = 20014,
        CannotConnectMediaHandlers = 20015,
        InvalidRotationValue = 20016,
        FileNotFound = 20017,
        NotSupportedFileFormat = 20018,
        InvalidResolutionOrFrameRate = 20019,
        NoCapturingDeviceSelected = 20020,
        ControlIsNull = 20021,
        CouldNotInitializeCamera = 20022,
        InvalidBitsPerSample = 20023,
        MediaFormatIsNull = 20024,
        WaveFormatIsNull = 20025,

        /// <summary>
        /// Interfacing with multiple media sources is not supported
        /// </summary>
        OneSourceAllowed = 20026,
    }

    public enum VoIPExceptions
    {
        LocalAddressCannotBeNull=10000,
        MinPortHigherThanMaxPort=10001,
        LogFilePath=10002,
        InvalidServerDomain=10003,
        InvalidServerPort=10004,
        PortErrorOnInterface=10005,
        LineMustBeRegistered=10006,
       



        /// <summary>
        /// The members after this one have no explicit value, so each takes the previous value plus
        /// one. CannotLoadResource is 10008 and CodecError ends at 10025. Inserting or reordering a
        /// member here changes every later code.
        /// </summary>
        CannotLoadNativeDependencies = 10007,
        CannotLoadResource,
        CannotCreateSIPTransport_Protocol,
        CannotCreateSIPTransport_PortsAreBusy,
        CannotCreateSIPTransport_Generic,  
        CannotCreateSIPTransport_InvalidRemoteAddress,
        CannotNotAllocateMediaChannel_Ports,
        UseInnerPhoneLine,
        InvalidExpirationTime,
        UseInnerPhoneCall,
        UsernameMustNotContainSpaces,
        CannotAllocateMediaChannel_InvalidLocalAddress,
        InvalidOutboundProxy,
        InvalidKeepAliveInterval,
        CannotConnectToRemote,
        MustStartServerFirst,
        CannotCreateDirectIPPhoneLine,
        InvalidTransportInfo,
        CodecError
    }

}
