// Stand-in for the CSCore package's Windows audio API (CSCore.CoreAudioAPI), which no registry here
// serves and which needs Windows' audio devices. It offers one capture device, whose meter reads
// silence. Only the members that ChromaAlerts calls; on Windows the real package replaces it.
using System.Collections.Generic;

namespace CSCore.CoreAudioAPI
{
    public enum DataFlow
    {
        Capture
    }

    public enum DeviceState
    {
        Active = 1
    }

    public enum AudioClientShareMode
    {
        Shared
    }

    public class MMDevice
    {
        public string DeviceID { get; }
        public string FriendlyName { get; }

        public MMDevice(string deviceId, string friendlyName)
        {
            DeviceID = deviceId;
            FriendlyName = friendlyName;
        }
    }

    public class MMDeviceEnumerator
    {
        public IEnumerable<MMDevice> EnumAudioEndpoints(DataFlow dataFlow, DeviceState stateMask)
        {
            yield return new MMDevice("stand-in-capture", "Stand-in microphone");
        }
    }

    public class AudioMeterInformation
    {
        public static AudioMeterInformation FromDevice(MMDevice device) => new AudioMeterInformation();

        /// <summary>Peak of each of the two channels, from 0 to 1; no sound comes in, so both are 0.</summary>
        public float[] GetChannelsPeakValues() => new float[2];
    }
}
