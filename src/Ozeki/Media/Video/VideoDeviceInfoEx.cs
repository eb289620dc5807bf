using System.Linq;

namespace Ozeki.Media.Video
{
    /// <summary>
    /// Defines extension methods for VieoDeviceInfo; conversions to and from InternalVideoDeviceInfo.
    /// </summary>
    public static class VideoDeviceInfoEx
    {
        /// <summary>
        /// Converts a VideoDeviceInfo to an InternalVideoDeviceInfo.
        /// </summary>
        public static InternalVideoDeviceInfo AsInternalVideoDeviceInfo(this VideoDeviceInfo info)
        {
            // Capabilities are not carried over, so the internal info has to be filled again with
            // SetCapabilities.
            return new InternalVideoDeviceInfo(info.DeviceID, info.Name, info.MonikerString);
        }

        /// <summary>
        /// Converts an InternalVideoDeviceInfo to a VideoDeviceInfo.
        /// </summary>
        public static VideoDeviceInfo AsVideoDeviceInfo(this InternalVideoDeviceInfo info)
        {
            // The new instance shares the internal info's capabilities list.
            return new VideoDeviceInfo(info.DeviceID, info.Name, info.MonikerString, info.Capabilities);
        }
    }
}
