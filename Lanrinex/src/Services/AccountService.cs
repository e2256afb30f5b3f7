/*
 * Signs a user in to the Lanrinex API, either with a username and password or through Google
 * OAuth2 sign-in, and then loads the user's profile. Both sign-in paths post a form-encoded
 * password grant to the Token endpoint and store the returned token through LanrinexHelper. They
 * then call GetUserProfileAsync, and they report success only if that profile fetch also succeeds.
 * The Google path first waits for the interactive sign-in and then trades its ID token in the same
 * way. The profile, logout and free-subscription calls share the current user, company and cached
 * values held by LanrinexHelper and Application.Current.Properties.
 */
using Newtonsoft.Json;using Newtonsoft.Json.Linq;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Plugin.Multilingual;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Linq;
using System.Collections.Generic;

namespace Lanrinex.Services
{
    public class AccountService : IAccountService
    {
        /// <summary>
        /// Value becomes true only when three things hold: the server accepts the credentials, the
        /// JSON body contains a non-null Token, and the follow-up profile fetch succeeds. When the
        /// server rejects the credentials, this method never assigns Value, and StatusCode comes
        /// from the HTTP reply.
        /// </summary>
        public async Task<LanrinexResponse<bool>> LoginAsync(
            string username, string password)
        {
            // The grant fields are sent as a URL-encoded form body, so FormUrlEncodedContent
            // escapes any special characters in the username or password.
            var form = new List<KeyValuePair<string, string>> { 
                new KeyValuePair<string, string>("grant_type","password"), 
                new KeyValuePair<string, string>("username", username), 
                new KeyValuePair<string, string>("password", password), 
                new KeyValuePair<string, string>("api_key", "YOUR_API_KEY") };

            var result = new LanrinexResponse<bool>();
            // The connectivity check runs first, so an offline device gets ServiceUnavailable and
            // the connection error text from the else branch, and no request is attempted.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                var request = new HttpRequestMessage(
                                HttpMethod.Post, LanrinexConfiguration.API_URL + "Token");

                request.Content = new FormUrlEncodedContent(form);

                HttpClient httpClient = new HttpClient();
                    HttpResponseMessage authResponse = await httpClient.SendAsync(request);

                    // Replaces the empty response with one built from the HTTP reply, so
                    // StatusCode and IsSuccess reflect the server's answer from here on. If an
                    // exception happens later, the catch adds its error to this replacement.
                    result = new LanrinexResponse<bool>(authResponse);
                    if (result.IsSuccess)
                    {
                        var authResult = JsonConvert.DeserializeObject<User>(
                            await authResponse.Content.ReadAsStringAsync());

                        // If the status is a success but the body has no Token, the token is not
                        // stored and no profile is fetched, so Value is left unassigned.
                        if (authResult?.Token != null)
                        {
                            // The token is stored before the profile request below, which is sent
                            // through WebRequestHelper rather than through this method's
                            // HttpClient.
                            LanrinexHelper.SetCurrentUserToken(authResult.Token);

                            // Passing true selects the userprofile_language endpoint. The fetched
                            // user is cached through LanrinexHelper, and whether that fetch
                            // succeeds is the only thing that decides Value.
                            var profile = await new AccountService().GetUserProfileAsync(true);

                            result.Value = profile.IsSuccess;
                        }

                    }
                }
                catch(Exception)
                {
                    // Any exception, such as a network failure or malformed JSON, becomes a
                    // ServerError message. StatusCode keeps whatever value the response last held.
                    result.Messages.Errors.Add(new MessageInfo { Description = AppStrings.ServerError });
                }
            }
            else
            {
                result.StatusCode = HttpStatusCode.ServiceUnavailable;
                result.Messages.Errors.Add(new MessageInfo { Description = AppStrings.InternetConnectionError });
            }

            return result;
        }

        /// <summary>
        ///     Exchanges a verified ID Token from OpenID Connect for a Lanrinex auth token.
        /// </summary>
        /// <param name="idToken">Verified Id Token</param>
        private async Task<LanrinexResponse<bool>> ExchangeGoogleTokenAsync(string idToken)
        {
            // Uses the same password grant and Token endpoint as LoginAsync, but sends the Google
            // id_token in place of the username and password.
            var form = new List<KeyValuePair<string, string>> 
            { 
                new KeyValuePair<string, string>("grant_type","password"), 
                new KeyValuePair<string, string>("api_key", "YOUR_API_KEY"),
                new KeyValuePair<string, string>("id_token", idToken) 
            };

            var result = new LanrinexResponse<bool>();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                var request = new HttpRequestMessage(
                                HttpMethod.Post, LanrinexConfiguration.API_URL + "Token");

                request.Content = new FormUrlEncodedContent(form);

                HttpClient httpClient = new HttpClient();
                    HttpResponseMessage authResponse = await httpClient.SendAsync(request);

                    result = new LanrinexResponse<bool>(authResponse);
                    if (result.IsSuccess)
                    {
                        var authResult = JsonConvert.DeserializeObject<User>(
                            await authResponse.Content.ReadAsStringAsync());

                        if (authResult?.Token != null)
                        {
                            // As in LoginAsync, the token is stored first, and the result of the
                            // profile fetch then becomes Value.
                            LanrinexHelper.SetCurrentUserToken(authResult.Token);

                            var profile = await GetUserProfileAsync(true);

                            result.Value = profile.IsSuccess;
                        }
                    }
                }
                catch(Exception)
                {
                    result.Messages.Errors.Add(new MessageInfo { Description = AppStrings.ServerError });
                }
            }
            else
            {
                result.StatusCode = HttpStatusCode.ServiceUnavailable;
                result.Messages.Errors.Add(new MessageInfo { Description = AppStrings.InternetConnectionError });
            }

            return result;
        }

        /// <summary>
        /// Runs the interactive Google OAuth2 flow and waits for it to finish. The authenticator's
        /// Completed and Error events complete a TaskCompletionSource, and the awaited result
        /// decides the response. Value becomes true only when Google reports the user as
        /// authenticated and the token exchange with the Lanrinex API succeeds. If the user
        /// cancels, the empty response is returned with no error message.
        /// </summary>
        public async Task<LanrinexResponse<bool>> LoginWithGoogleAsync()
        {
            var lanrinexResponse = new LanrinexResponse<bool>();
            // The two null arguments are the client secret and the username callback. The final
            // true selects Xamarin.Auth's native browser UI, so the sign-in page returns to the
            // app through the custom-scheme redirect URI.
            var authenticator = new OAuth2Authenticator(
                "your-google-client-id.apps.googleusercontent.com",
                null,
                "https://www.googleapis.com/auth/userinfo.email",
                new Uri("https://accounts.google.com/o/oauth2/auth"),
                new Uri("com.googleusercontent.apps.your-google-client-id:/oauth2redirect"),
                new Uri("https://www.googleapis.com/oauth2/v4/token"),
                null,
                true);

            // Bridges the event-based authenticator to async/await. Every handler calls
            // TrySetResult, so whichever event fires first decides the result, and any later call
            // is ignored instead of throwing.
            var taskCompletionSource = new TaskCompletionSource<AuthenticatorCompletedEventArgs>();
            authenticator.Completed += async (o, ea) =>
            {
                try
                {
                    if (ea.IsAuthenticated)
                    {
                        // The Google id_token is traded for a Lanrinex token before the task
                        // completes, so the awaiting code sees IsAuthenticated only after the
                        // exchange has finished. A missing id_token key and a failed exchange both
                        // end up in the catch below.
                        var exchangeResponse = await ExchangeGoogleTokenAsync(ea.Account.Properties["id_token"]);
                        if (!exchangeResponse.IsSuccess)
                            throw new Exception();

                        taskCompletionSource.TrySetResult(ea);
                    }
                    else
                    {
                        taskCompletionSource.TrySetResult(ea);
                    }
                }
                catch (Exception)
                {
                    // BadRequest and ServerError are set before completing the task. The args are
                    // built with a null account, so IsAuthenticated is false after the await and
                    // these values are returned unchanged.
                    lanrinexResponse.StatusCode = HttpStatusCode.BadRequest;
                    lanrinexResponse.Value = false;
                    lanrinexResponse.Messages.Errors.Add(new MessageInfo { Description = AppStrings.ServerError });
                    taskCompletionSource.TrySetResult(new AuthenticatorCompletedEventArgs(null));
                }

            };

            // An authenticator error takes the same path as a failed exchange: BadRequest, the
            // ServerError message, and completion with no account.
            authenticator.Error += (o, ea) =>
            {
                lanrinexResponse.StatusCode = HttpStatusCode.BadRequest;
                lanrinexResponse.Value = false;
                lanrinexResponse.Messages.Errors.Add(new MessageInfo { Description = AppStrings.ServerError });
                taskCompletionSource.TrySetResult(new AuthenticatorCompletedEventArgs(null));
            };

            // The authenticator is stored in AuthenticationState.Authenticator before the login UI
            // opens, so it can be reached from elsewhere while the flow is in progress.
            AuthenticationState.Authenticator = authenticator;
            var presenter = new OAuthLoginPresenter();
            presenter.Login(authenticator);

            // Suspends until one of the handlers above completes the source. If neither event ever
            // fires, this await never returns.
            var googleTaskResult = await taskCompletionSource.Task;

            if (googleTaskResult.IsAuthenticated)
            {
                lanrinexResponse.StatusCode = HttpStatusCode.OK;
                lanrinexResponse.Value = true;
            }

            return lanrinexResponse;
        }

        /// <summary>
        /// Requests the full profile rather than only the language endpoint.
        /// </summary>
        public async Task<LanrinexResponse<User>> GetUserProfileAsync()
        {
            return await GetUserProfileAsync(false);
        }

        /// <summary>
        /// Value starts as a new, empty User, so callers get a non-null object when the request
        /// fails. On success, the first user in the userprofiles array is cached through
        /// LanrinexHelper.
        /// </summary>
        public async Task<LanrinexResponse<User>> GetUserProfileAsync(bool languageOnly)
        {
            var helper = new WebRequestHelper();
            var response = await helper.SendRequest(
                   HttpMethod.Get, languageOnly ? "userprofiles/userprofile_language" : "userprofiles");

            var result = new LanrinexResponse<User>(response);
            result.Value = new User();
            if (result.IsSuccess)
            {
                // The body is deserialized, turned back into text with ToString and parsed as a
                // JObject, and then the userprofiles array is read from it. An exception here is
                // not caught inside this method.
                JObject jObj = JObject.Parse(JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync()).ToString());
                // If the array is empty, FirstOrDefault yields null, and that null is still passed
                // to SetCurrentUser.
                var user = JsonConvert.DeserializeObject<List<User>>(jObj["userprofiles"].ToString())
                    .FirstOrDefault();

                LanrinexHelper.SetCurrentUser(user);
                // Value is read back from LanrinexHelper rather than taken from user directly, so
                // the caller gets whatever the helper now holds as the current user.
                result.Value = LanrinexHelper.GetCurrentUser();
            }

            return result;

        }

        /// <summary>
        /// Re-registers the device for notifications with the single tag "-1". Only if that call
        /// succeeds are the cached device token, tags, user, company and preferences removed from
        /// Application.Current.Properties. If it fails, nothing is removed and false is returned.
        /// </summary>
        public async Task<bool> LogOut(INotificationRegistrationService notificationRegistrationService)
        {
            var tags = new string[] { "-1" };
            var result = await notificationRegistrationService.RegisterDeviceAsync(tags);
            if (result.IsSuccess)
            {
                Application.Current.Properties.Remove("cached_device_token");
                Application.Current.Properties.Remove("cached_tags");
                Application.Current.Properties.Remove("CurrentUser");
                Application.Current.Properties.Remove("CurrentCompany");
                Application.Current.Properties.Remove("CurrentUserCompanyPreferences");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Asks the server to create a free subscription for the current company. For company ID
        /// 42, the request body is {"create_free_subscription":{"company_id":42}}.
        /// </summary>
        public async Task<LanrinexResponse<bool>> ProcessFreeSubscriptionAsync()
        {
            var jObj = new JObject {
                ["company_id"] = LanrinexHelper.GetCurrentCompany().ID
            };


            var jsonData = new JObject {
                ["create_free_subscription"] = jObj 
            };


            var helper = new WebRequestHelper();
            var response = await helper.SendRequest(HttpMethod.Post, "subscriptions", jsonData.ToString());

            // The custom error message fills the cannot-save snackbar text with the switch-to-free
            // label.
            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Save_Message, AppStrings.AccountExpired_SwitchToFree)));
        }
    }
}
