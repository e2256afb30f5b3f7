// Stand-in for the app's own web API (not served here): stored entities shaped as the app's JSON, with their children.
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public sealed class Views(Store s, JObject me, string baseUrl)
{
    public static bool Flag(JObject e, string key) => (bool?)e[key] ?? false;
    public static bool IsAdmin(JObject m) => Flag(m, "is_owner") || Flag(m, "is_admin");
    public static bool IsManager(JObject m) => IsAdmin(m) || Flag(m, "is_project_manager");
    public static List<int> Ids(JObject e, string key) => e[key]?.Values<int>().ToList() ?? new List<int>();

    static JObject Copy(JObject e) => (JObject)e?.DeepClone();

    public JObject Profile(JObject u)
    {
        var o = new JObject();
        foreach (var key in new[] { "id", "name", "email", "avatar_url", "first_letter", "display_color", "userName", "language" })
            o[key] = u[key]?.DeepClone();
        return o;
    }

    public JObject Member(int? memberId)
    {
        var m = s.Get("members", memberId);
        if (m == null)
            return null;
        var o = Profile(s.Get("users", (int)m["user_id"]));
        o["id"] = m["id"];
        o["member_id"] = m["id"];
        o["organization"] = m["organization_id"];
        o["status"] = m["status"] ?? 0;
        return o;
    }

    public JObject Company(JObject m)
    {
        var org = s.Get("organizations", (int)m["organization_id"]);
        var o = Copy(org);
        o.Remove("organization_id");
        o["is_owner"] = Flag(m, "is_owner");
        o["is_admin"] = Flag(m, "is_admin");
        o["member_id"] = m["id"];
        o["last_activity_date"] = m["last_activity_date"];
        o["is_at_least_regular_member"] = true;
        o["is_at_least_project_manager"] = IsManager(m);
        o["attachment_storage_information"]["used_storage_space"] = s.UsedStorage(org);
        return o;
    }

    public JObject Project(JObject p, bool boards = false)
    {
        var o = Copy(p);
        o["customer_name"] = s.Get("customers", (int?)p["customer_id"])?["name"];
        o["can_edit"] = o["can_duplicate"] = o["can_delete"] = me != null && IsManager(me);
        o["can_invoice_project"] = o["can_invoice_client"] = me != null && IsAdmin(me);
        if (boards)
            o["project_boards"] = new JArray(s["boards"].Where(b => (int)b["project_id"] == (int)p["id"]).Select(b => Board(b)));
        return o;
    }

    public JObject Board(JObject b, bool tasks = false)
    {
        var o = Copy(b);
        o["project"] = Project(s.Get("projects", (int)b["project_id"]));
        if (tasks)
            o["project_board_lists"] = new JArray(s["lists"].Where(l => (int)l["board_id"] == (int)b["id"]).OrderBy(l => (int?)l["order"]).Select(l => List(l, true)));
        return o;
    }

    public JObject List(JObject l, bool tasks = false)
    {
        var b = s.Get("boards", (int)l["board_id"]);
        var p = s.Get("projects", (int)b["project_id"]);
        var o = Copy(l);
        o["board_title"] = b["title"];
        o["project_id"] = p["id"];
        o["project_name"] = p["name"];
        o["project_is_billable"] = ((int?)p["billing_method"] ?? 0) != 0;
        o["project_color"] = p["display_color"];
        o["board"] = Board(b);
        if (tasks)
            o["board_tasks"] = new JArray(s["cards"].Where(c => (int)c["board_list_id"] == (int)l["id"]).OrderBy(c => (int?)c["order"]).Select(Card));
        return o;
    }

    public JObject Card(JObject c)
    {
        var o = Copy(c);
        var members = Ids(c, "member_ids");
        var labels = Ids(c, "label_ids");
        var timer = me == null ? null : s["timers"].FirstOrDefault(t => (int?)t["project_board_task_id"] == (int)c["id"] && (int)t["member_id"] == (int)me["id"]);
        o["display_sequence_number"] = true;
        o["board_list"] = List(s.Get("lists", (int)c["board_list_id"]));
        o["project_item"] = Copy(s.Get("project_items", (int?)c["project_item_id"]));
        o["members"] = new JArray(members.Select(id => Member(id)));
        o["member_ids"] = new JArray(members);
        o["members_count"] = members.Count;
        o["labels"] = new JArray(labels.Select(id => Copy(s.Get("labels", id))));
        o["label_ids"] = new JArray(labels);
        o["timer_id"] = timer?["id"];
        o["timer_time_start_local"] = timer?["time_start_local"];
        o["timer_time_start_utc"] = timer?["time_start_utc"];
        return o;
    }

    public JObject Notification(JObject n)
    {
        var o = Copy(n);
        o["notification_receiver"] = Member((int)n["notification_receiver_id"]);
        o["notification_sender"] = Member((int)n["notification_sender_id"]);
        var card = s.Get("cards", (int?)n["entity_id"]);
        o["board_task"] = card == null ? null : Card(card);
        return o;
    }

    public JObject Timed(JObject t)
    {
        var o = Copy(t);
        var project = s.Get("projects", (int?)t["project_id"]);
        var board = s.Get("boards", (int?)t["project_board_id"]);
        var card = s.Get("cards", (int?)t["project_board_task_id"]);
        o["project"] = project == null ? null : Project(project);
        o["project_service"] = Copy(s.Get("project_items", (int?)t["project_service_id"]));
        o["project_board"] = board == null ? null : Board(board);
        o["project_board_task"] = card == null ? null : Card(card);
        o["userprofile"] = Member((int)t["member_id"]);
        return o;
    }

    public JObject Subtask(JObject t)
    {
        var o = Copy(t);
        var member = Member((int?)t["member_id"]);
        o["subtask_member"] = member;
        o["avatar_url"] = member?["avatar_url"];
        return o;
    }

    public JObject Checklist(JObject c)
    {
        var o = Copy(c);
        o["checklist_items"] = new JArray(s["checklist_items"].Where(i => (int)i["checklist_id"] == (int)c["id"]).OrderBy(i => (int?)i["order"]).Select(Copy));
        return o;
    }

    public JObject Note(JObject n)
    {
        var o = Copy(n);
        o["card_note_member"] = Member((int)n["user_company_id"]);
        return o;
    }

    public JObject Attachment(JObject a)
    {
        var o = Copy(a);
        var file = $"{baseUrl}files/{a["id"]}/{Uri.EscapeDataString((string)a["file_name"])}";
        o["project_board_task_attachement_id"] = a["id"];
        o["attachement_url"] = file;
        o["preview_url"] = file + "?preview=true";
        o["attachment_member"] = Member((int)a["member_id"]);
        return o;
    }
}
