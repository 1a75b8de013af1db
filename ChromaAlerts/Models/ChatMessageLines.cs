using ChromaAlerts.APIs.Services;

namespace ChromaAlerts.Models
{
    /// <summary>
    /// Counts the chat lines it is asked about and fires on every NumberOfLines-th one: with 5, on
    /// lines 5, 10, 15 and so on. A count of 0 or less never fires.
    /// </summary>
    public class ChatMessageLines : IEffectSource
    {
        private int numberOfLines;
        private int lines;

        public int NumberOfLines
        {
            get { return numberOfLines; }
            set { SetProperty(ref numberOfLines, value); }
        }

        public override bool Matches(IRCPrivMessage chat)
        {
            lines++;
            return NumberOfLines > 0 && lines % NumberOfLines == 0;
        }
    }
}
