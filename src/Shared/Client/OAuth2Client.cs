/*
 * Builds OAuth2 token requests for the password and refresh-token grants and posts them
 * form-encoded to the given token address, using a new HttpClient for each request. The client ID
 * goes either as a client_id form field or in a Basic header, depending on the chosen style. Each
 * outcome, including a transport failure, comes back as a TokenResponse rather than an exception.
 * TokenResponse parses the body as JSON and decides whether the exchange counts as an HTTP error.
 * The bearer extension and VersionTracking support the callers of the token requests.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Conference.Client
{
    /// <summary>
    /// OAuth2 token requests (resource owner password and refresh token grants) to a token
    /// endpoint.
    /// </summary>
    public class OAuth2Client
    {
        public enum ClientAuthenticationStyle { BasicAuthentication, PostValues }

        readonly Uri address;
        readonly string clientId;
        readonly ClientAuthenticationStyle clientAuthenticationStyle;

        public OAuth2Client(Uri address, string clientId, ClientAuthenticationStyle clientAuthenticationStyle = ClientAuthenticationStyle.BasicAuthentication)
        {
            this.address = address;
            this.clientId = clientId;
            this.clientAuthenticationStyle = clientAuthenticationStyle;
        }

        public Task<TokenResponse> RequestResourceOwnerPasswordAsync(string userName, string password)
        {
            return RequestAsync(new Dictionary<string, string> { { "grant_type", "password" }, { "username", userName }, { "password", password } });
        }

        public Task<TokenResponse> RequestRefreshTokenAsync(string refreshToken)
        {
            return RequestAsync(new Dictionary<string, string> { { "grant_type", "refresh_token" }, { "refresh_token", refreshToken } });
        }

        async Task<TokenResponse> RequestAsync(Dictionary<string, string> form)
        {
            using (var client = new HttpClient())
            {
                if (clientAuthenticationStyle == ClientAuthenticationStyle.PostValues)
                    form["client_id"] = clientId;
                else
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Uri.EscapeDataString(clientId) + ":")));

                try
                {
                    var response = await client.PostAsync(address, new FormUrlEncodedContent(form));
                    return new TokenResponse((int)response.StatusCode, await response.Content.ReadAsStringAsync());
                }
                catch (HttpRequestException)
                {
                    // A failure to reach the endpoint becomes status 0 with no body, which
                    // TokenResponse always marks as an HTTP error.
                    return new TokenResponse(0, null);
                }
            }
        }
    }

    /// <summary>
    /// A token endpoint's answer. A refusal in OAuth2 form (400 with an error) is a protocol error,
    /// not an HTTP error, so its AccessToken is just empty.
    /// </summary>
    public class TokenResponse
    {
        readonly JObject json;

        public TokenResponse(int statusCode, string body)
        {
            try
            {
                // A body that is not a JSON object leaves json null, so Error, AccessToken and
                // RefreshToken all read null.
                json = body == null ? null : JObject.Parse(body);
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }
            // Error reads json, so this must run after the parse. For example, status 200 gives
            // false; 400 with {"error":"invalid_grant"} gives false; 400 with HTML or status 0
            // gives true.
            IsHttpError = !(statusCode >= 200 && statusCode < 300 || statusCode == 400 && Error != null);
        }

        public bool IsHttpError { get; }

        public string Error => (string)json?["error"];

        public string AccessToken => (string)json?["access_token"];

        public string RefreshToken => (string)json?["refresh_token"];
    }

    public static class HttpClientExtensions
    {
        public static void SetBearerToken(this HttpClient client, string token)
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
    }

    /// <summary>
    /// Where the conference server is: the host of ApiClient.ApiUrl.
    /// </summary>
    public static class VersionTracking
    {
        /// <summary>
        /// Host gives only the host name of the API address, without the scheme, port or path.
        /// </summary>
        public static string ServerUrl => new Uri(Shared.Helpers.ApiClient.ApiUrl).Host;
    }
}
