/*
 * Gets OAuth bearer tokens from an identity server's token endpoint and adds them to RestSharp
 * requests. Tokens live in a static dictionary keyed by client id plus scopes, so instances with
 * the same pair share one token. The token is fetched on first use and fetched again under a lock
 * once its expiry time passes.
 */
using IdentityModel.Client;
using RestSharp;
using System;
using System.Collections.Concurrent;

namespace DMTransferClient.Helpers
{
    public class ClientCredentialsAuthenticator
    {
        static readonly ConcurrentDictionary<string, TokenCache> _cache = new ConcurrentDictionary<string, TokenCache>();

        private readonly string _scopes;
        private readonly TokenClient _client;

        public ClientCredentialsAuthenticator(string identityserver, string clientId, string clientSecret, string scopes)
        {
            // The check is a substring match on the whole scopes string; a null scopes value
            // throws NullReferenceException here.
            if (scopes.Contains("offline_access"))
            {
                throw new ArgumentException("Does not support offline_access");
            }

            _scopes = scopes;
            // Uri.ToString adds a trailing slash to a bare host, so trimming it keeps a single
            // slash before connect/token. PostValues sends the client id and secret in the form
            // body.
            _client = new TokenClient(new Uri(identityserver).ToString().TrimEnd('/') + "/connect/token")
            {
                AuthenticationStyle = AuthenticationStyle.PostValues,
                ClientId = clientId,
                ClientSecret = clientSecret
            };
        }
        public void Authenticate(IRestClient client, IRestRequest request)
        {
            request.AddHeader("Authorization", "Bearer " + GetToken());
        }

        public string GetToken()
        {
            var key = _client.ClientId + _scopes;
            var cachedToken = _cache.GetOrAdd(key, (k) =>
            {
                var tokenResponse = _client.RequestResourceOwnerPasswordAsync("<service-username>", "<service-password>", _scopes).Result;
                // A failed request throws before anything is stored, so the next call tries again.
                if (!string.IsNullOrWhiteSpace(tokenResponse.Error))
                {
                    throw new Exception(tokenResponse.Error);
                }
                return new TokenCache()
                {
                    AccessToken = tokenResponse.AccessToken,
                    Expiry = DateTime.Now.AddSeconds(tokenResponse.ExpiresIn)
                };
            });

            // If a token with ExpiresIn 3600 is fetched at 10:00, calls until 11:00 return the
            // cached token and the first call after 11:00 refreshes it. No margin is subtracted.
            if (cachedToken.Expiry < DateTime.Now)
            {
                lock (_cache)
                {
                    if (cachedToken.Expiry < DateTime.Now)
                    {
                        var tokenResponse = _client.RequestResourceOwnerPasswordAsync("<service-username>", "<service-password>", _scopes).Result;
                        if (!string.IsNullOrWhiteSpace(tokenResponse.Error))
                        {
                            throw new Exception(tokenResponse.Error);
                        }
                        _cache[key] = cachedToken = new TokenCache()
                        {
                            AccessToken = tokenResponse.AccessToken,
                            Expiry = DateTime.Now.AddSeconds(tokenResponse.ExpiresIn)
                        };
                    }
                }
            }
            
            return cachedToken.AccessToken;
        }
    }

    internal class TokenCache
    {
        public string AccessToken { get; set; }
        public DateTime Expiry { get; set; }
    }
}
