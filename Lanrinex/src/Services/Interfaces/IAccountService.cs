/*
 * Contract for account operations: password and Google sign-in, fetching the user profile with an
 * overload that takes a languageOnly flag, logging out with a notification registration service
 * passed in, and processing a free subscription. LogOut alone returns a bare bool.
 */
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    /// <summary>
    /// Sign-in, sign-out and profile calls; results come wrapped in LanrinexResponse.
    /// </summary>
    public interface IAccountService
    {
        Task<LanrinexResponse<bool>> LoginAsync(string username, string password);

        Task<LanrinexResponse<bool>> LoginWithGoogleAsync();

        Task<LanrinexResponse<User>> GetUserProfileAsync();

        Task<LanrinexResponse<User>> GetUserProfileAsync(bool languageOnly);

        Task<bool> LogOut(INotificationRegistrationService notificationRegistrationService);

        Task<LanrinexResponse<bool>> ProcessFreeSubscriptionAsync();
    }
}
