/*
 * Connects the app to StreamLabs alerts. OAuth supplies an access token, ConnectToSocket trades it
 * for a socket token and opens a Socket.IO websocket, and Socket_MessageReceived turns incoming
 * frames into Follow, Subscribe, Donation, Host and Bit events. Init or Start begins the flow;
 * without authentication Start opens the browser login, and Oauth_ReceivedToken calls Start again
 * once a token arrives. The handshake frame sets up a ping timer and isInit, which keeps Start
 * from connecting twice. Most failures and every unexpected close arm ReconnectTimer for one retry
 * after 5 seconds, and Stop clears isRunning so no pending retry reconnects.
 */
using ChromaAlerts.APIs.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ChromaAlerts.APIs.Services.StreamLabs
{
    public class StreamLabs : IStreamEventApi
    {
        OAuth oauth;
        WebSocket4Net.WebSocket socket;
        /// <summary>
        /// Sends keep-alive pings at the interval the handshake gives. It is null until a handshake
        /// is parsed, and again after a close or Stop.
        /// </summary>
        Timer updateTimer;
        Timer ReconnectTimer;

        WebSocket4Net.WebSocket pubsub = new WebSocket4Net.WebSocket("wss://pubsub-edge.twitch.tv");

        /// <summary>
        /// Builds the OAuth configuration and wires its token and request hooks. The service stays
        /// Disabled until Init or Start runs.
        /// </summary>
        public StreamLabs()
        {
            State = ServiceState.Disabled;
            var config = new OAuthConnection();

            config.AuthorizationUrl = new Uri("https://streamlabs.com/api/v1.0/authorize");
            config.TokenUrl = new Uri("https://www.twitchalerts.com/api/v1.0/token");
            config.BaseUrl = new Uri("https://www.twitchalerts.com/api/v1.0/");

            config.ClientID = "<STREAMLABS_CLIENT_ID>";
            config.ClientSecret = "<STREAMLABS_CLIENT_SECRET>";
            // The redirect points at a loopback address, so the browser login returns to this
            // machine.
            config.RedirectUrl = new Uri("http://127.0.0.1:24151/streamlabs/");
            // This scope matches the legacy/token resource that ConnectToSocket fetches.
            config.Scopes = new string[] { "legacy.token" };

            oauth = new OAuth(config);

            oauth.ReceivedToken += Oauth_ReceivedToken;
            oauth.PrepareRequest += Oauth_PrepareRequest;
            // Timeout.Infinite keeps this timer idle until Change arms it, and every Change passes
            // it as the period, so each retry fires once.
            ReconnectTimer = new Timer(Reconnect, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Callback of ReconnectTimer. It calls ConnectToSocket without awaiting it, so the outcome
        /// is handled only inside ConnectToSocket, which may arm the timer again.
        /// </summary>
        private void Reconnect(object state)
        {
            // Stop clears isRunning, so a pending retry after it does nothing. A retry armed before
            // a socket stands, or after ConnectToSocket dropped the old one, finds none and goes on.
            if(isRunning && (socket == null || socket.State == WebSocket4Net.WebSocketState.Closed))
            {
                Log?.Invoke(this, "Reconnecting to StreamLabs.");
                ConnectToSocket();
            }
        }

        public event EventHandler<string> Log;
        public event EventHandler<IRCPrivMessage> ChatMessage;
        public event EventHandler<ServiceState> StateChanged;
        public event EventHandler<OAuthToken> StoreToken;

        public bool isAuthenticated { get; set; }
        private ServiceState state;
        /// <summary>
        /// Every assignment raises StateChanged, even when the value is unchanged.
        /// </summary>
        public ServiceState State { get { return state; } set { state = value; StateChanged?.Invoke(this, value); } }

        /// <summary>
        /// Set by Start and cleared by Stop. Reconnect and Oauth_ReceivedToken act only while it is
        /// true.
        /// </summary>
        public bool isRunning { get; set; }
        /// <summary>
        /// True once a handshake has set up pinging. Start returns at once while it is set, and
        /// only Stop clears it.
        /// </summary>
        public bool isInit { get; set; }

        public async Task Login()
        {
            State = ServiceState.Unauthenticated;
            await oauth.Login();
        }

        /// <summary>
        /// Without authentication it only starts the login and returns. Because isRunning is
        /// already true, Oauth_ReceivedToken calls Start again when the token arrives.
        /// </summary>
        public async Task Start()
        {
            if (isInit)
                return;

            State = ServiceState.Unauthenticated;
            isRunning = true;
            if (!isAuthenticated)
            {
                Log?.Invoke(this, "Please authenticate in Browser.");
                await Login();
                return;
            }

            Log?.Invoke(this, "Starting StreamLabs...");

            State = ServiceState.Authenticated;

            await ConnectToSocket();
        }

        /// <summary>
        /// Works in three steps: fetch the legacy token over OAuth, trade it over plain HTTP for a
        /// socket token, then open the websocket with that token. A 403 stops here for good; other
        /// failures arm a single retry in 5 seconds.
        /// </summary>
        private async Task ConnectToSocket()
        {
            Log?.Invoke(this, "Connecting to StreamLabs...");
            var socketToken = await oauth.GetResource("legacy/token", null);
            // A null result means the resource call failed, so retry rather than parse.
            if (socketToken == null)
            {
                ReconnectTimer.Change(5000, Timeout.Infinite);
                return;
            }

            // Replaces the raw body with the value of its token field, the legacy token.
            socketToken = ((JObject)JsonConvert.DeserializeObject(socketToken)).GetValue("token").ToString();
            // Handlers are detached before closing, so the old socket's close neither logs a lost
            // connection nor arms a reconnect.
            if (socket != null)
            {
                socket.MessageReceived -= Socket_MessageReceived;
                socket.Closed -= Socket_Closed;
                socket.Opened -= Socket_Opened;
                socket.Close();
                socket = null;
            }

            try
            {

                using (WebClient wc = new WebClient())
                {
                    socketToken = wc.DownloadString($"https://streamlabs.com/service/get-socket-token?token={socketToken}");
                }
            }
            catch (WebException ex)
            {
                // A 403 means the token was refused. Authentication is dropped and no retry is
                // armed, leaving the service Unauthenticated until a new login.
                if ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
                {
                    isAuthenticated = false;
                    State = ServiceState.Unauthenticated;
                    return;
                }
                else
                {
                    ReconnectTimer.Change(5000, Timeout.Infinite);
                    return;
                }
            }
            catch (Exception)
            {
                ReconnectTimer.Change(5000, Timeout.Infinite);
                return;
            }

            // Json.NET matches the response's token field to Token without regard to case.
            var param = JsonConvert.DeserializeObject<TokenResponse>(socketToken);

            // EIO=3 and transport=websocket ask the Socket.IO server for Engine.IO protocol 3
            // directly over a websocket, with no polling phase.
            socket = new WebSocket4Net.WebSocket($"wss://aws-io.streamlabs.com/socket.io/?token={param.Token}&EIO=3&transport=websocket");

            socket.MessageReceived += Socket_MessageReceived;
            socket.Opened += Socket_Opened;
            socket.Closed += Socket_Closed;

            // The library's own pings are off. SendPing, armed by ParseInitMessage at the server's
            // pingInterval, keeps the connection alive instead.
            socket.EnableAutoSendPing = false;

            socket.Open();
        }

        private void Socket_Opened(object sender, EventArgs e)
        {
            Log?.Invoke(this, "StreamLabs connected.");
        }

        /// <summary>
        /// Runs only for a close nobody asked for, since ConnectToSocket and Stop unhook it before
        /// closing on purpose.
        /// </summary>
        private void Socket_Closed(object sender, EventArgs e)
        {
            Log?.Invoke(this, "Connection to StreamLabs lost. Reconnecting in 5 Seconds.");
            // The ping timer holds the closed socket; the next handshake starts a new one.
            updateTimer?.Dispose();
            updateTimer = null;
            ReconnectTimer.Change(5000, Timeout.Infinite);
        }

        /// <summary>
        /// Clearing isRunning makes any pending Reconnect do nothing. The socket's handlers are
        /// removed first, so its close neither logs nor re-arms.
        /// </summary>
        public void Stop()
        {
            isInit = false;
            isRunning = false;
            if (socket != null)
            {
                socket.MessageReceived -= Socket_MessageReceived;
                socket.Closed -= Socket_Closed;
                socket.Opened -= Socket_Opened;
                socket.Close();
                socket = null;
            }

            updateTimer?.Dispose();
            updateTimer = null;

            Log?.Invoke(this, "StreamLabs stopped.");
        }

        /// <summary>
        /// Restores a saved token. On success it marks the service authenticated and starts it; on
        /// failure the service ends Disabled.
        /// </summary>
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
        /// Every request the OAuth class prepares gets the current access token added to the
        /// Parameter dictionary in its Properties.
        /// </summary>
        private void Oauth_PrepareRequest(object sender, HttpRequestMessage wc)
        {
            ((Dictionary<string, string>)wc.Properties["Parameter"]).Add("access_token", ((OAuth)sender).Token.AccessToken);
        }

        /// <summary>
        /// Passes the new token out for storage, then resumes Start only if a start was waiting on
        /// login and no handshake has happened.
        /// </summary>
        private void Oauth_ReceivedToken(object sender, OAuthToken e)
        {
            StoreToken?.Invoke(this, e);

            isAuthenticated = true;

            if (isRunning && !isInit)
            {
                Start();
            }
        }

        public event EventHandler<StreamFollow> Follow;
        public event EventHandler<StreamHost> Host;
        public event EventHandler<StreamBit> Bit;
        public event EventHandler<StreamDonation> Donation;
        public event EventHandler<StreamSubscribe> Subscribe;

        /// <summary>
        /// Sends the Engine.IO ping packet to the socket given as timer state, which is the socket
        /// the timer was created for.
        /// </summary>
        static void SendPing(object state)
        {
            ((WebSocket4Net.WebSocket)state).Send("2");
        }

        /// <summary>
        /// msg is the JSON array after the 42 prefix. Each entry, or the first element of a nested
        /// array, counts only if it is an object whose type is one of the five listed. Its message
        /// may be one object or an array of them, and each raises one event. For example,
        /// ["event",{"type":"follow","message":[{"name":"a"},{"name":"b"}]}] raises Follow twice,
        /// and the leading string is skipped.
        /// </summary>
        protected internal void ParseMessage(string msg)
        {
            JArray array = (JArray)JsonConvert.DeserializeObject(msg);

            foreach (var t in array)
            {
                var value = t;

                if (value.Type == JTokenType.Array) //This wasn't expected by me, but sometimes we're getting array objects. We want those entries!
                {
                    value = value[0];
                }

                // Types outside this list, and entries with no type, are ignored.
                var types = new List<string>() { "follow", "subscription", "donation", "host", "bits" };

                if (value.Type == JTokenType.Object && types.Contains(value.Value<string>("type")))
                {
                    var msgType = value.Value<string>("type");
                    var jvalue = value["message"];

                    if (jvalue.Type != JTokenType.Array) //Note: StreamLabs seems to be sending messages sometimes as Arrays, sometimes as single Objects... Wtf?
                    {
                        // Wraps a single object so the loop below treats both shapes alike.
                        jvalue = new JArray(value["message"]);
                    }

                    foreach (var v in (JArray)jvalue)
                    {
                        switch (msgType)
                        {
                            case "follow":
                                // The name fills both name fields, and Time is the UTC receive
                                // time.
                                Follow?.Invoke(this, new StreamFollow(v["name"].ToString(), v["name"].ToString(), DateTime.UtcNow));
                                break;
                            case "subscription":
                                Subscribe?.Invoke(this, new StreamSubscribe(v["name"].ToString(), v["name"].ToString(), DateTime.UtcNow));
                                break;
                            case "donation":
                                // A missing key or a non-numeric amount throws.
                                // Socket_MessageReceived catches it, and the rest of that batch is
                                // dropped.
                                Donation?.Invoke(this, new StreamDonation(v["from"].ToString(), v["from"].ToString(), DateTime.UtcNow, v["amount"].ToObject<int>(), v["message"].ToString()));
                                break;
                            case "host":
                                Host?.Invoke(this, new StreamHost(v["name"].ToString(), v["name"].ToString()));
                                break;
                            case "bits":
                                // Bits read amount and message like donations, but take the name
                                // from name rather than from.
                                Bit?.Invoke(this, new StreamBit(v["name"].ToString(), v["name"].ToString(), DateTime.UtcNow, v["amount"].ToObject<int>(), v["message"].ToString()));
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shape of the get-socket-token response. Only Token is read.
        /// </summary>
        private class TokenResponse
        {
            public string Token { get; set; }
        }

        /// <summary>
        /// {"sid":"2ye_kQGKD0cmR5QwPVqu","upgrades":[],"pingInterval":25000,"pingTimeout":60000}
        /// </summary>
        protected internal void ParseInitMessage(string msg)
        {
            // With no current socket there is nothing to ping, so the handshake is ignored.
            if (socket == null)
                return;

            var json = JsonConvert.DeserializeObject(msg) as JObject;

            // Anything that isn't a JSON object is ignored, leaving pinging and isInit unchanged.
            if (json == null)
                return;

            updateTimer?.Dispose();
            // Both the due time and the period come from pingInterval. For example, 25000 sends
            // the first ping 25 s after the handshake and one every 25 s after that.
            updateTimer = new Timer(SendPing, socket, json.Value<int>("pingInterval"), json.Value<int>("pingInterval"));

            // From here on, Start returns at once until Stop clears this.
            isInit = true;
        }

        /// <summary>
        /// Dispatches by prefix: 0 carries the handshake JSON and 42 an event array. Other frames
        /// are ignored.
        /// </summary>
        private void Socket_MessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            if (e.Message.StartsWith("0"))
            {
                var msg = e.Message.Substring(1);
                try
                {
                    ParseInitMessage(msg);
                }
                catch (Exception ex)
                {
                    // Parse errors go to ExceptionHandler with the raw payload, so one bad frame
                    // doesn't escape the socket's callback.
                    ExceptionHandler.Handle(ex, false, "Failed Parsing message: \n" + msg + "\n\n");
                }
            }
            if (e.Message.StartsWith("42"))
            {
                var msg = e.Message.Substring(2);

                try
                {
                    ParseMessage(msg);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Handle(ex, false, "Failed Parsing message: \n" + msg + "\n\n");
                }
            }
        }
    }
}
