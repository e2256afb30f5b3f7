/*
 * Registers and removes this device's push installation with the backend, and after a successful
 * registration saves the push channel and tags locally. RegisterDeviceAsync and
 * DeregisterDeviceAsync both go through SendAsync, which passes a JSON body to WebRequestHelper
 * and wraps the result in a LanrinexResponse<bool>. RefreshRegistrationAsync re-registers with the
 * saved tags only when the platform token differs from the saved one, so a registration must have
 * succeeded once before a refresh sends anything.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Lanrinex.Models;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Xamarin.Forms;

namespace Lanrinex.Services
{
    class NotificationRegistrationService : INotificationRegistrationService
    {
        IDeviceInstallationService _deviceInstallationService;

        /// <summary>
        /// Resolved from ServiceContainer on first use and cached in the field; if the resolve
        /// yields null, the field stays null and the next access tries again.
        /// </summary>
        IDeviceInstallationService DeviceInstallationService => _deviceInstallationService ?? (_deviceInstallationService = ServiceContainer.Resolve<IDeviceInstallationService>());

        /// <summary>
        /// Deregister the device from the device notification hub
        /// </summary>
        /// <returns></returns>
        public async Task DeregisterDeviceAsync()
        {
            try
            {
                // With no saved hub token the device counts as not registered, so nothing is sent.
                if (LanrinexHelper.GetNotificationHubDeviceToken() == null)
                    return;

                var uniqueId = DeviceInstallationService?.GetDeviceId();

                // A missing installation service (the null-conditional call above) and a blank id
                // both end in this exception.
                if (string.IsNullOrWhiteSpace(uniqueId))
                    throw new Exception("Unable to resolve an ID for the device.");

                var result = await SendAsync(HttpMethod.Delete, $"notification_hub/installations/{uniqueId}");

                if (result == null || !result.IsSuccess)
                    throw new Exception("The service did not remove the installation.");

                // The saved token and tags are removed only after the delete call succeeds.
                // A failed call keeps them, so a later attempt can run again.
                Application.Current.Properties.Remove("cached_device_token");
                Application.Current.Properties.Remove("cached_tags");

            }
            catch (Exception ex)
            {
                // Every failure above, including the two exceptions thrown on purpose, reaches the
                // caller under this message, with the original kept as the inner exception.
                throw new Exception("Unable to deregister this device.", ex);
            }
        }

        /// <summary>
        /// Register this device on the device notification hub
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        public async Task<LanrinexResponse<bool>> RegisterDeviceAsync(params string[] tags)
        {

            try
            {
                DeviceInstallation deviceInstallation = DeviceInstallationService?.GetDeviceInstallation(tags);

                // The installation object selects the generic overload, so it is serialized to
                // JSON before sending.
                var response = await SendAsync(HttpMethod.Put, $"notification_hub/installations", deviceInstallation);

                // Token and tags are saved only on success; a failed call returns the response as
                // is and leaves any earlier saved values in place.
                if (response.IsSuccess)
                {
                    LanrinexHelper.SetNotificationHubDeviceToken(deviceInstallation.PushChannel);
                    LanrinexHelper.SetNotificationHubDeviceTags(JsonConvert.SerializeObject(tags));
                }

                return response;

            }
            catch (Exception ex)
            {
                throw new Exception("Unable to register this device.", ex);
            }

        }

        /// <summary>
        /// Refresh registration only if there is a saved token and tags and the delivery mechanism has invalidated them
        /// </summary>
        /// <returns></returns>
        public async Task RefreshRegistrationAsync()
        {
            var deviceTokenNH = LanrinexHelper.GetNotificationHubDeviceToken();
            var deviceTagsNH = LanrinexHelper.GetNotificationHubDeviceTags();
           
            // Example: saved token A, saved tags present and current token B lead to
            // re-registration; if the current token is also A, or any of the three values is
            // blank, nothing is sent.
            if (string.IsNullOrWhiteSpace(deviceTokenNH) ||
                string.IsNullOrWhiteSpace(deviceTagsNH) ||
                string.IsNullOrWhiteSpace(DeviceInstallationService.Token) ||
                deviceTokenNH == DeviceInstallationService.Token)
            {
                return;
            }

            var tags = JsonConvert.DeserializeObject<string[]>(deviceTagsNH);
            // This method has no catch, so a failure inside RegisterDeviceAsync reaches the caller
            // as that method's wrapped exception.
            await RegisterDeviceAsync(tags);
        }

        public async Task<LanrinexResponse<bool>> SendAsync<T>(HttpMethod requestType, string requestUri, T obj)
        {
            string serializedContent = null;

            // Serialization runs on a thread-pool thread, and the await ensures serializedContent
            // is set before it is used below.
            await Task.Run(() => serializedContent = JsonConvert.SerializeObject(obj));

            // With a string argument the non-generic overload is preferred over this generic one,
            // so this call does not recurse.
            return await SendAsync(requestType, requestUri, serializedContent);
        }

        public async Task<LanrinexResponse<bool>> SendAsync(HttpMethod requestType, string requestUri, string jsonPayload=null)
        {
            try
            {
                
                var httpRequest = new HttpRequestMessage(requestType, new Uri($"https://api.example/webapi/{requestUri}"));
                if (jsonPayload != null)
                {
                    httpRequest.Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                }
                WebRequestHelper webRequeswWebRequestHelper = new WebRequestHelper();
                // Interpolating a null payload gives an empty string, so the helper receives a
                // string body argument in every case.
                var response = await webRequeswWebRequestHelper.SendRequest(requestType, requestUri, $"{(jsonPayload ?? default)}");
                return new LanrinexResponse<bool>(response);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while communicating with api.", ex);
            }
        }
    }
}
