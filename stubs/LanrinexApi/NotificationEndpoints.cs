// Stand-in for the app's own web API (not served here): notifications of the calling member and recent search terms.
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public static class NotificationEndpoints
{
    static readonly Dictionary<string, string> NotificationMap = Filters.Map(
        "UserCompanyReceiver.ID", "notification_receiver_id", "UserCompanySender.ID", "notification_sender_id", "NotificationType", "notification_type");

    public static void Map(WebApplication app)
    {
        app.On("POST", "/notifications/filtered", c =>
        {
            var page = c.Page(Filters.Apply(c.Body, Mine(c).OrderByDescending(n => (int)n["id"]).ToList(), NotificationMap)).ToList();
            var result = Api.Ok("notifications", page.Select(c.V.Notification).ToList());
            if (c.Query("markAsViewed") == "true")
                foreach (var n in page.Where(n => Filters.IsNull(n["view_date"])))
                    Mark(c, n, "view_date");
            return result;
        });
        app.On("GET", "/notifications/{id:int}", c => Own(c) is { } n ? Api.Ok("notifications", c.V.Notification(n)) : Api.NotFound());
        app.On("PUT", "/notifications/{id:int}", c =>
        {
            if (Own(c) is not { } n)
                return Api.NotFound();
            if (c.Action("notification_actions") != "mark_as_read")
                return Api.Error(400, "action", "Unknown notification action.");
            Mark(c, n, "read_date");
            return Api.Ok("notifications", c.V.Notification(n));
        });
        app.On("PUT", "/notifications", c =>
        {
            var types = Regex.Matches((string)c.Item("notifications")?["sql_where"] ?? "", @"\d+").Select(m => int.Parse(m.Value)).ToList();
            var chosen = Mine(c).Where(n => types.Count == 0 || types.Contains((int)n["notification_type"])).ToList();
            switch (c.Action("notification_actions"))
            {
                case "mark_all_as_read":
                    chosen.Where(n => Filters.IsNull(n["read_date"])).ToList().ForEach(n => Mark(c, n, "read_date"));
                    break;
                case "delete_all":
                    chosen.ForEach(n => c.S.Delete("notifications", n));
                    break;
                case "delete_all_read":
                    chosen.Where(n => !Filters.IsNull(n["read_date"])).ToList().ForEach(n => c.S.Delete("notifications", n));
                    break;
                default:
                    return Api.Error(400, "action", "Unknown notification action.");
            }
            return Api.Ok();
        });
        app.On("DELETE", "/notifications/{id:int}", c =>
        {
            if (Own(c) is not { } n)
                return Api.NotFound();
            c.S.Delete("notifications", n);
            return Api.Ok();
        });

        app.On("POST", "/recent_search_terms/filtered", c => c.Filtered("recent_search_terms", c.All("recent_search_terms").Where(t => (int)t["member_id"] == c.MemberId)));
        app.On("POST", "/recent_search_terms", c =>
        {
            var term = ((string)c.Item("recent_search_terms")?["search_term"])?.Trim();
            if (string.IsNullOrEmpty(term))
                return Api.Error(400, "search_term", "The search term is empty.");
            var saved = c.All("recent_search_terms").FirstOrDefault(t => (int)t["member_id"] == c.MemberId && string.Equals((string)t["search_term"], term, StringComparison.OrdinalIgnoreCase))
                ?? c.Add("recent_search_terms", new JObject { ["member_id"] = c.MemberId, ["search_term"] = term });
            saved["search_date"] = Api.Now;
            return Api.Ok();
        });
    }

    public static void AssignedToTask(Ctx c, JObject card, int assignee)
    {
        if (assignee == c.MemberId)
            return;
        c.Add("notifications", new JObject
        {
            ["creation_date"] = Api.Now, ["entity_id"] = card["id"], ["entity_url"] = null, ["read_date"] = null, ["view_date"] = null,
            ["notification_type"] = 57, ["new_value"] = card["title"], ["previous_value"] = assignee.ToString(), ["title"] = card["title"],
            ["notification_start_date"] = null, ["notification_end_date"] = null, ["notification_target"] = 0,
            ["notification_receiver_id"] = assignee, ["notification_sender_id"] = c.MemberId,
        });
    }

    static IEnumerable<JObject> Mine(Ctx c) => c.All("notifications").Where(n => (int)n["notification_receiver_id"] == c.MemberId);

    static JObject Own(Ctx c) => Mine(c).FirstOrDefault(n => (int)n["id"] == c.Id);

    static void Mark(Ctx c, JObject n, string key)
    {
        n[key] = Api.Now;
        c.S.Touch("notifications", n);
    }
}
