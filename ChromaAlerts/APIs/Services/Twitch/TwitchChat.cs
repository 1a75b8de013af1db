using ChromaAlerts.APIs.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ChromaAlerts.APIs.Services.Twitch
{
    /// <summary>
    /// Chat service: learns the token's user from Twitch's API, then reads the chat of that user's
    /// own channel from Twitch's IRC over WebSocket4Net and raises ChatMessage for each message.
    /// </summary>
    public class TwitchChat : IStreamEventApi
    {
        OAuth oauth;
        WebSocket4Net.WebSocket socket;
        Timer ReconnectTimer;
        string login;

        public TwitchChat()
        {
            State = ServiceState.Disabled;
            var config = new OAuthConnection();

            config.AuthorizationUrl = new Uri("https://id.twitch.tv/oauth2/authorize");
            config.TokenUrl = new Uri("https://id.twitch.tv/oauth2/token");
            config.BaseUrl = new Uri("https://api.twitch.tv/helix/");

            config.ClientID = "<TWITCH_CLIENT_ID>";
            config.ClientSecret = "<TWITCH_CLIENT_SECRET>";
            config.RedirectUrl = new Uri("http://127.0.0.1:24151/twitch/");
            config.Scopes = new string[] { "chat:read" };

            oauth = new OAuth(config);

            oauth.ReceivedToken += Oauth_ReceivedToken;
            oauth.PrepareRequest += Oauth_PrepareRequest;
            // Idle until Change arms it; each retry fires once.
            ReconnectTimer = new Timer(Reconnect, null, Timeout.Infinite, Timeout.Infinite);
        }

        private void Reconnect(object state)
        {
            // Stop clears isRunning, so a pending retry after it does nothing.
            if (isRunning && (socket == null || socket.State == WebSocket4Net.WebSocketState.Closed))
            {
                Log?.Invoke(this, "Reconnecting to Twitch chat.");
                ConnectToSocket();
            }
        }

        public event EventHandler<string> Log;
        public event EventHandler<IRCPrivMessage> ChatMessage;
        public event EventHandler<ServiceState> StateChanged;
        public event EventHandler<OAuthToken> StoreToken;

        // Chat carries no alerts: these stay declared because the interface asks for them.
        public event EventHandler<StreamFollow> Follow;
        public event EventHandler<StreamHost> Host;
        public event EventHandler<StreamBit> Bit;
        public event EventHandler<StreamDonation> Donation;
        public event EventHandler<StreamSubscribe> Subscribe;

        public bool isAuthenticated { get; set; }
        private ServiceState state;
        public ServiceState State { get { return state; } set { state = value; StateChanged?.Invoke(this, value); } }

        public bool isRunning { get; set; }
        public bool isInit { get; set; }

        public async Task Login()
        {
            State = ServiceState.Unauthenticated;
            await oauth.Login();
        }

        public async Task Start()
        {
            // isInit is set once a socket is opened, so Start does nothing while connected.
            if (isInit)
                return;

            State = ServiceState.Unauthenticated;
            isRunning = true;
            if (!isAuthenticated)
            {
                Log?.Invoke(this, "Please authenticate in Browser.");
                // Oauth_ReceivedToken calls Start again once the browser login returns a token.
                await Login();
                return;
            }

            Log?.Invoke(this, "Starting Twitch chat...");

            State = ServiceState.Authenticated;

            await ConnectToSocket();
        }

        private async Task ConnectToSocket()
        {
            Log?.Invoke(this, "Connecting to Twitch chat...");
            // The chat to join is the token user's own channel, named by their login.
            var users = await oauth.GetResource("users");
            login = users == null ? null : (string)JObject.Parse(users).SelectToken("data[0].login");
            if (login == null)
            {
                ReconnectTimer.Change(5000, Timeout.Infinite);
                return;
            }

            CloseSocket();

            socket = new WebSocket4Net.WebSocket("wss://irc-ws.chat.twitch.tv:443");
            socket.MessageReceived += Socket_MessageReceived;
            socket.Opened += Socket_Opened;
            socket.Closed += Socket_Closed;
            socket.Open();

            isInit = true;
        }

        private void Socket_Opened(object sender, EventArgs e)
        {
            // Tags give each line its metadata, commands brings USERNOTICE.
            socket.Send("CAP REQ :twitch.tv/tags twitch.tv/commands");
            socket.Send("PASS oauth:" + oauth.Token.AccessToken);
            socket.Send("NICK " + login);
            socket.Send("JOIN #" + login);
            Log?.Invoke(this, "Twitch chat connected to #" + login + ".");
        }

        private void Socket_Closed(object sender, EventArgs e)
        {
            Log?.Invoke(this, "Connection to Twitch chat lost. Reconnecting in 5 Seconds.");
            ReconnectTimer.Change(5000, Timeout.Infinite);
        }

        /// <summary>
        /// Handlers come off before Close, so closing does not run Socket_Closed and queue a
        /// reconnect.
        /// </summary>
        private void CloseSocket()
        {
            if (socket != null)
            {
                socket.MessageReceived -= Socket_MessageReceived;
                socket.Closed -= Socket_Closed;
                socket.Opened -= Socket_Opened;
                socket.Close();
                socket = null;
            }
        }

        public void Stop()
        {
            isInit = false;
            isRunning = false;
            CloseSocket();

            Log?.Invoke(this, "Twitch chat stopped.");
        }

        public async Task Init(OAuthToken token)
        {
            State = ServiceState.Unauthenticated;
            if (await oauth.Init(token))
            {
                isAuthenticated = true;
                await Start();
            }
            else
            {
                isAuthenticated = false;
                State = ServiceState.Disabled;
            }
        }

        /// <summary>
        /// Twitch's API takes the token as a bearer token, beside the client id it was issued to.
        /// </summary>
        private void Oauth_PrepareRequest(object sender, HttpRequestMessage request)
        {
            var _oauth = (OAuth)sender;
            request.Headers.Add("Authorization", "Bearer " + _oauth.Token.AccessToken);
            request.Headers.Add("Client-Id", _oauth.Connection.ClientID);
        }

        private void Oauth_ReceivedToken(object sender, OAuthToken e)
        {
            StoreToken?.Invoke(this, e);

            isAuthenticated = true;

            if (isRunning && !isInit)
            {
                Start();
            }
        }

        /// <summary>
        /// One frame can hold several lines. PING is answered with PONG, empty lines are skipped,
        /// and every PRIVMSG or USERNOTICE raises ChatMessage.
        /// </summary>
        protected internal void ParseMessage(string frame)
        {
            foreach (var line in frame.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("PING"))
                {
                    socket?.Send("PONG" + line.Substring(4));
                    continue;
                }

                if (IRCMessage.Parse(line) is IRCPrivMessage message)
                {
                    ChatMessage?.Invoke(this, message);
                }
            }
        }

        private void Socket_MessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            try
            {
                ParseMessage(e.Message);
            }
            catch (Exception ex)
            {
                // One bad frame is reported and does not stop later ones.
                ExceptionHandler.Handle(ex, false, "Failed Parsing message: \n" + e.Message + "\n\n");
            }
        }
    }
}
