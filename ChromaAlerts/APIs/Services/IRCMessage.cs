/*
 * Turns one raw IRC line into an IRCMessage, or a subclass chosen by its command. Parse splits the
 * line on single spaces, reads the optional tag block and prefix, fills the common fields, then
 * calls the virtual Init so a subclass can split Params further. IRCPrivMessage extracts the
 * channel and text, and IRCUserNotice reuses that parsing unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChromaAlerts.APIs.Services
{
    public class IRCMessage
    {
        public string Prefix { get; set; }
        public string User { get; set; }
        public string Host { get; set; }
        public string Command { get; set; }
        public string Params { get; set; }
        public Dictionary<string, string> Tags { get; set; }


        public static IRCMessage Parse(string message)
        {
            var messageParts = message.Split(' ');
            var tags = new Dictionary<string, string>();
            string prefix = "", parameters = "", command;

            // An empty line throws here. A prefix token loses its leading ':'; a line with neither
            // tags nor prefix, such as "PING :host", starts with its command.
            if (messageParts[0][0] == '@')
            {
                var rawTags = messageParts[0].Substring(1).Split(';');
                foreach (var tag in rawTags)
                {
                    // The split is at the first '=', so a value may itself contain '='. Values are
                    // kept raw, without unescaping.
                    var pos = tag.IndexOf("=");
                    string key = "";
                    string val = "";
                    if (pos >= 0)
                    {
                        key = tag.Substring(0, pos);
                        val = tag.Substring(pos + 1);
                    }
                    else
                    {
                        key = tag;
                    }

                    // A repeated tag key makes Dictionary.Add throw.
                    tags.Add(key, val);
                }
                // With tags present, the prefix is taken from the second token and the command
                // from the third.
                prefix = messageParts[1].Substring(1);
                command = messageParts[2];
                // Splitting on single spaces and rejoining with " " keeps the original spacing
                // inside Params.
                parameters = string.Join(" ", messageParts.Skip(3));
            }
            else if (messageParts[0][0] == ':')
            {
                prefix = messageParts[0].Substring(1);
                command = messageParts[1];
                parameters = string.Join(" ", messageParts.Skip(2));
            }
            else
            {
                command = messageParts[0];
                parameters = string.Join(" ", messageParts.Skip(1));
            }

            IRCMessage ret;
            switch (command)
            {
                case "PRIVMSG":
                    ret = new IRCPrivMessage();
                    break;
                case "USERNOTICE":
                    ret = new IRCUserNotice();
                    break;

                default:
                    ret = new IRCMessage();
                    break;
            }

            ret.Tags = tags;
            ret.Prefix = prefix;
            ret.Command = command;
            ret.Params = parameters;

            if (ret.Prefix.Length > 0)
            {
                // User is the text before the first '!'. A prefix with no '!' becomes User in full
                // and leaves Host null.
                var split = ret.Prefix.Split('!');
                ret.User = split[0];
                if (split.Length > 1)
                    ret.Host = split[1];
            }

            // Init runs last, after Params and Tags are set, so overrides can rely on them.
            ret.Init();

            return ret;
        }

        public virtual void Init()
        {
        }
    }

    public class IRCPrivMessage : IRCMessage
    {
        public string Channel { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// The first word of Params is the channel. The rest has its first character dropped,
        /// expected to be the ':' that marks the trailing parameter, and any trailing CRLF is
        /// removed. With a single word, Message stays null.
        /// </summary>
        public override void Init()
        {
            var split = Params.Split(' ');
            Channel = split[0];
            if (split.Length > 1)
            {
                Message = string.Join(" ", split.Skip(1)).Substring(1);
                if (Message.EndsWith("\r\n")) Message = Message.Substring(0, Message.Length - 2);
            }
        }
    }

    class IRCUserNotice : IRCPrivMessage
    {
    }
}
