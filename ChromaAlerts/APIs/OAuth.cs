/*
 * Runs an OAuth authorization-code login and makes authenticated-style GET requests with the
 * result. Login registers the redirect URL with the shared WebServer and opens the browser at the
 * authorization page with a fresh random state. ValidateResponse then handles the redirect: it
 * checks that state, exchanges the code through GetToken, stores Token and hands back deferred
 * work that raises ReceivedToken and unregisters the endpoint. Init instead trades a saved refresh
 * token for a new one. GetResource sends GET requests relative to BaseUrl and lets PrepareRequest
 * subscribers adjust each request first. Login must run before a redirect can validate, because it
 * sets stateGuid.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace ChromaAlerts.APIs
{
    /// <summary>
    /// Holds the token endpoint's JSON reply. Scope has no JsonProperty, so it binds by its own
    /// name.
    /// </summary>
    public class OAuthToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        public List<string> Scope { get; set; }

        public OAuthToken() { }

        /// <summary>
        /// A null or empty string leaves every property null. Otherwise the JSON values overwrite
        /// the defaults.
        /// </summary>
        public OAuthToken(string json)
        {
            if (!string.IsNullOrEmpty(json))
                JsonConvert.PopulateObject(json, this);
        }

    }

    public class OAuth
    {
        public OAuthConnection Connection { get; set; }
        public OAuthToken Token { get; set; }

        public event EventHandler<OAuthToken> ReceivedToken;
        public event EventHandler<HttpRequestMessage> PrepareRequest;
        

        private ManualResetEvent ReceivedTokenEvent = new ManualResetEvent(false);
        /// <summary>
        /// Holds the state sent by the most recent Login. A redirect is accepted only if its state
        /// parses to this value.
        /// </summary>
        private Guid stateGuid;

        /// <summary>
        /// Each Uri constructor throws on a malformed or relative URL. The scopes are stored as
        /// given and are joined with spaces in Login.
        /// </summary>
        public OAuth(string baseurl, string authurl, string tokenurl, string clientid, string clientsecret, string redirectUri, string[] scopes)
        {
            Connection = new OAuthConnection();
            Connection.BaseUrl = new Uri(baseurl);
            Connection.AuthorizationUrl = new Uri(authurl);
            Connection.TokenUrl = new Uri(tokenurl);
            Connection.ClientID = clientid;
            Connection.ClientSecret = clientsecret;
            Connection.RedirectUrl = new Uri(redirectUri);
            Connection.Scopes = scopes;
        }

        public OAuth(OAuthConnection connection)
        {
            Connection = connection;
        }

        /// <summary>
        /// The endpoint is registered before the browser opens, so the redirect cannot arrive
        /// before a handler exists. AddEndpoint ignores a URL that is already registered, so on a
        /// repeat call the first handler stays. Each call does replace stateGuid, so only the
        /// latest browser attempt validates.
        /// </summary>
        public async Task Login()
        {
            WebServer.Instance.AddEndpoint(Connection.RedirectUrl.AbsoluteUri, ValidateResponse);

            stateGuid = Guid.NewGuid();
            // The relative reference "?…" replaces only the query of the authorization URL. Scopes
            // {"a","b"} become "scope=a b", and the Uri escapes the space as %20.
            Process.Start(new Uri(Connection.AuthorizationUrl, string.Format("?client_id={0}&redirect_uri={1}&response_type=code&scope={2}&state={3}", Connection.ClientID, Connection.RedirectUrl, string.Join(" ", Connection.Scopes), stateGuid)).ToString());

            // Login completes as soon as the browser is launched. The token arrives later, through
            // ReceivedToken.
            await Task.FromResult(0);
        }

        /// <summary>
        /// The outer task finishes once the page is written. The inner task is left unstarted and
        /// WebServer starts it after closing the response, so ReceivedToken fires after the browser
        /// has its page. When validation fails the inner task is null and the page reads "Error.".
        /// </summary>
        public async Task<Task> ValidateResponse(HttpListenerContext ctx)
        {
            string code = ctx.Request.QueryString.Get("code");
            Guid stateg;
            bool success = Guid.TryParse(ctx.Request.QueryString.Get("state"), out stateg);

            byte[] buf = Encoding.UTF8.GetBytes("Error.");
            Task retTask = null;
            if (!String.IsNullOrEmpty(code) & success && stateg == stateGuid)
            {
                var tok = await GetToken(code, false);
                if (tok != null)
                {
                    // A reply without an access token counts as failure and also clears any Token
                    // held before.
                    Token = !String.IsNullOrEmpty(tok.AccessToken) ? tok : null;

                    if (Token != null)
                    {
                        buf = Encoding.UTF8.GetBytes("<!DOCTYPE><html><head><title>Success</title></head><body><b>Authenticated.</b> <br/>You can close this window now.</body></html>");

                        retTask = new Task(async () =>
                        {
                            ReceivedToken?.Invoke(this, Token);
                            await Task.Delay(1000);
                            // After this, requests to the redirect URL are no longer routed to
                            // this handler.
                            WebServer.Instance.RemoveEndpoint(Connection.RedirectUrl.AbsoluteUri);
                        });
                    }
                }
            }

            // The content length is set before the body is written. Closing the output stream is
            // left to WebServer.
            ctx.Response.ContentLength64 = buf.Length;
            ctx.Response.ContentType = "text/html";
            ctx.Response.OutputStream.Write(buf, 0, buf.Length);

            return retTask;
        }

        /// <summary>
        /// Posts a form-encoded request to TokenUrl. The code argument carries either an
        /// authorization code or a refresh token: with isRefreshToken true it is sent as
        /// refresh_token=code with grant_type=refresh_token. Network errors, error statuses and
        /// unreadable JSON all return null.
        /// </summary>
        public async Task<OAuthToken> GetToken(string code, bool isRefreshToken)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    var collection = new NameValueCollection();

                    if (!isRefreshToken)
                        collection["grant_type"] = "authorization_code";
                    else
                        collection["grant_type"] = "refresh_token";

                    collection["client_id"] = Connection.ClientID;
                    collection["client_secret"] = Connection.ClientSecret;
                    // redirect_uri is sent for both grant types.
                    collection["redirect_uri"] = Connection.RedirectUrl.ToString();

                    if (!isRefreshToken)
                        collection["code"] = code;
                    else
                        collection["refresh_token"] = code;

                    var result = await wc.UploadValuesTaskAsync(Connection.TokenUrl, collection);
                    return JsonConvert.DeserializeObject<OAuthToken>(Encoding.UTF8.GetString(result));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<string> GetResource(string resource, Dictionary<string, string> param = null)
        {
            try
            {
                var requestPath = new Uri(Connection.BaseUrl, resource);
                using (var client = new HttpClient())
                {
                    var request = new HttpRequestMessage() { RequestUri = requestPath, Method = HttpMethod.Get };
                    // The parameters live in request.Properties, so PrepareRequest handlers can
                    // read or add to them before they are merged into the query.
                    request.Properties["Parameter"] = param ?? new Dictionary<string, string>();
                    // Handlers run synchronously on this thread, before the URI is rebuilt, and
                    // may change headers, the URI or the parameters.
                    PrepareRequest?.Invoke(this, request);
                    {
                        UriBuilder builder = new UriBuilder(request.RequestUri);
                        NameValueCollection query = HttpUtility.ParseQueryString(builder.Query);
						// Parameters overwrite query keys of the same name: "?a=1" with {a:2, b:3}
						// becomes "a=2&b=3". ToString URL-encodes the values.
						foreach (var parameter in (Dictionary<string, string>)request.Properties["Parameter"]) 
                            query[parameter.Key] = parameter.Value;
                        
                        builder.Query = query.ToString();
                        request.RequestUri = builder.Uri;
                    }

                    // SendAsync does not throw on error status codes, so an error body is returned
                    // as text like any other.
                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        using (HttpContent content = response.Content)
                        {
                            return await content.ReadAsStringAsync();
                        }
                    }
                    
                }
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                if (response != null)
                {
                    if (response.StatusCode == (HttpStatusCode)422)
                    {
                        return null;
                    }

                    using (var data = e.Response.GetResponseStream())
                    using (var reader = new StreamReader(data))
                    {
                        return null;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                // Every failure path of this method ends in null.
                return null;
            }
        }

        public string GetFakeResource(string resource, Dictionary<string, string> strings)
        {
            // Whole seconds since the Unix epoch, added as the c value so that each request URL
            // differs.
            int unixTimestamp = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            try
            {
                using (var wc = new WebClient())
                {
                    Uri uri = new Uri("http://reports.example/sub.test.json?c="+ unixTimestamp);
                    return wc.DownloadString(uri);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A null token clears Token. Only the refresh token is used; a saved access token is not
        /// reused. On success ReceivedToken fires just as after an interactive login. On failure
        /// Token is left as it was.
        /// </summary>
        public async Task<bool> Init(OAuthToken token)
        {
            if (token == null)
            {
                Token = null;
                return false;
            }
            if (!String.IsNullOrEmpty(token.RefreshToken))
            {
                var t = await GetToken(token.RefreshToken, true);
                if (t != null && !String.IsNullOrEmpty(t.AccessToken))
                {
                    Token = t;
                    ReceivedToken?.Invoke(this, Token);
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Settings used by OAuth. BaseUrl is read only by GetResource; the other values are used for
    /// the login and token exchange.
    /// </summary>
    public class OAuthConnection
    {
        public Uri AuthorizationUrl { get; set; }
        public Uri TokenUrl { get; set; }
        public Uri BaseUrl { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public Uri RedirectUrl { get; set; }
        public string[] Scopes { get; set; }
    }
}
