// Stand-in for the CSCore audio library (not served by NuGet): only the members that
// 001_Archimedes/src/Audio/AudioPlayer.cs calls. Decoding is handed to NAudio.Core.
using System;
using NAudio.Wave;

namespace CSCore
{
    /// <summary>
    /// Layout of PCM or float samples in a stream of bytes.
    /// </summary>
    public class WaveFormat
    {
        public int SampleRate { get; set; }

        public int Channels { get; set; }

        public int BitsPerSample { get; set; }

        public bool IsFloat { get; set; }

        public int BlockAlign
        {
            get { return Channels * BitsPerSample / 8; }
        }

        public int BytesPerSecond
        {
            get { return SampleRate * BlockAlign; }
        }
    }

    /// <summary>
    /// A readable, seekable stream of audio bytes; Position and Length count bytes.
    /// </summary>
    public interface IWaveSource : IDisposable
    {
        WaveFormat WaveFormat { get; }

        long Position { get; set; }

        long Length { get; }

        int Read(byte[] buffer, int offset, int count);
    }

    public static class WaveSourceExtensions
    {
        public static TimeSpan GetPosition(this IWaveSource source)
        {
            return TimeSpan.FromSeconds((double)source.Position / source.WaveFormat.BytesPerSecond);
        }

        public static void SetPosition(this IWaveSource source, TimeSpan position)
        {
            long bytes = (long)(position.TotalSeconds * source.WaveFormat.BytesPerSecond);
            source.Position = System.Math.Max(0, System.Math.Min(source.Length, bytes - bytes % source.WaveFormat.BlockAlign));
        }
    }

    /// <summary>
    /// A WAV file read by NAudio's WaveFileReader.
    /// </summary>
    internal class WaveFileSource : IWaveSource
    {
        private readonly WaveFileReader _reader;

        public WaveFileSource(string fileName)
        {
            _reader = new WaveFileReader(fileName);
            var format = _reader.WaveFormat;
            if (format.Encoding != WaveFormatEncoding.Pcm && format.Encoding != WaveFormatEncoding.IeeeFloat && format.Encoding != WaveFormatEncoding.Extensible)
            {
                _reader.Dispose();
                throw new NotSupportedException("Only PCM and float WAV files are supported: " + format.Encoding);
            }

            WaveFormat = new WaveFormat()
            {
                SampleRate = format.SampleRate,
                Channels = format.Channels,
                BitsPerSample = format.BitsPerSample,
                IsFloat = format.Encoding == WaveFormatEncoding.IeeeFloat
            };
        }

        public WaveFormat WaveFormat { get; private set; }

        public long Position
        {
            get { return _reader.Position; }
            set { _reader.Position = value; }
        }

        public long Length
        {
            get { return _reader.Length; }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return _reader.Read(buffer, offset, count);
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}

namespace CSCore.Codecs
{
    public class CodecFactory
    {
        private static readonly CodecFactory _instance = new CodecFactory();

        public static CodecFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Opens a WAV file for decoding.
        /// </summary>
        public IWaveSource GetCodec(string fileName)
        {
            // Every file is opened as WAV here, whatever its extension; CSCore's CodecFactory
            // picks a decoder by extension, so a file such as an MP3 that CSCore would decode is
            // rejected by NAudio's WaveFileReader instead.
            return new WaveFileSource(fileName);
        }
    }
}
