using System;
using ChromaAlerts.APIs.Services;

namespace ChromaAlerts.Models
{
    /// <summary>
    /// Fires when the chat text contains Message, whatever the case: "lul" fires on "LUL". An empty
    /// Message, as a new source has, never fires.
    /// </summary>
    public class ChatMessageContains : IEffectSource
    {
        private string message;

        public string Message
        {
            get { return message; }
            set { SetProperty(ref message, value); }
        }

        public override bool Matches(IRCPrivMessage chat)
        {
            return !string.IsNullOrEmpty(Message) && chat.Message != null
                && chat.Message.IndexOf(Message, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
