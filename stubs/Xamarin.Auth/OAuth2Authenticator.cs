// Stand-in for the Xamarin.Auth package (not served here): a plain sign-in stand-in; sign-in completes as cancelled unless a test hands it NextIdToken.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public class OAuth2Authenticator
    {
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, Func<IDictionary<string, string>, Task<string>> getUsernameAsync, bool isUsingNativeUI)
        {
        }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        /// <summary>
        /// Raised when the sign-in flow fails; this stand-in has no web flow that can fail.
        /// </summary>
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        internal void OnCompleted(Account account)
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; }

        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
    }

    public class Account
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>
        /// The id token the next sign-in returns; null means the user cancels. Used once.
        /// </summary>
        public static string NextIdToken { get; set; }

        public void Login(OAuth2Authenticator authenticator)
        {
            var idToken = NextIdToken;
            NextIdToken = null;
            authenticator.OnCompleted(idToken == null ? null : new Account { Properties = { ["id_token"] = idToken } });
        }
    }
}
