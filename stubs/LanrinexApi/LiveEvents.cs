// Stand-in for the app's own web API (not served here): the live events the app listens for, sent over SignalR to the
// group of the board, project, organization or member when a REST call creates, changes or deletes what they show.
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public sealed class LiveEvents
{
    const string Board = "ProjectBoardHub", Project = "ProjectHub", Company = "CompanyHub", Member = "UserCompanyHub";

    static readonly string[] Tables = { "cards", "subtasks", "checklists", "checklist_items", "notes", "attachments", "time_entries", "projects", "notifications" };

    readonly Store _s;
    readonly SignalR _hub;
    readonly Views _v;

    // The last state seen of each item, to tell which fields a change touched.
    readonly Dictionary<string, JObject> _seen = new();

    public LiveEvents(Store store, SignalR hub)
    {
        _s = store;
        _hub = hub;
        _v = new Views(store, null, null);
        foreach (var table in Tables)
            foreach (var e in store[table])
                _seen[table + e["id"]] = (JObject)e.DeepClone();
        store.Changed += OnChanged;
    }

    void OnChanged(string table, string change, JObject e)
    {
        if (!Tables.Contains(table))
            return;
        var key = table + e["id"];
        var old = change == "modified" ? _seen.GetValueOrDefault(key) ?? e : e;
        _seen[key] = (JObject)e.DeepClone();
        bool Diff(string field) => !JToken.DeepEquals(old[field], e[field]);
        int id = (int)e["id"], version = (int)e["version"];
        var card = (int?)(table switch
        {
            "cards" => e["id"],
            "checklist_items" => _s.Get("checklists", (int)e["checklist_id"])?["project_board_task_id"],
            _ => e["project_board_task_id"],
        });
        var list = _s.Get("lists", (int?)(table == "cards" ? e : _s.Get("cards", card))?["board_list_id"]);
        void Send(string method, params object[] args) => _hub.Send(Board, (int?)list?["board_id"], method, args);
        bool created = change == "created", deleted = change == "deleted";
        switch (table)
        {
            case "cards" when list != null:
                if (created)
                    Send("projectBoardCardCreated", list["id"], id);
                if (deleted)
                    Send("projectBoardCardDeleted", id);
                if (Diff("description"))
                    Send("projectBoardCardDescriptionModified", id, version, e["description"]);
                if (Diff("planned_start_date"))
                    Send("projectBoardCardPlannedStartDateModified", id, version, e["planned_start_date"]);
                if (Diff("due_date"))
                    Send("projectBoardCardPlannedEndDateModified", id, version, e["due_date"], e["done_date"]);
                if (Diff("done_date"))
                    Send("projectBoardCardDoneDateModified", id, version, e["due_date"], e["done_date"], null);
                if (Diff("Priority"))
                    Send("projectBoardCardPriorityModified", id, version, ((int)e["Priority"]).ToString());
                foreach (var m in Added(e, old, "member_ids"))
                    Send("projectBoardCardMemberAssigned", id, _v.Member(m));
                foreach (var m in Added(old, e, "member_ids"))
                    Send("projectBoardCardMemberUnassigned", id, _v.Member(m));
                foreach (var l in Added(e, old, "label_ids").Select(l => _s.Get("labels", l)))
                    Send("projectBoardCardProjectLabelAssigned", id, l["id"], l["name"], l["display_color"], version);
                foreach (var l in Added(old, e, "label_ids"))
                    Send("ProjectBoardCardProjectLabelUnassigned", id, l);
                if (Diff("board_list_id") && _s.Get("lists", (int)old["board_list_id"]) is { } from)
                {
                    _hub.Send(Board, (int)from["board_id"], "projectBoardCardMovedFrom", id, from["id"], Order(from), list["color"], list["title"]);
                    Send("projectBoardCardMovedTo", id, list["id"], Order(list), list["color"], list["title"]);
                }
                break;
            case "subtasks" when list != null:
                if (created)
                    Send("projectBoardCardSubCardCreated", list["id"], card, id, e["raw_description"]);
                if (deleted)
                    Send("projectBoardCardSubCardDeleted", list["id"], card, id, (int)e["status"] == 2);
                if (Diff("description"))
                    Send("projectBoardCardSubCardDescriptionModified", card, id, version, e["description"]);
                if (Diff("status"))
                    Send("projectBoardCardSubCardStatusModified", list["id"], card, id, version, e["status"], (int?)e["member_id"] ?? 0, old["status"]);
                if (Diff("member_id") && !Filters.IsNull(old["member_id"]))
                    Send("projectBoardCardSubCardMemberUnassigned", list["id"], card, id, _v.Member((int)old["member_id"]));
                if (Diff("member_id") && !Filters.IsNull(e["member_id"]))
                    Send("projectBoardCardSubCardMemberAssigned", list["id"], card, id, _v.Member((int)e["member_id"]));
                break;
            case "checklists" when list != null:
                if (created)
                    Send("projectBoardCardChecklistCreated", card, id, e["title"]);
                if (Diff("title"))
                    Send("projectBoardCardChecklistTitleModified", card, id, version, e["title"]);
                if (deleted)
                {
                    // Its items went first and were kept here for these counts.
                    var items = _seen.Where(s => s.Key.StartsWith("checklist_items") && (int)s.Value["checklist_id"] == id).ToList();
                    items.ForEach(s => _seen.Remove(s.Key));
                    Send("projectBoardCardChecklistDeleted", list["id"], card, id, items.Count, items.Count(s => (bool)s.Value["is_completed"]));
                }
                break;
            case "checklist_items" when list != null:
                if (created)
                    Send("projectBoardCardChecklistItemCreated", list["id"], card, e["checklist_id"], id, e["title"]);
                if (deleted)
                    Send("projectBoardCardChecklistItemDeleted", list["id"], card, e["checklist_id"], id, e["is_completed"]);
                if (Diff("title"))
                    Send("projectBoardCardChecklistItemTitleModified", card, id, version, e["title"], e["checklist_id"]);
                if (Diff("is_completed"))
                    Send("projectBoardCardChecklistItemStatusModified", list["id"], card, e["checklist_id"], id, version, e["is_completed"]);
                break;
            case "notes" when list != null:
                if (created || deleted)
                    Send(created ? "projectBoardCardNoteCreated" : "projectBoardCardNoteDeleted", card, id);
                if (Diff("raw_content"))
                    Send("projectBoardCardNoteModified", card, id, version, e["raw_content"]);
                break;
            case "attachments" when list != null:
                if (created)
                    Send("projectBoardCardAttachmentCreated", card, id, e["file_name"], id);
                if (deleted)
                    Send("projectBoardCardAttachmentDeleted", card, id, id);
                if (Diff("display_name"))
                    Send("projectBoardCardAttachmentDisplayNameChanged", card, id, e["display_name"]);
                break;
            case "time_entries" when list != null:
                var hours = _s["time_entries"].Where(t => (int?)t["project_board_task_id"] == card).Sum(t => (decimal?)t["minutes"] ?? 0) / 60;
                Send($"projectBoardCardWorkingHour{(created ? "Created" : deleted ? "Deleted" : "Modified")}", list["id"], card, id, hours);
                break;
            case "projects":
                if (created || deleted)
                    _hub.Send(Company, (int)e["organization_id"], created ? "projectCreated" : "projectDeleted", id);
                if (deleted)
                    _hub.Send(Project, id, "projectDeleted", id);
                if (Diff("name"))
                    _hub.Send(Project, id, "projectCodeModified", id, e["name"]);
                if (Diff("display_color"))
                    _hub.Send(Project, id, "projectColorModified", id, e["display_color"]);
                if (Diff("customer_id"))
                    _hub.Send(Project, id, "projectClientModified", id, (int?)e["customer_id"] ?? 0, _s.Get("customers", (int?)e["customer_id"])?["name"]);
                break;
            case "notifications":
                var receiver = (int)e["notification_receiver_id"];
                if (created)
                    _hub.Send(Member, receiver, "NotificationCreated", id);
                if (Diff("read_date") && !Filters.IsNull(e["read_date"]))
                    _hub.Send(Member, receiver, "NotificationRead", id);
                if (deleted)
                    _hub.Send(Member, receiver, "NotificationDeleted", id, Views.IsAdmin(_s.Get("members", receiver)));
                break;
        }
        // A deleted item is forgotten once its event went out; one deleted with its parent stays for the parent's event.
        if (deleted && (list != null || table is "projects" or "notifications"))
            _seen.Remove(key);
    }

    static IEnumerable<int> Added(JObject to, JObject from, string key) => Views.Ids(to, key).Except(Views.Ids(from, key));

    JArray Order(JObject list) => new(_s["cards"].Where(c => (int)c["board_list_id"] == (int)list["id"]).OrderBy(c => (int?)c["order"])
        .Select(c => new JObject { ["id"] = c["id"], ["order"] = c["order"] }));
}
