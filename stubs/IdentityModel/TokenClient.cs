// Stand-in for the TokenClient of IdentityModel 3.x, which no registry serves (4.x changed this API):
// an OAuth 2.0 resource owner password request (RFC 6749, 4.3) to a token endpoint.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace IdentityModel.Client
{
    /// <summary>How the client authenticates at the token endpoint.</summary>
    public enum AuthenticationStyle
    {
        /// <summary>client_id and client_secret are sent in the form body.</summary>
        PostValues
    }

    public class TokenClient
    {
        private static readonly HttpClient _http = new HttpClient();

        public TokenClient(string address)
        {
            Address = address;
        }

        public string Address { get; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public AuthenticationStyle AuthenticationStyle { get; set; }

        /// <summary>
        /// Asks for a token with the user's name and password. An answer the endpoint refuses, or
        /// one that is not a token, comes back with Error set rather than as an exception.
        /// </summary>
        public async Task<TokenResponse> RequestResourceOwnerPasswordAsync(string userName, string password, string scope = null)
        {
            var fields = new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", userName },
                { "password", password }
            };
            if (!string.IsNullOrEmpty(scope))
                fields.Add("scope", scope);
            if (AuthenticationStyle == AuthenticationStyle.PostValues)
            {
                fields.Add("client_id", ClientId);
                fields.Add("client_secret", ClientSecret);
            }

            try
            {
                using (var response = await _http.PostAsync(Address, new FormUrlEncodedContent(fields)).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return TokenResponse.Parse(response, body);
                }
            }
            catch (Exception ex)
            {
                return new TokenResponse { Error = ex.Message };
            }
        }
    }

    public class TokenResponse
    {
        public string AccessToken { get; set; }
        public int ExpiresIn { get; set; }
        public string Error { get; set; }

        internal static TokenResponse Parse(HttpResponseMessage response, string body)
        {
            JObject json;
            try
            {
                json = JObject.Parse(body);
            }
            catch (Exception)
            {
                return new TokenResponse { Error = response.IsSuccessStatusCode ? "The token endpoint did not answer JSON" : response.ReasonPhrase };
            }

            var result = new TokenResponse
            {
                AccessToken = (string)json["access_token"],
                ExpiresIn = (int?)json["expires_in"] ?? 0,
                Error = (string)json["error"]
            };
            if (result.Error == null && (!response.IsSuccessStatusCode || result.AccessToken == null))
                result.Error = response.IsSuccessStatusCode ? "No access_token in the answer" : response.ReasonPhrase;
            return result;
        }
    }
}
