// Stand-in for CSCore's FftProvider (CSCore is not served by NuGet): keeps the latest window of
// mixed-down samples and gives its magnitude spectrum, the FFT itself done by NAudio.
using System;
using NAudio.Dsp;

namespace CSCore.DSP
{
    public enum FftSize
    {
        Fft2048 = 2048
    }

    public class FftProvider
    {
        private readonly int _channels;
        private readonly float[] _window;
        private int _writeIndex;
        private readonly object _lock = new object();

        public FftProvider(int channels, FftSize fftSize)
        {
            _channels = channels;
            _window = new float[(int)fftSize];
        }

        /// <summary>
        /// Adds interleaved samples; each frame of all channels is averaged into one sample.
        /// </summary>
        public void Add(float[] samples, int count)
        {
            lock (_lock)
            {
                for (int i = 0; i + _channels <= count; i += _channels)
                {
                    float sum = 0;
                    for (int c = 0; c < _channels; c++)
                        sum += samples[i + c];

                    _window[_writeIndex] = sum / _channels;
                    _writeIndex = (_writeIndex + 1) % _window.Length;
                }
            }
        }

        /// <summary>
        /// Fills the buffer with the magnitude of each frequency bin of the latest window.
        /// </summary>
        public void GetFftData(float[] fftResultBuffer)
        {
            int size = _window.Length;
            var data = new Complex[size];
            lock (_lock)
            {
                for (int i = 0; i < size; i++)
                {
                    data[i].X = _window[(_writeIndex + i) % size] * (float)FastFourierTransform.HannWindow(i, size);
                    data[i].Y = 0;
                }
            }

            // NAudio scales the forward transform by 1/n.
            FastFourierTransform.FFT(true, (int)System.Math.Log(size, 2.0), data);
            for (int i = 0; i < size && i < fftResultBuffer.Length; i++)
                fftResultBuffer[i] = (float)System.Math.Sqrt(data[i].X * data[i].X + data[i].Y * data[i].Y);
        }
    }
}
