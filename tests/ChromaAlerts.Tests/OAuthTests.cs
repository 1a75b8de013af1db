using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using ChromaAlerts.APIs;
using Xunit;

namespace ChromaAlerts.Tests
{
    /// <summary>
    /// OAuth against endpoints that the program's own WebServer serves on 127.0.0.1, as it serves
    /// the login callback.
    /// </summary>
    public class OAuthTests
    {
        private static string Serve(string path, Action<HttpListenerContext> handle)
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so that
            // WebServer can listen there.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/" + path + "/";
            free.Stop();
            WebServer.Instance.AddEndpoint(prefix, ctx =>
            {
                handle(ctx);
                // The handler has already replied; a finished task holding null fills the
                // endpoint's Task of Task return.
                return Task.FromResult<Task>(null);
            });
            return prefix;
        }

        private static void Reply(HttpListenerContext ctx, string text)
        {
            var buffer = Encoding.UTF8.GetBytes(text);
            ctx.Response.OutputStream.Write(buffer, 0, buffer.Length);
        }

        private static OAuth NewOAuth(string baseUrl, string tokenUrl, string redirectUrl)
        {
            // "secret" must match the client_secret that TokenEndpoint checks.
            return new OAuth(baseUrl, "http://127.0.0.1/authorize", tokenUrl, "client", "secret", redirectUrl, new[] { "scope" });
        }

        private static string TokenEndpoint()
        {
            return Serve("token", ctx =>
            {
                var form = HttpUtility.ParseQueryString(new StreamReader(ctx.Request.InputStream).ReadToEnd());
                // Only the stored refresh token sent with the client secret earns a token.
                // Anything else gets 400, which is what the failure path needs.
                if (form["grant_type"] == "refresh_token" && form["refresh_token"] == "stored-refresh" && form["client_secret"] == "secret")
                    Reply(ctx, "{\"access_token\":\"new-access\",\"refresh_token\":\"new-refresh\"}");
                else
                    ctx.Response.StatusCode = 400;
            });
        }

        [Fact]
        public async Task InitTradesTheStoredRefreshTokenForANewToken()
        {
            var oauth = NewOAuth("http://127.0.0.1/", TokenEndpoint(), "http://127.0.0.1/callback/");
            OAuthToken received = null;
            oauth.ReceivedToken += (sender, token) => received = token;

            // Init exchanges the stored refresh token, so the old access token is replaced.
            Assert.True(await oauth.Init(new OAuthToken("{\"access_token\":\"old\",\"refresh_token\":\"stored-refresh\"}")));

            Assert.Equal(("new-access", "new-refresh"), (oauth.Token.AccessToken, oauth.Token.RefreshToken));
            Assert.Same(oauth.Token, received);
        }

        [Fact]
        public async Task InitFailsWhenTheExchangeIsRefusedOrNoTokenIsStored()
        {
            var oauth = NewOAuth("http://127.0.0.1/", TokenEndpoint(), "http://127.0.0.1/callback/");
            // Any token raised here fails the test.
            oauth.ReceivedToken += (sender, token) => Assert.Fail("no token was received");

            // The first token is refused with 400. The second, empty one holds no refresh token to
            // send.
            Assert.False(await oauth.Init(new OAuthToken("{\"refresh_token\":\"revoked\"}")));
            Assert.False(await oauth.Init(new OAuthToken("")));
            Assert.Null(oauth.Token);
        }

        [Fact]
        public async Task CallbackWithAWrongStateGetsTheErrorPage()
        {
            // This endpoint only fixes a free port. The callback URL reuses that port with the
            // path "callback".
            var callback = Serve("unused", ctx => { });
            var oauth = NewOAuth("http://127.0.0.1/", "http://127.0.0.1/token", callback.Replace("unused", "callback"));
            // OAuth's own ValidateResponse answers the redirect.
            WebServer.Instance.AddEndpoint(oauth.Connection.RedirectUrl.AbsoluteUri, oauth.ValidateResponse);

            using (var client = new HttpClient())
            {
                // A fresh Guid as state cannot match any state this OAuth issued.
                var page = await client.GetStringAsync(oauth.Connection.RedirectUrl + "?code=abc&state=" + Guid.NewGuid());
                Assert.Equal("Error.", page);
            }
            Assert.Null(oauth.Token);
        }

        [Fact]
        public async Task GetResourceSendsThePreparedParametersInTheQuery()
        {
            var api = Serve("api", ctx => Reply(ctx, ctx.Request.Url.Query));
            var oauth = NewOAuth(api, "http://127.0.0.1/token", "http://127.0.0.1/callback/");
            // Handlers add query parameters through the request's "Parameter" dictionary. The
            // space in the value checks that it is encoded.
            oauth.PrepareRequest += (sender, request) => ((Dictionary<string, string>)request.Properties["Parameter"]).Add("access_token", "secret token");

            // The dictionary's page=2 overrides page=1 from the path, while login from the path is
            // kept.
            var query = HttpUtility.ParseQueryString(await oauth.GetResource("users?login=ann&page=1", new Dictionary<string, string> { { "page", "2" } }));

            Assert.Equal(("ann", "2", "secret token"), (query["login"], query["page"], query["access_token"]));
        }
    }
}
