// Stand-in for the sign-in service's client (AuthServer.Proxy): hands out a bearer token of its own making,
// and a new one on refresh. It signs nobody in.
using System;
using System.Threading.Tasks;

namespace AuthServer.Proxy
{
    public class Token
    {
        public string TokenType { get; } = "Bearer";

        public string _AccessToken { get; } = Guid.NewGuid().ToString("N");
    }

    public class AuthServerProxy
    {
        public static AuthServerProxy Instance { get; } = new AuthServerProxy();

        public Token Token { get; private set; } = new Token();

        public Task RefreshAccessToken()
        {
            Token = new Token();
            return Task.CompletedTask;
        }
    }
}
