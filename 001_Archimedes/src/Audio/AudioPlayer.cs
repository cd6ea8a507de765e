/*
 * Plays an audio file through a WASAPI output and keeps a running FFT of what is played. Load
 * decodes the file and wraps the decoder in a notification source. The source's block-read event
 * feeds each block of samples to the FFT provider, and the wrapped stream is handed to the output.
 * GetSpectrum then copies out the latest spectrum. Position and IsDone read the decoder directly,
 * so they need Load to have run first.
 */
using System;
using CSCore;
using CSCore.Codecs;
using CSCore.DSP;
using CSCore.SoundOut;
using CSCore.Streams;

namespace Archimedes.Audio
{
    public class AudioPlayer : IDisposable
    {
        private IWaveSource _soundSource;
        private ISoundOut _soundOut = new WasapiOut();
        private FftProvider _fftProvider;
        private NotificationSource _notificationSource;

        public TimeSpan Position
        {
            get { return _soundSource.GetPosition(); }
            set { _soundSource.SetPosition(value); }
        }

        public bool IsPlaying
        {
            get { return _soundOut.PlaybackState == PlaybackState.Playing; }
        }

        public void Load(string filename)
        {
            var previousSource = _soundSource;
            _soundSource = CodecFactory.Instance.GetCodec(filename);

            const FftSize fftSize = FftSize.Fft2048;

            _fftProvider = new FftProvider(_soundSource.WaveFormat.Channels, fftSize);
            // The FFT only receives samples as the output pulls them through this wrapper, so the
            // spectrum follows playback rather than the whole file.
            _notificationSource = new NotificationSource(_soundSource);

            _notificationSource.BlockRead += (s, args) =>
            {
                _fftProvider.Add(args.Data, args.Length);
            };

            _soundOut.Initialize(_notificationSource.ToWaveSource(_soundSource.WaveFormat.BitsPerSample));
            // A file loaded before is closed once the output has let go of it.
            if (previousSource != null)
                previousSource.Dispose();
        }

        public float[] GetSpectrum()
        {
            const FftSize fftSize = FftSize.Fft2048;

            if (_fftProvider == null)
                return null;

            // Sized to 2048 entries, the same FFT size Load uses; before any Load the method
            // returns null instead.
            float[] fftData = new float[(int)fftSize];
            _fftProvider.GetFftData(fftData);
            return fftData;
        }

        public void Play()
        {
            // Does nothing until Load has set a source, or after Dispose has cleared the fields.
            if (_soundSource == null || _soundOut == null)
                return;

            _soundOut.Play();
        }

        public void Pause()
        {
            _soundOut.Pause();
        }

        public bool IsDone
        {
            get
            {
                return _soundSource.Position >= _soundSource.Length;
            }
        }

        public void Dispose()
        {
            if (_soundSource != null)
            {
                _soundSource.Dispose();
                _soundSource = null;
            }

            if (_soundOut != null)
            {
                _soundOut.Dispose();
                _soundOut = null;
            }
        }
    }
}
