using System;

namespace Ozeki.Media.MediaHandlers
{
    // This is a wrapper class around the MotionDetectorImpl, which is actually responsible for detecting motion.
    public class MotionDetector : VideoHandler
    {
        // The core class which is responsible for motion detection
        private MotionDetectorImpl _detector;

        // The data that are meant to send after motion detection
        private VideoData _processedVideoData;

        // it represents when the data should be processed
        private int _counter;

        // Incoming image width
        private int _width;

        // Incoming image height
        private int _height;

        // Incoming image FPS
        private int _fps;

        // How many image should pass, to be processed during motion detection
        private int _fpsCount;

        // The first image must be processed first during motion detection
        private bool _checkedFirst;

        // The results of the processed pictures
        private byte[] _processedImage;

        #region Public properties 

        // DetectionFPS indicates how many images per second should be processed during motion detection.
        // If DetectionFPS is not smaller than the FPS of the original image, every image is processed.
        // Default value is 5.
        public int DetectionFPS { get; set; }

        // Increasing intensity will decrease the amount of triggered motion.
        public int PixelIntensitySensitivy
        {
            get { return _detector.PixelIntensitySensitivy; }
            set { _detector.PixelIntensitySensitivy = value; }
        }

        // Number of changed pixels that are enough to trigger detection.
        public double PixelAmountSensitivy
        {
            get { return _detector.PixelAmountSensitivy; }
            set { _detector.PixelAmountSensitivy = value; }
        }

        // Image highlighting.
        public HighlightMotion HighlightMotion
        {
            get { return _detector.HighlightMotion; }
            set { _detector.HighlightMotion = value; }
        }

        // Indicates whether the incoming frames are processed.
        public bool IsRunning { get; private set; }

        #endregion

        // The given color appears as border color if the HighlightMotion is enable.
        public MotionColor MotionColor
        {
            get { return _detector.BorderColor; }
            set { _detector.BorderColor = value; }
        }

        #region Events

        // It occure when detection triggered point.
        public event EventHandler<MotionDetectionEvent> MotionDetection;

        // If there is a Detection error, it is raised the event DetectionError.
        public event EventHandler DetectionError;

        #endregion

        // Initializes a new instance of the MotionDetector class.
        public MotionDetector()
        {
            InitializeDetector();
        }

        // The method is called if there is incoming image for detecting motion.
        public override void OnDataReceived(object sender, VideoData data)
        {
            try
            {
                // Counts every frame, also while stopped, so the first frame after Start may be
                // analysed at once.
                _counter++;
                _width = data.Format.Width;
                _height = data.Format.Height;
                _fps = (int)data.Format.MaxFramerate;

                // Frames between analyses: 30 fps at DetectionFPS 5 gives 6. A DetectionFPS above
                // the frame rate divides to 0, so every frame is analysed; zero or negative
                // analyses once per second of frames.
                if (DetectionFPS >= 1)
                    _fpsCount = _fps / DetectionFPS;
                else
                    _fpsCount = _fps;

                if (IsRunning)
                {
                    if (_counter >= _fpsCount)
                    {
                        _detector.ProcessFrame(data.Data, _width, _height);
                        // From here on, frames between analyses are also marked, using the mask of
                        // the last analysed frame.
                        _checkedFirst = true;

                        if (HighlightMotion != HighlightMotion.None)
                            PostProcessFrame(data);
                        else
                            SendData(data);

                        _counter = 0;
                    }
                    else if (_counter < _fpsCount && _checkedFirst)
                    {
                        if (HighlightMotion != HighlightMotion.None)
                            PostProcessFrame(data);
                        else
                            SendData(data);
                    }
                    else
                        SendData(data);
                }
                else
                    SendData(data);
            }
            catch (Exception)
            {
                // The failing frame is not forwarded; only DetectionError is raised.
                OnDetectionError();
            }
        }

        // Sets the IsRunning property to true. OnDataReceived method processes the incoming frames only if it is on.
        public void Start()
        {
            IsRunning = true;
        }

        // Sets the IsRunning property to false. OnDataReceived method processes the incoming frames only if it is on.
        public void Stop()
        {
            IsRunning = false;
        }

        // It calls the method Reset() in MotionDetectorImpl.
        public void Restart()
        {
            // The next analysed frame becomes the new background; IsRunning and the settings are
            // unchanged.
            _detector.Reset();
        }

        // Initializes the MotionDetector object. Sets the default values.
        private void InitializeDetector()
        {
            try
            {
                _counter = 0;
                _detector = new MotionDetectorImpl();
                DetectionFPS = 5;
                // 30 luminance levels out of 255; PixelAmountSensitivy is a percentage, so 0.3
                // means 0.3% of the 8x8 cells.
                PixelIntensitySensitivy = 30;
                PixelAmountSensitivy = 0.3;
                _detector.BorderColor = MotionColor.Red;
                HighlightMotion = HighlightMotion.None;
                IsRunning = false;

                // Only uncompressed frames are accepted, matching the 3-bytes-per-pixel reading in
                // the detector.
                SetSupportedFormats(new[] {new VideoFormat(VideoType.Uncompressed, 0, null, 0)});
                // Detector events are re-raised with this object as sender.
                _detector.MotionDetected += _detector_MotionDetection;
            }
            catch (Exception)
            {
                OnDetectionError();
            }
        }

        // Sends the highlighted image, raises the DetectionError event if the image processing is unsuccessful.
        private void PostProcessFrame(VideoData data)
        {
            try
            {
                // May return the input array itself when changes are below the threshold.
                _processedImage = _detector.PostprocessInputImage(data.Data, _width, _height);
                // Format fields are copied across and the original timestamp is kept.
                _processedVideoData = new VideoData(new VideoFormat(data.Format.CodecType,
                                                             data.Format.MaxFramerate,
                                                             data.Format.Resolution,
                                                             data.Format.MaxBitrate),
                                             _processedImage, data.Timestamp);
                SendData(_processedVideoData);
            }
            catch (Exception)
            {
                OnDetectionError();
            }
        }

        // Methods which are invoked when events arrive.
        private void _detector_MotionDetection(object sender, MotionDetectionEvent e)
        {
            OnMotionDetection(e.Detection);
        }

        // The method invokes the MotionDetection event of MotionDetector object.
        private void OnMotionDetection(bool detected)
        {
            EventHandler<MotionDetectionEvent> detectionevent = MotionDetection;
            if (detectionevent != null)
                detectionevent(this, new MotionDetectionEvent(detected));
        }

        // The method invokes the DetectionError event of MotionDetector object.
        private void OnDetectionError()
        {
            EventHandler detectionError = DetectionError;
            if (detectionError != null)
                detectionError(this, EventArgs.Empty);
        }
    }
}
