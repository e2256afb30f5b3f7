using Lanrinex.Models;

namespace Lanrinex.Services.Interfaces
{
    /// <summary>
    /// Platform hook for push notifications, used to build the installation record sent on
    /// registration.
    /// </summary>
    public interface IDeviceInstallationService
    {
        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        string Token { get; set; }

        /// <summary>
        /// Gets a value indicating whether notifications are supported or not.
        /// </summary>
        bool NotificationsSupported { get; }

        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        /// <returns>string</returns>
        string GetDeviceId();

        /// <summary>
        /// Gets the device installation.
        /// </summary>
        /// <param name="tags">A string containing a list of tags</param>
        /// <returns>DeviceInstallation</returns>
        DeviceInstallation GetDeviceInstallation(params string[] tags);
    }
}
