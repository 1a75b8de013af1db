// Stand-in for the CSCore package's WasapiCapture (CSCore.SoundIn): a capture stream of a Windows
// audio device. No device is here, so nothing streams. See CoreAudioAPI.cs.
using System;
using CSCore.CoreAudioAPI;

namespace CSCore.SoundIn
{
    public class WasapiCapture : IDisposable
    {
        public MMDevice Device { get; set; }

        public WasapiCapture(bool eventSync, AudioClientShareMode shareMode, int latency)
        {
        }

        public void Initialize()
        {
            if (Device == null)
                throw new InvalidOperationException("No device to capture from.");
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
