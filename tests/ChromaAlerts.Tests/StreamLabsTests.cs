using System.Collections.Generic;
using System.Threading.Tasks;
using ChromaAlerts.APIs.Common;
using ChromaAlerts.APIs.Services.StreamLabs;
using Xunit;

namespace ChromaAlerts.Tests
{
    public class StreamLabsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so labs and alerts start empty each time.
        /// </summary>
        private readonly StreamLabs labs = new StreamLabs();
        private readonly List<string> alerts = new List<string>();

        public StreamLabsTests()
        {
            labs.Follow += (sender, e) => alerts.Add("follow " + e.Name);
            labs.Subscribe += (sender, e) => alerts.Add("subscription " + e.Name);
            // The donation amount arrives as a string and the bits amount as a number; both must
            // be read.
            labs.Donation += (sender, e) => alerts.Add("donation " + e.UserName + " " + e.Amount + " " + e.Message);
            labs.Host += (sender, e) => alerts.Add("host " + e.Source);
            labs.Bit += (sender, e) => alerts.Add("bits " + e.UserName + " " + e.Amount + " " + e.Message);
        }

        [Fact]
        public void EachAlertKindRaisesItsEvent()
        {
            // Frames are arrays of "event" and a payload whose message is a list of entries.
            labs.ParseMessage("[\"event\",{\"type\":\"follow\",\"message\":[{\"name\":\"Ann\"}]}]");
            labs.ParseMessage("[\"event\",{\"type\":\"subscription\",\"message\":[{\"name\":\"Ben\"}]}]");
            labs.ParseMessage("[\"event\",{\"type\":\"donation\",\"message\":[{\"from\":\"Cid\",\"amount\":\"12\",\"message\":\"hi\"}]}]");
            labs.ParseMessage("[\"event\",{\"type\":\"host\",\"message\":[{\"name\":\"Dee\"}]}]");
            labs.ParseMessage("[\"event\",{\"type\":\"bits\",\"message\":[{\"name\":\"Eve\",\"amount\":100,\"message\":\"cheer100\"}]}]");

            Assert.Equal(new[] { "follow Ann", "subscription Ben", "donation Cid 12 hi", "host Dee", "bits Eve 100 cheer100" }, alerts);
        }

        [Fact]
        public void BatchRaisesOneEventPerEntryAndOtherEventsAreSkipped()
        {
            labs.ParseMessage("[\"event\",{\"type\":\"follow\",\"message\":[{\"name\":\"Ann\"},{\"name\":\"Ben\"}]}]");
            // "streamlabels" is none of the five kinds, so it raises nothing.
            labs.ParseMessage("[\"event\",{\"type\":\"streamlabels\",\"message\":{\"name\":\"Cid\"}}]");

            Assert.Equal(new[] { "follow Ann", "follow Ben" }, alerts);
        }

        [Fact]
        public async Task FailedFirstConnectIsRetriedUntilStopped()
        {
            var log = new List<string>();
            labs.Log += (sender, text) => log.Add(text);
            // The flag is set by hand so that Start goes straight to connecting.
            labs.isAuthenticated = true;

            // With no token the legacy token request fails, before any socket stands.
            await labs.Start();
            // The wait must outlast the retry delay, or the reconnect log line never appears.
            await Task.Delay(6000);
            // Stop ends the retries so that no reconnect loop outlives the test.
            labs.Stop();

            Assert.Contains("Reconnecting to StreamLabs.", log);
        }

        [Fact]
        public void NestedArrayWithSingleMessageIsRead()
        {
            // The payload may itself be an array, and message may be a single object instead of a
            // list.
            labs.ParseMessage("[\"event\",[{\"type\":\"host\",\"message\":{\"name\":\"Dee\"}}]]");

            Assert.Equal(new[] { "host Dee" }, alerts);
        }
    }
}
