using Xamarin.Auth;

namespace Lanrinex.Services
{
    /// <summary>
    /// The authenticator of the sign-in in progress, kept for the platform page that receives the
    /// redirect.
    /// </summary>
    public static class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator { get; set; }
    }
}
