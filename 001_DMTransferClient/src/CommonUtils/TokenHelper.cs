using DMTransferClient.Helpers;

namespace CommonUtils
{
    /// <summary>
    /// Server tokens for the web service, from the identity server through
    /// ClientCredentialsAuthenticator, which caches each token until it expires.
    /// </summary>
    public static class TokenHelper
    {
        private const string IdentityServerUrl = "https://identityserver.example/identity";
        private const string ClientId = "<client-id>";
        private const string ClientSecret = "<client-secret>";

        /// <summary>
        /// Returns the bearer token for the audience, which is asked for as the scope; throws when the
        /// identity server refuses.
        /// </summary>
        public static string GetServerAuthHeader(string audience)
        {
            return new ClientCredentialsAuthenticator(IdentityServerUrl, ClientId, ClientSecret, audience).GetToken();
        }
    }
}
