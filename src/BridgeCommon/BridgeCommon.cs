/*
 * Defines the WCF contract shared by both ends of a duplex net.tcp link. Callers use
 * IBridgeService to create a writer, open a file, set up audio, video or both, and push data, with
 * each call after creation keyed by a writer id string. IBridgeClientCallback is the contract the
 * service can call back on. Status, AudioInfoB and VideoInfoB are data contracts serialized across
 * the link.
 */
namespace BridgeCommon
{
    interface IBridgeClientCallback
    {
        /// <summary>
        /// One-way, so the service does not send a reply and any failure while handling Pong is not
        /// reported to the caller.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(IsOneWay = true)]
        void Pong();
    }

    [System.ServiceModel.ServiceContractAttribute(CallbackContract = typeof(IBridgeClientCallback))]
    interface IBridgeService
    {
        /// <summary>
        /// Request-reply with no payload, so a dead or broken channel shows up as an exception;
        /// BridgeClient uses this to test a connection.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void Ping();

        [System.ServiceModel.OperationContractAttribute()]
        string CreateMP4Writer();

        [System.ServiceModel.OperationContractAttribute()]
        Status CreateFile(string mp4WriterId, string path);

        [System.ServiceModel.OperationContractAttribute()]
        Status InitA(string mp4WriterId, AudioInfoB audioInfo);

        [System.ServiceModel.OperationContractAttribute()]
        Status InitV(string mp4WriterId, VideoInfoB videoInfo);

        [System.ServiceModel.OperationContractAttribute()]
        Status InitAV(string mp4WriterId, AudioInfoB audioInfo, VideoInfoB videoInfo);

        /// <summary>
        /// Not marked one-way, so the caller waits until the service has handled the call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        void WriteAudioData(string mp4WriterId, byte[] data, long seq);

        [System.ServiceModel.OperationContractAttribute()]
        void WriteVideoData(string mp4WriterId, byte[] data, long seq);

        /// <summary>
        /// One-way, so the caller gets no confirmation and sees no service-side failure.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(IsOneWay = true)]
        void DisposeMP4Writer(string mp4WriterId);
    }

    [System.Runtime.Serialization.DataContractAttribute]
    enum Status
    {
        [System.Runtime.Serialization.EnumMemberAttribute]
        Ok,
        [System.Runtime.Serialization.EnumMemberAttribute]
        Error,
    }

    [System.Runtime.Serialization.DataContractAttribute]
    class AudioInfoB
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public int Channels;
        [System.Runtime.Serialization.DataMemberAttribute]
        public int SampleRate;
        [System.Runtime.Serialization.DataMemberAttribute]
        public int BitsPerSample;
    }

    [System.Runtime.Serialization.DataContractAttribute]
    class VideoInfoB
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public double FrameRate;
        [System.Runtime.Serialization.DataMemberAttribute]
        public int Width;
        [System.Runtime.Serialization.DataMemberAttribute]
        public int Heigth;
    }
}
