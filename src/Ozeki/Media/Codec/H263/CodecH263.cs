using Ozeki.IPPWrapper;

namespace Ozeki.Media.Codec.H263
{
    /// <summary>
    /// H.263
    /// anyadjust: The resolution is modified in 8-pixel steps horizontally and 4-pixel steps vertically
    /// to the nearest supported resolution that is less than or equal to the camera capabilities.
    /// Encoders can then use the cropping pixel aspect ratio code (1111) in the picture layer to specify
    /// the cropped size for display.
    /// </summary>
    public class CodecH263 : BaseH263Codec
    {
        /// <summary>
        /// Mode 3 is anyadjust, as described in Encode. Nothing in this class changes it, so every
        /// frame is tagged 3.
        /// </summary>
        private byte currentMode = 3;

        public CodecH263() : base(VideoType.H263)
        {
        }

        public CodecH263(string fmtp) : base(VideoType.H263, fmtp) {
        }

        /// <summary> 
        /// Encodes the specified image. 
        /// </summary> 
        /// <param name="data">The encoded image including the RTP packet header.</param> 
        public override byte[] Encode(byte[] data) {
            // A null from the encoder is passed through without a mode byte.
            var encodedFrame = base.Encode(data);
            if (encodedFrame == null) {
                return null;
            }
            
            // attach rfc mode id:
            // mode 0: sub-QCIF,
            // mode 1: QCIF,
            // mode 2: CIF,
            // mode 3: anyadjust: The resolution is modified in 8-pixel steps horizontally 
            // and 4-pixel steps vertically to the nearest supported resolution that is less 
            // than or equal to the camera capabilities. Encoders can then use the cropping 
            // pixel aspect ratio code (1111) in the picture layer to specify the cropped size 
            // for display.
            var newArray = new byte[encodedFrame.Length + 1];
            // The output is one byte longer than the encoded frame: byte 0 holds currentMode and
            // the frame starts at byte 1. For example, a 1200-byte frame becomes 1201 bytes
            // starting with 3.
            System.Array.Copy(encodedFrame, 0, newArray, 1, encodedFrame.Length);
            newArray[0] = currentMode;
            return newArray;
        }

        public override string Description
        {
            get
            {
                return "H263";
            }
        }

        public override CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.H263; }
        }

        public override string EncodingName
        {
            get { return "H263"; }
        }
    }
}
