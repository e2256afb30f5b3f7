using System.Threading.Tasks;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    /// <summary>
    /// Manages this device's push-notification registration.
    /// </summary>
    public interface INotificationRegistrationService
	{
		/// <summary>
		/// Deregisters the current device installation.
		/// </summary>
		/// <returns>Nothing is returned.</returns>
		Task DeregisterDeviceAsync();

        /// <summary>
        /// Registers the current device installation with the supplied tags.
        /// </summary>
        /// <returns>A boolean if the device registration was successful or not.</returns>
        Task<LanrinexResponse<bool>> RegisterDeviceAsync(params string[] tags);

        /// <summary>
        /// Refreshes the registration of the current device.
        /// </summary>
        /// <returns>Nothing is returned</returns>
        Task RefreshRegistrationAsync();
    }
}
