using System;

namespace Ozeki.Media.MediaHandlers
{
    // Core class that is responsible for analyzing and recognize if movement is happening.
    internal class MotionDetectorImpl
    {
        // The image that is saved as a non moving image
        private byte[] _backgroundFrame;

        // The current image that is being processed
        private byte[] _currentFrame;

        // The current image that is being processed with modified, dilated border
        private byte[] _currentFrameDilatated;

        // Stores the final image that is being sent back in case of Drawaround or Highlight setting
        private byte[] _returnArray;

        // Number of pixels in the image
        private int _pixels;

        // It defines how many pixel should be changed to trigger detection
        private int _pixelAmount;

        // It shows, if the user corresponds with the size of the changing object that should trigger the detection
        private bool _calculateMotionLevel;

        // If motion is detected, it is <code>true</code> otherwise <code>false</code>
        private bool _detected;

        // Frame width
        private int _width;

        // Frame height
        private int _height;

        // The number of pixels that are different from the background.
        private int _pixelsChanged;

        #region Public properties

        // It shows, if the user corresponds with the size of the changing object that should trigger the detection
        internal bool MotionLevelCalculation
        {
            get { return _calculateMotionLevel; }
            set
            {
                _calculateMotionLevel = value;
            }
        }

        // How much of the image has changed
        internal double MotionLevel
        {
            get
            {
                // Before the first frame the cell count is zero, and the double division then gives
                // NaN rather than throwing.
                return (double)_pixelsChanged / _pixels;
            }
        }

        #endregion

        // Initializes a new instance of the MotionDetectorImpl class
        internal MotionDetectorImpl()
        {
            InitDetector();
        }

        // Resets motion detection
        internal void Reset()
        {
            // Dropping the background makes the next ProcessFrame seed a new background without
            // analysing it. Clearing _detected raises no event, so a reported start gets no
            // matching stop.
            _backgroundFrame = null;
            _currentFrame = null;
            _currentFrameDilatated = null;
            _detected = false;
        }
        
        // Handles the incoming image and starts processing for motion detection
        internal void ProcessFrame(byte[] imageArray, int width, int height)
        {
            try
            {
                _width = width;
                _height = height;
                //downsample frame size by 8
                int fWidth = ((_width - 1) / 8) + 1;
                // Sizes round up, so partial blocks at the right and bottom edges still count as
                // cells: 640x480 gives 80x60 cells, 642x481 gives 81x61.
                int fHeight = ((_height - 1) / 8) + 1;
                int len = fWidth * fHeight;
                _pixels = fWidth * fHeight;

                // PixelAmountSensitivy is a percentage of cells: 4800 cells at 0.3 gives 14.4,
                // truncated to 14.
                _pixelAmount = (int)(_pixels * (PixelAmountSensitivy / 100.0));
                // The first frame only seeds the background; no difference and no event comes from
                // it. All buffers are sized from this frame's dimensions.
                if (_backgroundFrame == null)
                {
                    _backgroundFrame = new byte[len];
                    _currentFrame = new byte[len];
                    _currentFrameDilatated = new byte[len];
                    PreprocessInputImage(imageArray, _width, _height, _backgroundFrame);
                }
                else
                {
                    PreprocessInputImage(imageArray, _width, _height, _currentFrame);
                    // Worker sets _pixelsChanged and the dilated mask that the outline step below
                    // reads.
                    Worker(fWidth, fHeight, len);

                    if (HighlightMotion == HighlightMotion.DrawAround ||
                        HighlightMotion == HighlightMotion.Highlight)
                    {
                        // The outlined copy is kept in _returnArray; imageArray itself is only
                        // read.
                        if (_pixelsChanged >= _pixelAmount )
                            PostprocessInputImage(imageArray, _width, _height);

                    }
                }
            }
            catch (Exception e)
            {
                Log(string.Format("ProcessFrame error: {0}", e.Message));
                // The original exception type and stack are not carried into the thrown exception.
                throw new MotionDetectorException("ProcesFrameException");
            }
        }


        // Images that are due to be displayed in a Drawaround or Highlight mode undergo new processing.
        internal unsafe byte[] PostprocessInputImage(byte[] data, int width, int height)
        {
            // Null until the first ProcessFrame has allocated the analysis buffers.
            if (_currentFrameDilatated == null)
            {
                return null;
            }
            unsafe
            {
                // Below the threshold the input array itself is returned, not a copy.
                if (_pixelsChanged >= _pixelAmount)
                {
                    // Rows are taken as tightly packed 3-byte pixels, so padding is always zero
                    // here.
                    int stride = width * 3; ////uncompressed RGB24 stride
                    int padding = stride - (width * 3);
                    int fWidth = ((width - 1) / 8) + 1;
                    // indexPadding and fHeight are the last cell column and last cell row index,
                    // not counts, so the frame edge counts as an outline edge.
                    int indexPadding = fWidth - 1;
                    int fHeight = ((height - 1) / 8);
                    // f counts source pixel rows and is passed to ColorPicker as the row.
                    int f = 0;
                    // A new array per call, so an array returned earlier is not overwritten by
                    // later calls.
                    _returnArray = new byte[data.Length];
                    try
                    {
                        if ((long)width * 3 * height > data.Length)
                            throw new ArgumentException("Frame data is shorter than the frame dimensions require.", "data");

                        fixed (Byte* retArray = _returnArray)
                        {
                            Byte* returnPointer = retArray;
                            for (int y = 0; y < height; y++)
                            {
                                int row = y / 8;
                                for (int x = 0; x < width; x++)
                                {
                                    int column = x / 8;
                                    int cell = row * fWidth + column;

                                    if (_currentFrameDilatated[cell] == 255)
                                    {
                                        // A pixel is on the outline when it is on the outer ring
                                        // of its 8x8 block and the block beside it on that side is
                                        // unmarked or outside the frame. Example: x=15 is the last
                                        // column of block 1, so it is outlined if block 2 is
                                        // unmarked.
                                        if (x % 8 == 0 && (column == 0 || _currentFrameDilatated[cell - 1] == 0) ||
                                            (x % 8 == 7 && (column == indexPadding || _currentFrameDilatated[cell + 1] == 0) ||
                                             (y % 8 == 0 && (row == 0 || _currentFrameDilatated[cell - fWidth] == 0)) ||
                                            y % 8 == 7 && (row == fHeight || _currentFrameDilatated[cell + fWidth] == 0)))
                                        {
                                            ColorPicker(returnPointer, data, x, f, stride, true);
                                        }
                                        else
                                        {
                                            // Highlight tints the whole marked block; DrawAround
                                            // leaves its inner pixels unchanged.
                                            if (HighlightMotion == HighlightMotion.Highlight)
                                                ColorPicker(returnPointer, data, x, f, stride, true);
                                            else
                                                ColorPicker(returnPointer, data, x, f, stride, false);
                                        }
                                    }
                                    else
                                        ColorPicker(returnPointer, data, x, f, stride, false);

                                    returnPointer += 3;
                                }
                                f++;
                                returnPointer += padding;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log(string.Format("Postprocess error: {0}", e.Message));
                        throw new MotionDetectorException("PostProcessFrameException");
                    }
                    return _returnArray;
                }

                return data;
            }
        }

        // The given pixel difference is determining if the pixel will be highlighted as motion or not.
        internal int PixelIntensitySensitivy { get; set; }

        // The given number determines how many changed pixels are enough to trigger detection.
        internal double PixelAmountSensitivy { get; set; }

        // The given number determines how many pixels need to be changed, in order to trigger detection.
        internal int MovingObjectSize { get; set; }

        // Selection incoming image in regular, Drawaround or Highlight mode.
        internal HighlightMotion HighlightMotion { get; set; }

        // The color used to draw the border around or highlight the motion.
        internal MotionColor BorderColor { get; set; }

        // The event is raised when motion starts or stops.
        internal event EventHandler<MotionDetectionEvent> MotionDetected;

        // Initializes the detection.
        private void InitDetector()
        {
            _detected = false;
        }

        // Analyzing  the image for detecting motion.
        private void Worker(int fWidth, int fHeight, int len)
        {
            try
            {
                // Returns quietly if called before the first frame allocated the buffers.
                if (_backgroundFrame == null || _currentFrame == null || _currentFrameDilatated == null)
                    return;

                // The background moves one level toward the current frame per analysed frame,
                // before comparing, so a lasting change fades out. Example: a jump of 60 with
                // PixelIntensitySensitivy 30 stays flagged for 30 analysed frames, about 6 seconds
                // at 5 per second.
                for (int i = 0; i < len; i++)
                {
                    int nDiff = _currentFrame[i] - _backgroundFrame[i];
                    if (nDiff > 0)
                        _backgroundFrame[i]++;
                    else if (nDiff < 0)
                        _backgroundFrame[i]--;
                }

                // From here _currentFrame is overwritten in place with a 0/255 mask; the next
                // PreprocessInputImage refills it with luminance.
                _pixelsChanged = 0;
                for (int i = 0; i < len; i++)
                {
                    int nDiff = _currentFrame[i] - _backgroundFrame[i];
                    if (nDiff < 0)
                        nDiff = -nDiff;
                    // Differences are on the 0–255 luminance scale; a threshold of 0 or less marks
                    // every cell.
                    if (nDiff >= PixelIntensitySensitivy)
                    {
                        _pixelsChanged++;
                        _currentFrame[i] = 255;
                    }
                    else
                    {
                        _currentFrame[i] = 0;
                    }
                }

                // Events fire only when the state changes, not on every frame while motion lasts.
                // Handlers run synchronously here, before dilation.
                if (_pixelsChanged >= _pixelAmount)
                {
                    if (_detected == false)
                    {
                        _detected = true;
                        OnMotionDetected(_detected);
                    }
                }
                else if (_detected)
                {
                    _detected = false;
                    OnMotionDetected(_detected);
                }

                // Make all pixels with neighbors
                for (int i = 0; i < fHeight; i++)
                {
                    for (int j = 0; j < fWidth; j++)
                    {
                        int cell = i * fWidth + j;
                        // Dilation reads the undilated mask and writes a separate array, so each
                        // mark spreads exactly one cell in all eight directions instead of
                        // cascading.
                        int dilationSum = _currentFrame[cell];
                        if (j > 0)
                        {
                            dilationSum += _currentFrame[cell - 1];
                            if (i > 0)
                            {
                                dilationSum += _currentFrame[cell - fWidth - 1];
                            }
                            if (i < fHeight - 1)
                            {
                                dilationSum += _currentFrame[cell + fWidth - 1];
                            }
                        }
                        if (j < fWidth - 1)
                        {
                            dilationSum += _currentFrame[cell + 1];
                            if (i > 0)
                            {
                                dilationSum += _currentFrame[cell - fWidth + 1];
                            }
                            if (i < fHeight - 1)
                            {
                                dilationSum += _currentFrame[cell + fWidth + 1];
                            }
                        }
                        if (i > 0)
                        {
                            dilationSum += _currentFrame[cell - fWidth];
                        }
                        if (i < fHeight - 1)
                        {
                            dilationSum += _currentFrame[cell + fWidth];
                        }
                        // At most nine 255 values are summed, well within int; any marked
                        // neighbour marks the cell.
                        _currentFrameDilatated[cell] = (dilationSum != 0) ? ((byte)255) : ((byte)0);
                    }
                }
            }
            catch (Exception e)
            {
                Log(string.Format("Worker error: {0}", e.Message));
                throw new MotionDetectorException("WorkerException");
            }
        }

        // Prepares the incoming image for analyzing during motion detection or for displaying it in Drawaround and Highlight mode.
        private unsafe void PreprocessInputImage(byte[] data, int width, int height, byte[] buf)
        {
            int stride = width * 3; ////uncompressed RGB24 stride
            int padding = stride - (width * 3);
            // wres is the number of 8-pixel column blocks and hres the width of the last one, 1 to
            // 8. Example: width 642 gives wres 81 and hres 2.
            int wres = ((width - 1) / 8) + 1;
            int hres = ((width - 1) % 8) + 1;
            // Per-block luminance sums for one band of up to eight rows; 64 pixels at 255 fits
            // easily in int.
            Int32[] buffH = new Int32[wres];
            int f = 0;
            try
            {
                if (data == null)
                    throw new ArgumentNullException("data");
                // The long cast keeps the size product from overflowing int.
                if ((long)width * 3 * height > data.Length)
                    throw new ArgumentException("Frame data is shorter than the frame dimensions require.", "data");

                fixed (Byte* frame = data)
                {
                    Byte* pointer = frame;
                    int y = 0;
                    while (y < height)
                    {
                        Array.Clear(buffH, 0, wres);
                        int m;
                        // The last band may have fewer than eight rows; m keeps how many were
                        // summed.
                        for (m = 0; m < 8 && y < height; m++, y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                // Weighted luminance with the weights summing to 1, so the value
                                // stays 0–255; pointer[2] is red, so pixels are read in B, G, R
                                // byte order.
                                buffH[x / 8] += (int)((pointer[2] * 0.2125f) + (pointer[1] * 0.7154f) + (pointer[0] * 0.0721f));
                                pointer += 3;
                            }
                            pointer += padding;
                        }
                        // Divisors are the pixel counts of each block: m rows by 8 columns, or by
                        // hres for the last column. Example: a one-row last band at width 642
                        // divides its final block by 2.
                        int s1 = m * 8;
                        int s2 = m * hres;
                        int i = 0;
                        while (i < wres - 1)
                        {
                            buf[f] = (byte)(buffH[i] / s1);
                            i++;
                            f++;
                        }
                        // The last block of each band is always written here, even when hres is 8.
                        buf[f++] = (byte)(buffH[i] / s2);
                    }
                }
            }
            catch (Exception e)
            {
                Log(string.Format("Preprocess error: {0}", e.Message));
                throw new MotionDetectorException("PreProcessException");
            }
            catch { }
        }

        // It shows the border color or highlight the motion with the selected color.
        private unsafe void ColorPicker(byte* returnArray, byte[] sourceArray, int x, int row, int stride, bool highlight)
        {
            try
            {
                if (highlight)
                {
                    // A tint sets one channel to 255 and copies the other two from the source, in
                    // B, G, R byte order; x and row index the source, returnArray already points
                    // at the target pixel.
                    switch (this.BorderColor)
                    {
                        case MotionColor.Red:
                            //Red  
                            *(returnArray + 2) = (255);
                            *(returnArray + 1) = (sourceArray[x * 3 + 1 + row * stride]);
                            *(returnArray) = (sourceArray[x * 3 + row * stride]);
                            break;
                        case MotionColor.Green:
                            //Green
                            *(returnArray + 2) = (sourceArray[x * 3 + 2 + row * stride]);
                            *(returnArray + 1) = (255);
                            *(returnArray) = (sourceArray[x * 3 + row * stride]);

                            break;
                        case MotionColor.Blue:
                            //Blue
                            *(returnArray + 2) = (sourceArray[x * 3 + 2 + row * stride]);
                            *(returnArray + 1) = (sourceArray[x * 3 + 1 + row * stride]);
                            *(returnArray) = (255);
                            break;
                    }
                }
                else
                {
                    //original show picture
                    *(returnArray + 2) = (sourceArray[x * 3 + 2 + row * stride]);
                    *(returnArray + 1) = (sourceArray[x * 3 + 1 + row * stride]);
                    *(returnArray) = (sourceArray[x * 3 + row * stride]);
                }
            }
            catch (Exception e)
            {
                Log(string.Format("ColorPicker error: {0}", e.Message));
                throw new MotionDetectorException("ColorPickerException");
            }
        }

        // The invocation of event MotionDetected.
        private void OnMotionDetected(bool detected)
        {
            // Copying the delegate first avoids a null call if the last handler unsubscribes
            // between check and call.
            EventHandler<MotionDetectionEvent> detectionevent = MotionDetected;

            if (detectionevent != null)
                detectionevent(this, new MotionDetectionEvent(detected));
        }

        // Log
        private void Log(string toLog)
        {
        }
    }
}
