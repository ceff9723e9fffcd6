using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Shows an animated GIF (e.g. a progress indicator): its frames are shown one after the
    /// other, each for its own delay.
    /// </summary>
    public class AnimatedImageControl : Image, IDisposable
    {
        private const int DefaultFrameDelay = 100;

        private GifBitmapDecoder _Decoder;
        private DispatcherTimer _Timer;
        private int _FrameIndex;

        /// <summary>Loads the image from the stream and starts the animation when it has several frames.</summary>
        public void InitializeImage(Stream stream)
        {
            StopAnimation();
            _Decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            if (_Decoder.Frames.Count == 0)
                return;
            _FrameIndex = 0;
            Source = _Decoder.Frames[0];
            if (_Decoder.Frames.Count > 1)
            {
                _Timer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher);
                _Timer.Interval = TimeSpan.FromMilliseconds(GetFrameDelay(0));
                _Timer.Tick += OnTimerTick;
                _Timer.Start();
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            _FrameIndex = (_FrameIndex + 1) % _Decoder.Frames.Count;
            Source = _Decoder.Frames[_FrameIndex];
            _Timer.Interval = TimeSpan.FromMilliseconds(GetFrameDelay(_FrameIndex));
        }

        /// <summary>The frame's delay from its GIF metadata (in 1/100 s), else 100 ms.</summary>
        private int GetFrameDelay(int index)
        {
            BitmapMetadata metadata = _Decoder.Frames[index].Metadata as BitmapMetadata;
            object delay = metadata == null ? null : metadata.GetQuery("/grctlext/Delay");
            int milliseconds = delay is ushort ? (ushort)delay * 10 : 0;
            return milliseconds > 0 ? milliseconds : DefaultFrameDelay;
        }

        private void StopAnimation()
        {
            if (_Timer != null)
            {
                _Timer.Stop();
                _Timer.Tick -= OnTimerTick;
                _Timer = null;
            }
        }

        /// <summary>Stops the animation and lets go of the image.</summary>
        public void Dispose()
        {
            StopAnimation();
            Source = null;
            _Decoder = null;
        }
    }
}
