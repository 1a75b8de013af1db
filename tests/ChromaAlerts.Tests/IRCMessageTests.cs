using ChromaAlerts.APIs.Services;
using Xunit;

namespace ChromaAlerts.Tests
{
    public class IRCMessageTests
    {
        [Fact]
        public void TaggedPrivMsg()
        {
            var message = Assert.IsAssignableFrom<IRCPrivMessage>(IRCMessage.Parse("@color=#FF0000;display-name=Ann;emote-only :ann!ann@ann.tmi.twitch.tv PRIVMSG #host :two  words"));

            Assert.Equal("#FF0000", message.Tags["color"]);
            Assert.Equal("Ann", message.Tags["display-name"]);
            // A tag with no '=' still gets a key, with an empty value.
            Assert.Equal("", message.Tags["emote-only"]);
            // Host is everything after the '!' of the prefix.
            Assert.Equal(("ann", "ann@ann.tmi.twitch.tv", "PRIVMSG"), (message.User, message.Host, message.Command));
            // The text after " :" is kept as it is, double space included.
            Assert.Equal(("#host", "two  words"), (message.Channel, message.Message));
        }

        [Fact]
        public void UntaggedPrivMsg()
        {
            // The trailing CRLF is stripped from the message text.
            var message = Assert.IsAssignableFrom<IRCPrivMessage>(IRCMessage.Parse(":ben!ben@host PRIVMSG #chan :hi there\r\n"));

            Assert.Empty(message.Tags);
            Assert.Equal(("ben", "#chan", "hi there"), (message.User, message.Channel, message.Message));
        }

        [Fact]
        public void UserNoticeIsAChatMessage()
        {
            var message = Assert.IsAssignableFrom<IRCPrivMessage>(IRCMessage.Parse("@msg-id=sub :tmi.twitch.tv USERNOTICE #chan :Great stream"));

            // A prefix without '!' becomes the whole User, and Host is null.
            Assert.Null(message.Host);
            Assert.Equal(("tmi.twitch.tv", "USERNOTICE"), (message.User, message.Command));
            Assert.Equal(("#chan", "Great stream"), (message.Channel, message.Message));
        }

        [Fact]
        public void OtherCommandWithOrWithoutPrefixIsAPlainMessage()
        {
            var message = IRCMessage.Parse(":tmi.twitch.tv 001 ann :Welcome, GLHF!");

            Assert.IsNotType<IRCPrivMessage>(message);
            // Params is everything after the command, including the ':' of the trailing part.
            Assert.Equal(("001", "ann :Welcome, GLHF!"), (message.Command, message.Params));

            var ping = IRCMessage.Parse("PING :tmi.twitch.tv");

            // With no prefix, Prefix is the empty string, not null.
            Assert.Equal(("", "PING", ":tmi.twitch.tv"), (ping.Prefix, ping.Command, ping.Params));
        }
    }
}
