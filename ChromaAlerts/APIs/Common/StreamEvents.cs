/*
 * Plain data carriers for stream alerts (bits, donations, follows, hosts and subscriptions), each
 * filled once by its constructor and handed to subscribers through the IStreamEventApi events.
 */
using System;

namespace ChromaAlerts.APIs.Common
{
    /// <summary>
    /// One bit cheer. StreamLabs fills both name fields with the same name and sets Time to the UTC
    /// moment the message was parsed.
    /// </summary>
    public class StreamBit
    {
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public DateTime Time { get; set; }
        public int Amount { get; set; }
        public string Message { get; set; }

        public StreamBit(string userName, string displayName, DateTime time, int amount, string message)
        {
            UserName = userName;
            DisplayName = displayName;
            Time = time;
            Amount = amount;
            Message = message;
        }

    }

    /// <summary>
    /// Same shape as StreamBit. StreamLabs takes both names from the donation's from field and
    /// reads Amount with ToObject&lt;int&gt;.
    /// </summary>
    public class StreamDonation
    {
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public DateTime Time { get; set; }
        public int Amount { get; set; }
        public string Message { get; set; }

        public StreamDonation(string userName, string displayName, DateTime time, int amount, string message)
        {
            UserName = userName;
            DisplayName = displayName;
            Time = time;
            Amount = amount;
            Message = message;
        }
    }

    public class StreamFollow
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public DateTime Time { get; set; }

        /// <summary>
        /// The parameter names speak of a creation time, but StreamLabs passes DateTime.UtcNow, so
        /// Time is when the follow arrived.
        /// </summary>
        public StreamFollow(string userName, string userDisplayName, DateTime userCreatedAt)
        {
            Name = userName;
            DisplayName = userDisplayName;
            Time = userCreatedAt;
        }
    }
    /// <summary>
    /// Carries only the hosting channel's names, with no time or count.
    /// </summary>
    public class StreamHost
    {
        public string Source { get; set; }
        public string SourceDisplayName { get; set; }

        public StreamHost(string source, string sourceDisplayName)
        {
            Source = source;
            SourceDisplayName = sourceDisplayName;
        }
    }
    public class StreamSubscribe
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public DateTime Time { get; set; }

        /// <summary>
        /// Filled like StreamFollow: the same name twice and the arrival time in UTC.
        /// </summary>
        public StreamSubscribe(string userName, string userDisplayName, DateTime userCreatedAt)
        {
            Name = userName;
            DisplayName = userDisplayName;
            Time = userCreatedAt;
        }
    }
}
