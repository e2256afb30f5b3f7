/*
 * Holds app-wide settings in one static class: service endpoints, sign-in and push-notification
 * parameters, and limits for time entries, uploads, paging and search. Most members are
 * compile-time constants, but the two endpoint URLs are mutable static fields.
 */
namespace Lanrinex.Support
{
    public static class LanrinexConfiguration
    {

        /// <summary>
        /// Because these two are static fields rather than const, they can be reassigned at runtime
        /// and are read when used instead of being inlined into callers.
        /// </summary>
        public static string API_URL = "https://apps.lanrinex.example/webapi/";
        public static string SIGNALR_URL = "https://apps.lanrinex.example/signalR/";

        public const string MOBILE_API_KEY = "<MOBILE_API_KEY>";

        public const string GOOGLE_CLIENT_ID = "<GOOGLE_CLIENT_ID>.apps.googleusercontent.com";
        public const string GOOGLE_SCOPE = "https://www.googleapis.com/auth/userinfo.email";
        public const string GOOGLE_AUTHORIZE_URL = "https://accounts.google.com/o/oauth2/auth";
        public const string GOOGLE_REDIRECT_URL = "com.googleusercontent.apps.<GOOGLE_CLIENT_ID>:/oauth2redirect";
        public const string GOOGLE_ACCESS_TOKEN_URL = "https://www.googleapis.com/oauth2/v4/token";

        public const string AZURE_LISTEN_CONNECTION_STRING = "Endpoint=sb://lanrinex.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>";
        public const string AZURE_NOTIFICATION_HUB_NAME = "Lanrinex";
        public const string AZURE_NOTIFICATION_HUB_REQUEST_URL = "notification_hub/installations";
        public const string AZURE_NOTIFICATION_HUB_DEVICE_TOKEN_KEY = "cached_device_token";
        public const string AZURE_NOTIFICATION_HUB_TAGS_KEY = "cached_tags";

        public const string BASE_TIME_ENTRY_DURATION = "00:00:00";
        public const string MAX_TIME_ENTRY_DURATION = "23:59:59";
        /// <summary>
        /// 86399 is 24 × 3600 − 1 seconds, one second short of a day, which matches
        /// MAX_TIME_ENTRY_DURATION.
        /// </summary>
        public const int MAX_ALLOWED_TIMER_DURATION_SECONDS = 86399; //23:59:59
        /// <summary>
        /// This counts decimal bytes, so 25 MB here means 25,000,000 bytes, not 25 × 1,048,576.
        /// </summary>
        public const long MAX_FILE_SIZE_UPLOAD = 25000000; //25MB

        public const int PAGE_SIZE_LIMIT = 20;
        public const int MAX_RECENT_SEARCH_TERMS_LIMIT = 15;
        public const int MIN_SEARCH_TERM_LENGTH = 2;

        public const string EMAIL_PATTERN = "^(([\\w-+]+\\.)+[\\w-+]+|([\\w]{1}|[\\w-+]{2,}))@[\\w-\\.]*(([\\w]+[\\w-]+\\.)+[\\w]+)$";

    }
}
