using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Linq;


namespace Ozeki.Media.Video
{
    /// <summary>
    /// Static helpers that talk to DirectShow through COM to list video input devices and read the
    /// resolutions each one reports.
    /// </summary>
    internal static class VideoCOMHelper
    {
        /// <summary>
        /// Reads one capability entry by index; index must be below the count returned by
        /// GetNumberOfCapabilities.
        /// </summary>
        internal static VideoCapabilities CreateVideoCapabilities(IAMStreamConfig videoStreamConfig, int index)
        {
            AMMediaType amMediaType = null;
            VideoStreamConfigCaps caps = new VideoStreamConfigCaps();
            try
            {
                int hr = videoStreamConfig.GetStreamCaps(index, out amMediaType, caps);
                if (hr != 0) Marshal.ThrowExceptionForHR(hr);
                Resolution resolution = new Resolution(caps.InputSize.Width, caps.InputSize.Height);
                // Frame intervals are in 100-nanosecond units, so 10,000,000 divided by the
                // interval gives frames per second; an interval of 333,333 gives 30.
                // MinFrameInterval is the shortest interval, so this is the highest rate for the
                // mode, and a zero interval would throw a divide-by-zero.
                int fps = (int)(10000000L / caps.MinFrameInterval);
                return new VideoCapabilities(resolution, fps);
            }
            finally
            {
                // The media type is released even when GetStreamCaps or the HRESULT check throws,
                // as long as it was filled in.
                if (amMediaType != null)
                {
                    amMediaType.Dispose();
                }
            }
        }

        /// <summary>
        /// Throws when the device reports no capabilities or needs a larger caps structure; the
        /// returned list holds one entry per distinct resolution.
        /// </summary>
        internal static List<VideoCapabilities> FromStreamConfig(IAMStreamConfig videoStreamConfig)
        {
            if (videoStreamConfig == null)
            {
                throw new ArgumentNullException("VideoStreamConfig cannot be null.");
            }

            // Get the number of capabilities
            int iCount, iSize;
            int hr = videoStreamConfig.GetNumberOfCapabilities(out iCount, out iSize);
            if (hr != 0) Marshal.ThrowExceptionForHR(hr);
            if (iCount <= 0)
            {
                throw new NotSupportedException("This video device does not report capabilities.");
            }
            // The caps structure passed to GetStreamCaps has a fixed managed size, so a device
            // that needs a larger one would write past it; such devices are refused.
            if (iSize > Marshal.SizeOf(typeof(VideoStreamConfigCaps)))
            {
                throw new NotSupportedException("Unable to retrieve video device capabilities. This video device requires a larger VideoStreamConfigCaps structure.");
            }

            // Stores the used resolutions
            // Key: 2 byte = resolution height, 2 byte resolution width
            Dictionary<uint, VideoCapabilities> resolutions = new Dictionary<uint, VideoCapabilities>();

            // Find all supported resolutions
            for (int i = 0; i < iCount; i++)
            {
                // The same resolution is often reported several times, for example once per pixel
                // format; only the first entry seen for each size is kept, with its frame rate.
                VideoCapabilities capability = CreateVideoCapabilities(videoStreamConfig, i);
                // Height goes into the upper 16 bits and width into the lower 16, so 640x480
                // becomes (480 << 16) | 640. Sizes above 65535 would overlap the other half and
                // could collide.
                uint resKey = (uint)(((uint)capability.Resolution.Height << 16) | (uint)capability.Resolution.Width);
                // Unique resolution?
                if (resolutions.ContainsKey(resKey) == false) resolutions.Add(resKey, capability);
            }

            // The entries are copied out in dictionary enumeration order, with no sorting applied
            // here.
            List<VideoCapabilities> result = new List<VideoCapabilities>();
            // Copy out only the values
            foreach (KeyValuePair<uint, VideoCapabilities> item in resolutions)
            {
                result.Add(item.Value);
            }
            return result;
        }

        /// <summary>
        /// Get the resolutions associated with the Video Device. The resolutions are in an ascending order.
        /// </summary>
        /// <exception cref="System.ApplicationException">Cannot create source filter.</exception>
        /// <exception cref="System.ApplicationException">Cannot create capture graph builder.</exception>
        /// <exception cref="System.NotSupportedException">This video device does not report capabilities.</exception>
        /// <exception cref="System.NotSupportedException">Unable to retrieve video device capabilities. This video device requires a larger VideoStreamConfigCaps structure.</exception>
        /// <exception cref="System.ArgumentException">Device Index can only be between 0 and the Device number.</exception>
        internal static List<VideoCapabilities> GetCapabilities(string deviceMoniker)
        {
            object captureDevice = null;
            object graphObj = null;
            object sourceObj = null;
            List<VideoCapabilities> result = new List<VideoCapabilities>();
            try
            {
                // The moniker string is turned back into a filter instance; null means parsing or
                // binding failed.
                captureDevice = CreateFilter(deviceMoniker);

                if (captureDevice == null)
                {
                    throw new ApplicationException("Cannot create source filter.");
                }

                IBaseFilter captureFilter = captureDevice as IBaseFilter;

                // Create capture graph builder
                Type tCapGraphBuilder = Type.GetTypeFromCLSID(CLSID.CaptureGraphBuilder2);
                if (tCapGraphBuilder == null)
                {
                    throw new ApplicationException("Cannot create capture graph builder.");
                }
                graphObj = Activator.CreateInstance(tCapGraphBuilder);
                ICaptureGraphBuilder graphBuilder = graphObj as ICaptureGraphBuilder;

                // Find video config interface for video capture filter
                graphBuilder.FindInterface(PinCategory.Capture, MediaMajorTypes.Video, captureFilter, typeof(IAMStreamConfig).GUID, out sourceObj);
                // FindInterface may leave sourceObj null when the capture pin has no stream config
                // interface, and then an empty list is returned.
                if (sourceObj != null)
                {
                    IAMStreamConfig videoStreamConfig = sourceObj as IAMStreamConfig;
                    // device does not report capabilities
                    if (videoStreamConfig == null) return result;

                    //Get the capabilities
                    result = FromStreamConfig(videoStreamConfig);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Every COM object created here is released on all paths, including the early
                // return and a swallowed exception.
                if (captureDevice != null)
                {
                    Marshal.ReleaseComObject(captureDevice);
                    captureDevice = null;
                }
                if (graphObj != null)
                {
                    Marshal.ReleaseComObject(graphObj);
                    graphObj = null;
                }
                if (sourceObj != null)
                {
                    Marshal.ReleaseComObject(sourceObj);
                    sourceObj = null;
                }
            }
            // Any exception in the try block is swallowed, so callers get an empty list rather
            // than the exceptions listed in the summary.
            return result;
        }

        /// <summary>
        /// Creates a instance from the specified filter.
        /// </summary>
        /// <param name="filterMoniker">The Name of the Moniker what represents the filter instance.</param>
        /// <returns>Interface of the filter.</returns>
        internal static object CreateFilter(string filterMoniker)
        {
            object source = null;
            IBindCtx bindCtx = null;
            IMoniker moniker = null;
            int n = 0;

            // A zero return means success; on any failure source stays null, which is what callers
            // test for.
            if (VideoInterop.CreateBindCtx(0, out bindCtx) == 0)
            {
                if (VideoInterop.MkParseDisplayName(bindCtx, filterMoniker, ref n, out moniker) == 0)
                {
                    try
                    {
                        //Get device instance
                        Guid iBaseFilterGUID = typeof(IBaseFilter).GUID;
                        // Binding failures are swallowed so that the moniker and bind context
                        // below are still released.
                        moniker.BindToObject(null, null, ref iBaseFilterGUID, out source);
                    }
                    catch
                    {
                    }
                    //Release resource                
                    Marshal.ReleaseComObject(moniker);
                }
                Marshal.ReleaseComObject(bindCtx);
            }
            return source;
        }

        /// <summary>
        /// Returns an empty list when the device enumerator class is unavailable, when no video
        /// input category exists, or when enumeration throws.
        /// </summary>
        public static List<VideoDeviceInfo> GetDevices()
        {
            //Create a list from video devices info.
            List<InternalVideoDeviceInfo> videoDevices = new List<InternalVideoDeviceInfo>();
            List<VideoDeviceInfo> videoDevicesEx = new List<VideoDeviceInfo>();
            //Create devenum object.
            object devEnum = null;
            //Create array from monikers with one element defined.
            IMoniker[] devMoniker = new IMoniker[1];
            //Create enumerator for monikers
            IEnumMoniker enumMon = null;
            try
            {
                //Get Devices enum type
                Type Devices = Type.GetTypeFromCLSID(CLSID.SystemDeviceEnum);
                if (Devices == null)
                {
                    return videoDevicesEx;
                }
                //Create Create enum object.
                devEnum = Activator.CreateInstance(Devices);
                //Convert object to System Device Enumerator
                ICreateDevEnum SysDevEnum = devEnum as ICreateDevEnum;
                //Get Video input devices
                Guid IID_VideoInDevID = CLSID.VideoInputDevice;
                //Fill the enumerator with the video devices
                if (SysDevEnum.CreateClassEnumerator(ref IID_VideoInDevID, out enumMon, 0) != 0)
                {
                    //Hardware is not installed.
                    return videoDevicesEx;
                }
                //Order the items in the Enumerator into an array.
                int videoDevCounter = 0;
                while (true)
                {
                    //Get next item. It will return 0 if there is next item.
                    int hr = enumMon.Next(1, devMoniker, IntPtr.Zero);
                    // Next returns nonzero (S_FALSE) at the end of the enumeration, which ends the
                    // loop.
                    if (hr != 0 || devMoniker[0] == null) break;

                    //Create device info object
                    InternalVideoDeviceInfo videoInputDevice = InternalVideoDeviceInfo.CreateInfoFromIMoniker(videoDevCounter, devMoniker[0]);
                    //Add to the video device list
                    videoDevices.Add(videoInputDevice);
                    //Free resource.
                    Marshal.ReleaseComObject(devMoniker[0]);
                    // The slot is cleared so the finally block does not release this moniker a
                    // second time.
                    devMoniker[0] = null;
                    //Increase counter.
                    videoDevCounter++;
                }
            }
            catch
            {
                //No video device is installed
            }
            finally
            {
                //Free resources
                if (devEnum != null)
                {
                    Marshal.ReleaseComObject(devEnum);
                    devEnum = null;
                }
                if (enumMon != null)
                {
                    Marshal.ReleaseComObject(enumMon);
                    enumMon = null;
                }
                // Only non-null if an exception was thrown between fetching a moniker and
                // releasing it.
                if (devMoniker[0] != null)
                {
                    Marshal.ReleaseComObject(devMoniker[0]);
                    devMoniker[0] = null;
                }
            }
            //Get capabilities and insert into device list
            foreach (InternalVideoDeviceInfo device in videoDevices)
            {
                // Capabilities are read after all enumeration objects are released. Each call
                // opens the device again by its moniker string, and a failure yields an empty list
                // for that device.
                List<VideoCapabilities> capabilities = GetCapabilities(device.MonikerString);
                device.SetCapabilities(capabilities);
                videoDevicesEx.Add(device.AsVideoDeviceInfo());
            }
            //Return with the video device list.
            return videoDevicesEx;
        }
    }
}
