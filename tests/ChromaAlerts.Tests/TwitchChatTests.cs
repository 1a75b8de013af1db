using System.Collections.Generic;
using ChromaAlerts.APIs.Services;
using ChromaAlerts.APIs.Services.Twitch;
using Xunit;

namespace ChromaAlerts.Tests
{
    public class TwitchChatTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so messages starts empty.
        /// </summary>
        private readonly TwitchChat chat = new TwitchChat();
        private readonly List<IRCPrivMessage> messages = new List<IRCPrivMessage>();

        public TwitchChatTests()
        {
            chat.ChatMessage += (sender, message) => messages.Add(message);
        }

        [Fact]
        public void FrameOfTwoChatLinesRaisesTwoMessages()
        {
            // One frame can carry several CRLF-separated lines, and each raises its own message in
            // order.
            chat.ParseMessage("@badge-info=;display-name=Ann :ann!ann@ann.tmi.twitch.tv PRIVMSG #host :Kappa hello\r\n"
                + "@display-name=Ben :ben!ben@ben.tmi.twitch.tv PRIVMSG #host :LUL\r\n");

            Assert.Collection(messages,
                m => Assert.Equal(("#host", "ann", "Kappa hello"), (m.Channel, m.User, m.Message)),
                m => Assert.Equal(("#host", "ben", "LUL"), (m.Channel, m.User, m.Message)));
        }

        [Fact]
        public void PingAndOtherCommandsRaiseNoMessage()
        {
            // PING raises no ChatMessage.
            chat.ParseMessage("PING :tmi.twitch.tv\r\n");
            // Numeric replies, blank lines and JOIN raise nothing either.
            chat.ParseMessage(":tmi.twitch.tv 001 ann :Welcome, GLHF!\r\n\r\n:ann!ann@ann.tmi.twitch.tv JOIN #ann\r\n");

            Assert.Empty(messages);
        }
    }
}
