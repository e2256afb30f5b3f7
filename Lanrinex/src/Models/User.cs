/*
 * User is a person as the server sends them: a login token, name, email, avatar and color, the
 * member id, language, company id, and status both overall and within a project.
 * UserCompanyPreference holds per-member settings, and GetDefault builds an unsaved preference for
 * a given member id.
 */
using Newtonsoft.Json;
using Tordezo.LanriNex.Support;

namespace Lanrinex.Models
{
    public class User : BaseModel
    {
        [JsonProperty("access_token")]
        public string Token { get; set; }

        [JsonProperty("is_assigned")]
        public bool IsAssigned { get; set; }

        [JsonProperty("name")]
        public string Fullname { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("avatar_url")]
        public string AvatarUrl { get; set; }

        [JsonProperty("first_letter")]
        public string FirstLetter { get; set; }

        [JsonProperty("display_color")]
        public string DisplayColor { get; set; }

        [JsonProperty("userName")]
        public string Username { get; set; }

        [JsonProperty("member_id")]
        public int UserCompanyId { get; set; }

        [JsonProperty("language")]
        public string CommunicationCultureCode { get; set; }

        [JsonProperty("organization")]
        public int CompanyId { get; set; }

        [JsonProperty("status")]
        public UserCompanyStatus Status { get; set; }

        [JsonProperty("project_status")]
        public ProjectMemberStatus ProjectStatus { get; set; }
    }

    public class UserCompanyPreference : BaseModel
    {
        /// <summary>
        /// The members take the implicit values Date 0, Project 1 and Sprint 2. Newtonsoft writes
        /// enums as these integers by default, so reordering them changes the stored values.
        /// </summary>
        public enum WorkspaceViewType
        {
            Date,
            Project,
            Sprint
        }

        /// <summary>
        /// The result has ID 0, so IsNew is true, and it has no theme, the Date view and push
        /// notifications off.
        /// </summary>
        public static UserCompanyPreference GetDefault(int id) => new UserCompanyPreference
        {
            UserCompany_Id = id,
            Theme = null,
            WorkspaceView = WorkspaceViewType.Date
        };

        [JsonProperty("user_company_id")]
        public int UserCompany_Id { get; set; }

        [JsonProperty("theme")]
        public Theme? Theme { get; set; }

        [JsonProperty("workspace_view_display_type")]
        public WorkspaceViewType WorkspaceView { get; set; }

        [JsonProperty("is_push_notification_active")]
        public bool IsPushNotificationActive { get; set; }
    }
}
