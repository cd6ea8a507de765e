// Stand-in for CSCore's NotificationSource (CSCore is not served by NuGet): turns a PCM source
// into float samples, reports every block read, and turns the samples back into PCM.
using System;

namespace CSCore.Streams
{
    /// <summary>
    /// CSCore's NotificationSource wraps an ISampleSource that already yields floats; this one
    /// wraps an IWaveSource of bytes and converts each sample itself through SampleConverter, which
    /// throws NotSupportedException for any bit depth other than 8, 16, 24 and 32.
    /// </summary>
    public class BlockReadEventArgs : EventArgs
    {
        public BlockReadEventArgs(float[] data, int length)
        {
            Data = data;
            Length = length;
        }

        public float[] Data { get; private set; }

        /// <summary>
        /// Count of valid samples at the start of Data.
        /// </summary>
        public int Length { get; private set; }
    }

    public class NotificationSource
    {
        private readonly IWaveSource _source;
        private byte[] _buffer = new byte[0];

        public NotificationSource(IWaveSource source)
        {
            _source = source;
        }

        public event EventHandler<BlockReadEventArgs> BlockRead;

        public WaveFormat WaveFormat
        {
            get { return _source.WaveFormat; }
        }

        /// <summary>
        /// Reads up to count samples as floats in -1..1 and raises BlockRead for them.
        /// </summary>
        public int Read(float[] samples, int offset, int count)
        {
            int bytesPerSample = _source.WaveFormat.BitsPerSample / 8;
            int bytes = count * bytesPerSample;
            if (_buffer.Length < bytes)
                _buffer = new byte[bytes];

            int read = _source.Read(_buffer, 0, bytes) / bytesPerSample;
            for (int i = 0; i < read; i++)
                samples[offset + i] = SampleConverter.ToFloat(_buffer, i * bytesPerSample, _source.WaveFormat);

            if (read > 0 && BlockRead != null)
            {
                var block = new float[read];
                Array.Copy(samples, offset, block, 0, read);
                BlockRead(this, new BlockReadEventArgs(block, read));
            }

            return read;
        }

        /// <summary>
        /// PCM of the given bits per sample, read through this source.
        /// </summary>
        public IWaveSource ToWaveSource(int bits)
        {
            return new SampleToWaveSource(this, _source, bits);
        }
    }

    internal class SampleToWaveSource : IWaveSource
    {
        private readonly NotificationSource _samples;
        private readonly IWaveSource _decoder;
        private float[] _buffer = new float[0];

        public SampleToWaveSource(NotificationSource samples, IWaveSource decoder, int bits)
        {
            _samples = samples;
            _decoder = decoder;
            WaveFormat = new WaveFormat() { SampleRate = decoder.WaveFormat.SampleRate, Channels = decoder.WaveFormat.Channels, BitsPerSample = bits };
        }

        public WaveFormat WaveFormat { get; private set; }

        public long Position
        {
            get { return _decoder.Position / (_decoder.WaveFormat.BitsPerSample / 8) * (WaveFormat.BitsPerSample / 8); }
            set { _decoder.Position = value / (WaveFormat.BitsPerSample / 8) * (_decoder.WaveFormat.BitsPerSample / 8); }
        }

        public long Length
        {
            get { return _decoder.Length / (_decoder.WaveFormat.BitsPerSample / 8) * (WaveFormat.BitsPerSample / 8); }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            int bytesPerSample = WaveFormat.BitsPerSample / 8;
            int samples = count / bytesPerSample;
            if (_buffer.Length < samples)
                _buffer = new float[samples];

            int read = _samples.Read(_buffer, 0, samples);
            for (int i = 0; i < read; i++)
                SampleConverter.FromFloat(_buffer[i], buffer, offset + i * bytesPerSample, WaveFormat);
            return read * bytesPerSample;
        }

        public void Dispose()
        {
            _decoder.Dispose();
        }
    }

    internal static class SampleConverter
    {
        public static float ToFloat(byte[] data, int index, WaveFormat format)
        {
            switch (format.BitsPerSample)
            {
                case 8:
                    return (data[index] - 128) / 128f;
                case 16:
                    return BitConverter.ToInt16(data, index) / 32768f;
                case 24:
                    return ((data[index] << 8 | data[index + 1] << 16 | data[index + 2] << 24) >> 8) / 8388608f;
                case 32:
                    return format.IsFloat ? BitConverter.ToSingle(data, index) : BitConverter.ToInt32(data, index) / 2147483648f;
                default:
                    throw new NotSupportedException("Unsupported bits per sample: " + format.BitsPerSample);
            }
        }

        public static void FromFloat(float sample, byte[] data, int index, WaveFormat format)
        {
            double value = System.Math.Max(-1.0, System.Math.Min(1.0, sample));
            switch (format.BitsPerSample)
            {
                case 8:
                    data[index] = (byte)System.Math.Min(255, (int)(value * 128 + 128));
                    break;
                case 16:
                    BitConverter.GetBytes((short)System.Math.Min(short.MaxValue, value * 32768)).CopyTo(data, index);
                    break;
                case 24:
                    int v = (int)System.Math.Min(8388607, value * 8388608);
                    data[index] = (byte)v;
                    data[index + 1] = (byte)(v >> 8);
                    data[index + 2] = (byte)(v >> 16);
                    break;
                case 32:
                    BitConverter.GetBytes((int)System.Math.Min(int.MaxValue, value * 2147483648.0)).CopyTo(data, index);
                    break;
                default:
                    throw new NotSupportedException("Unsupported bits per sample: " + format.BitsPerSample);
            }
        }
    }
}
