using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace Ozeki.Media.Video
{
    /// <summary>
    /// Represents basic information of a Video Device which available on the computer. Used by the Video components to get access to the video devices.
    /// </summary>
    public class VideoDeviceInfo
    {
        /// <summary>
        /// Gets the index of the Video Device which points out the video devices index in the Video Device enumerator in the operating system.
        /// </summary>
        public int DeviceID { get; private set; }

        /// <summary>
        /// Gets the name of the Video Device.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Gets a list of capabilities of the Video Device. That is, different pixel formats, resolutions, camera control options and so on.
        /// </summary>
        public List<VideoCapabilities> Capabilities { get; private set; }

        /// <summary>
        /// Gets a value that represents the string of the Moniker describes the filter.
        /// </summary>
        internal string MonikerString { get; private set; }

        /// <summary>
        /// The capabilities list is stored as given, not copied.
        /// </summary>
        internal VideoDeviceInfo(int id, string name, string moniker, List<VideoCapabilities> capabilities)
        {
            this.DeviceID = id;
            this.Name = name;
            this.MonikerString = moniker;
            this.Capabilities = capabilities;
        }

        /// <summary>
        /// Returns the name of the Video Device.
        /// </summary>
        /// <returns>The name of the Device.</returns>
        public override string ToString()
        {
            // Returns the friendly name, so list controls display the device name.
            return Name;
        }

        /// <summary>
        /// Indicates that another <see cref="Ozeki.Media.Video.VideoDeviceInfo"/> object value is equal to this.
        /// </summary>
        /// <param name="obj">An object to compare with this one. Must be an instance of <see cref="Ozeki.Media.Video.VideoDeviceInfo"/>.</param>
        /// <returns>True: the object is equal to this.
        /// <para>False: the object is not equal to this.</para></returns>
        public override bool Equals(object obj)
        {
            VideoDeviceInfo info = obj as VideoDeviceInfo;
            if (info == null) return false;
            // Equality depends only on the moniker string, so two instances with different
            // DeviceID or Name are equal if they refer to the same device. GetHashCode follows it.
            return MonikerString.Equals(info.MonikerString);
        }

        public override int GetHashCode()
        {
            return MonikerString.GetHashCode();
        }
    }
}
