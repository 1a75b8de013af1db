// Stand-in for the CSCore package's WasapiCapture (CSCore.SoundIn): a capture stream of a Windows
// audio device. No device is here, so it only keeps whether it runs. See CoreAudioAPI.cs.
using System;
using CSCore.CoreAudioAPI;

namespace CSCore.SoundIn
{
    public class WasapiCapture : IDisposable
    {
        public MMDevice Device { get; set; }
        public bool Recording { get; private set; }

        public WasapiCapture(bool eventSync, AudioClientShareMode shareMode, int latency)
        {
        }

        public void Initialize()
        {
            if (Device == null)
                throw new InvalidOperationException("No device to capture from.");
        }

        public void Start() => Recording = true;

        public void Stop() => Recording = false;

        public void Dispose() => Stop();
    }
}
