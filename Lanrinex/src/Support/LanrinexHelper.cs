/*
 * Stores the signed-in user, the selected company, the company preferences and the notification
 * data in the Xamarin.Forms Application.Current.Properties dictionary, as JSON or plain strings,
 * and deserializes them again on every read. Each storage getter except the notification message
 * getter first writes a default entry when its key is missing. Changes to a returned object only
 * last once a setter serializes it back. The user setters read the stored user, change some fields
 * and write it back. Other helpers set the UI language, check upload sizes against company limits,
 * build action payload JSON and draw a font-glyph avatar.
 */
using Autofac;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support.Localization;
using Lanrinex.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Plugin.Multilingual;
using Newtonsoft.Json.Linq;
using Application = Xamarin.Forms.Application;

namespace Lanrinex.Support
{
    public static class LanrinexHelper
    {
        /// <summary>
        /// Logged in means the stored user has a non-empty Token; only SetCurrentUserToken writes
        /// that field.
        /// </summary>
        public static bool IsLogged() => !string.IsNullOrEmpty(LanrinexHelper.GetCurrentUser().Token);

        /// <summary>
        /// Reads Length, so the stream must support it. The checks run in order and only the first
        /// failure shows a message, e.g. a 30,000,000-byte file gets the fixed-limit error before
        /// any company limit is looked at. Each comparison is strict, so a file exactly at a limit
        /// is rejected.
        /// </summary>
        public static bool ValidateFileToUpload(Stream fileStream)
        {
            var navService = App.GetContainer().Resolve<INavigationService>();

            if (fileStream.Length < 25000000)
            {
                if (fileStream.Length < LanrinexHelper.GetCurrentCompany().AttachmentStorageInformation.MaximumFileSize)
                {
                    if (fileStream.Length < LanrinexHelper.GetCurrentCompany().AttachmentStorageInformation.RemainingStorageSpace) 
                    {
                        return true;
                    }

                    navService.DisplayMessage(AppStrings.Attachement_RemaningStorageError);
                }
                else
                {
                    navService.DisplayMessage(AppStrings.Attachement_AuthorizedFileSizeError);
                }
            }
            else
            {
                navService.DisplayMessage(AppStrings.Attachement_MaxFilesizeError);
            }

            return false;
        }

        /// <summary>
        /// Copies from the stream's current position to its end in 16 KB chunks and stops when Read
        /// returns 0.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16*1024];

            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Held only in memory and not written to Properties, so it is reset each time the app
        /// process starts.
        /// </summary>
        public static bool Notifications { get; set; }

        #region Accessors

        public static Company GetCurrentCompany()
        {
            // The first read writes a default company, so later reads find the key.
            if (!Application.Current.Properties.ContainsKey("CurrentCompany"))
            {
                var company = new Company
                {
                    DateFormat = DateFormat.ISO,
                    IsOwned = true,
                    TimeSpanFormat = TimeSpanFormat.ShortTime,
                    TimeFormat = TimeFormat.ISO,
                    TimeTrackingType = TimeTrackingType.Duration,
                    IsTimeEntryServiceRequired = false
                };

                Application.Current.Properties.Add("CurrentCompany", JsonConvert.SerializeObject(company));
            }
            var current = JsonConvert.DeserializeObject<Company>(Application.Current.Properties["CurrentCompany"].ToString());
            // Covers stored JSON that deserializes to null. The fresh default is returned but not
            // stored.
            if (current == null)
            {
                current = new Company
                {
                    DateFormat = DateFormat.ISO,
                    IsOwned = true,
                    TimeSpanFormat = TimeSpanFormat.ShortTime,
                    TimeFormat = TimeFormat.ISO,
                    TimeTrackingType = TimeTrackingType.Duration,
                    IsTimeEntryServiceRequired = false
                };
            }

            return current;
        }

        public static bool IsCompanySelected() => !string.IsNullOrEmpty(LanrinexHelper.GetCurrentCompany()?.Guid);

        /// <summary>
        /// Writes the company first, then copies its UserCompanyId into the stored user, so both
        /// entries stay in step.
        /// </summary>
        public static void SetCurrentCompany(Company company)
        {
            Application.Current.Properties["CurrentCompany"] = JsonConvert.SerializeObject(company);
            SetCurrentUserCompany(company.UserCompanyId);
        }

        /// <summary>
        /// Each call returns a new deserialized copy, so changing it directly has no lasting
        /// effect.
        /// </summary>
        public static User GetCurrentUser()
        {
            if (!Application.Current.Properties.ContainsKey("CurrentUser"))
            {
                var user = new User() { CommunicationCultureCode = "en-US" }; //UTILISER POUR LES DEFAULT DU USERMODEL  
                Application.Current.Properties.Add("CurrentUser", JsonConvert.SerializeObject(user));
            }
            var current = JsonConvert.DeserializeObject<User>(Application.Current.Properties["CurrentUser"].ToString());
            if (current == null)
            {
                current = new User();
                current.CommunicationCultureCode = "en-US";
            }

            return current;
        }

        public static UserCompanyPreference GetCurrentUserCompanyPreferences()
        {
            if (!Application.Current.Properties.ContainsKey("CurrentUserCompanyPreferences"))
            {
                var preferences = new UserCompanyPreference() { WorkspaceView = UserCompanyPreference.WorkspaceViewType.Date };
                Application.Current.Properties.Add("CurrentUserCompanyPreferences", JsonConvert.SerializeObject(preferences));
            }
            var current = JsonConvert.DeserializeObject<UserCompanyPreference>(Application.Current.Properties["CurrentUserCompanyPreferences"].ToString());
            if (current == null)
            {
                current = new UserCompanyPreference();
                current.WorkspaceView = UserCompanyPreference.WorkspaceViewType.Date;
            }

            return current;
        }

        /// <summary>
        /// Copies only the profile fields listed. Token and UserCompanyId keep their stored values.
        /// The culture code must have at least two characters: for example "fr-CA" sets the
        /// language "fr".
        /// </summary>
        public static void SetCurrentUser(User userProfile)
        {
            if (userProfile != null)
            {
                var current = GetCurrentUser();

                current.AvatarUrl = userProfile.AvatarUrl;
                current.DisplayColor = userProfile.DisplayColor;
                current.Email = userProfile.Email;
                current.FirstLetter = userProfile.FirstLetter;
                current.Fullname = userProfile.Fullname;
                current.Username = userProfile.Username;
                current.ID = userProfile.ID;
                current.CommunicationCultureCode = userProfile.CommunicationCultureCode;

                Application.Current.Properties["CurrentUser"] = JsonConvert.SerializeObject(current);
                SetLanguage(userProfile.CommunicationCultureCode.Substring(0, 2));
			}
        }

		public static void SetNotificationHubDeviceToken(string token)
		{
			Application.Current.Properties["cached_device_token"] = token;
		}
		/// <summary>
		/// A missing token is seeded as an empty string, so this returns "" rather than null.
		/// </summary>
		public static string GetNotificationHubDeviceToken()
		{
			if (!Application.Current.Properties.ContainsKey("cached_device_token"))
			{
                Application.Current.Properties.Add("cached_device_token", "");
			}
			return Application.Current.Properties["cached_device_token"].ToString();
		}

		public static void SetNotificationHubDeviceTags(string tags)
		{
			Application.Current.Properties["cached_tags"] = tags;
		}
		public static string GetNotificationHubDeviceTags()
		{
			if (!Application.Current.Properties.ContainsKey("cached_tags"))
			{
                // The seed is the JSON serialization of an empty string, not a plain empty string
                // as the token getter stores.
                Application.Current.Properties.Add("cached_tags", JsonConvert.SerializeObject(""));
			}
			return Application.Current.Properties["cached_tags"].ToString();
		}

        /// <summary>
        /// Reads, changes and rewrites the whole stored user, so the other stored user fields are
        /// kept.
        /// </summary>
        public static void SetCurrentUserToken(string token)
        {
            var current = GetCurrentUser();

            current.Token = token;
            Application.Current.Properties["CurrentUser"] = JsonConvert.SerializeObject(current);
        }

        public static void SetNotificationSystemMessageData(string notificationSystemMessageData)
        {
            Application.Current.Properties["NotificationSystemMessageData"] = notificationSystemMessageData;
        }

        public static NotificationMessageData GetNotificationSystemMessageData()
        {
            if (!Application.Current.Properties.ContainsKey("NotificationSystemMessageData"))
            { 
                // Returns null when nothing was ever stored, unlike the other getters, which seed
                // defaults.
                return null;
            }

            return JsonConvert.DeserializeObject<NotificationMessageData>(Application.Current.Properties["NotificationSystemMessageData"].ToString());
        }

        private static void SetCurrentUserCompany(int userCompanyId)
        {
            var current = GetCurrentUser();

            current.UserCompanyId = userCompanyId;
            Application.Current.Properties["CurrentUser"] = JsonConvert.SerializeObject(current);
        }

        public static void SetCurrentUserCompanyPreferences(UserCompanyPreference userCompanyPreferences)
        {
            // A null argument writes back the current (or default) preferences, which creates the
            // entry if it is missing.
            var current = userCompanyPreferences != null ? userCompanyPreferences : GetCurrentUserCompanyPreferences();

            Application.Current.Properties["CurrentUserCompanyPreferences"] = JsonConvert.SerializeObject(current);
        }

        public static void SetCurrentUserLanguage()
        {
            SetLanguage(GetCurrentUser().CommunicationCultureCode.Substring(0, 2));
        }

        private static void SetLanguage(string cultureCode)
        {
            // Only English and French are accepted. Any other prefix, e.g. "de" from "de-DE",
            // passes null and falls back to the device culture.
            var languages = new List<string>() { "en", "fr" };

            SetLanguage(languages.Contains(cultureCode) ? new CultureInfo(cultureCode) : null);
        }

        private static void SetLanguage(CultureInfo cultureInfo)
        {
            // Both the multilingual plugin and the resource strings get the same culture so that
            // text lookups agree.
            var language = cultureInfo ?? GetCurrentAppCultureInfo();

            CrossMultilingual.Current.CurrentCultureInfo = language;
            AppStrings.Culture = language;
        }

        public static CultureInfo GetCurrentAppCultureInfo() => DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

        #endregion Accessors

        #region ActionPayload

        public static string GetActionPayload(string actionObjectTag, string actionKey)
        {
            return GetActionPayload(actionObjectTag, actionKey, string.Empty);
        }

        /// <summary>
        /// For tag "actions" and key "save", this gives
        /// {"actions":[{"type":"action","key":"save"}]}. With editObject set, objectTag gets a
        /// second property whose array holds that object as its single element.
        /// </summary>
        public static string GetActionPayload(string actionObjectTag, string actionKey, string objectTag, JObject editObject = null)
        {
            if (editObject == null)
            {
                return new JObject() { { actionObjectTag, new JArray(BuildActionPayload(actionKey)) } }.ToString();
            }

            return new JObject() { { actionObjectTag, new JArray(BuildActionPayload(actionKey)) },
                                   { objectTag, new JArray(editObject) } }.ToString();
        }

        private static JObject BuildActionPayload(string actionName)
        {
            var action = new JObject();

            action.Add("type", "action");
            action.Add("key", actionName);

            return action;
        }

        #endregion ActionPayload 

        #region DefaultAvatar

        public static ImageSource GetDefaultMemberAvatar(string color)
        {
            // The resource is read as OnPlatform<string>; its implicit string conversion supplies
            // the current platform's font family. If the resource has another type, the cast gives
            // null.
            var materialFont = Application.Current.Resources["MaterialFontFamily"] as OnPlatform<string>;
            // A temporary Image is built only to return its Source. The color must be a hex string
            // that Color.FromHex accepts.
            return new Image
            {
                Source = new FontImageSource
                {
                    Glyph = "\uE853",
                    FontFamily = materialFont,
                    Color = Color.FromHex(color),
                    Size = 44,
                }
            }.Source;
        }

        #endregion DefaultAvatar

    }
}
