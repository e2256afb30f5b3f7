// Stand-in for the app's own web API (not served here): boards, board lists and cards (project_board_tasks) with their edit actions.
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public static class BoardEndpoints
{
    static readonly Dictionary<string, string> CardMap = Filters.Map(
        "ProjectBoardList.board_id", "board_list.board_id", "DoneDate", "done_date", "project_name", "board_list.project_name");

    public static void Map(WebApplication app)
    {
        app.On("POST", "/project_boards/filtered", c => c.Filtered("project_boards", c.All("boards").Select(b => c.V.Board(b)).ToList()));
        app.On("POST", "/project_board_tasks/filtered", c => c.Filtered("board_tasks", c.All("cards").Select(c.V.Card).ToList(), CardMap));
        app.On("PUT", "/project_board_tasks/{id:int}", EditCard);
        app.On("GET", "/project_boards/{id:int}", c => c.Find("boards", c.Id) is { } b ? Api.Ok("project_boards", c.V.Board(b, c.Includes("board_tasks"))) : Api.NotFound());
        app.On("POST", "/project_board_lists/filtered", c => c.Filtered("project_board_lists", c.All("lists").Select(l => c.V.List(l)).ToList()));
        app.On("GET", "/project_board_lists/{id:int}", c => c.Find("lists", c.Id) is { } l ? Api.Ok("project_board_lists", c.V.List(l, c.Includes("project_board_tasks"))) : Api.NotFound());
        app.On("GET", "/project_board_tasks/{id:int}", c => c.Find("cards", c.Id) is { } card ? Api.Ok("board_tasks", c.V.Card(card)) : Api.NotFound());
        app.On("POST", "/users/{id:int}/board_tasks/filtered", c =>
            c.Find("members", c.Id) == null ? Api.NotFound()
            : c.Filtered("board_tasks", c.All("cards").Where(card => Views.Ids(card, "member_ids").Contains(c.Id)).Select(c.V.Card).ToList(), CardMap));
        app.On("POST", "/project_board_tasks", CreateCard);
        app.On("DELETE", "/project_board_tasks/{id:int}", c =>
        {
            if (c.Find("cards", c.Id) is not { } card)
                return Api.NotFound();
            c.S.Delete("cards", card);
            return Api.Ok();
        });
        app.On("GET", "/project_board_tasks/{id:int}/project_labels", c =>
        {
            if (c.Find("cards", c.Id) is not { } card)
                return Api.NotFound();
            var assigned = Views.Ids(card, "label_ids");
            return Api.Ok("project_labels", c.All("labels").Where(l => (int)l["project_id"] == (int)ProjectOf(c, card)["id"] && ((int?)l["status"] ?? 1) == 1)
                .Select(l => new JObject { ["id"] = l["id"], ["label"] = l.DeepClone(), ["is_assigned"] = assigned.Contains((int)l["id"]) }).ToList());
        });
        app.On("GET", "/project_board_tasks/{id:int}/project_members", c =>
            c.Find("cards", c.Id) is { } card ? Api.Ok("project_members", Views.Ids(ProjectOf(c, card), "member_ids").Select(m => ProjectMember(c, card, m)).ToList()) : Api.NotFound());
        app.On("GET", "/project_board_tasks/{id:int}/project_task_members", c =>
            c.Find("cards", c.Id) is { } card ? Api.Ok("project_task_members", Views.Ids(card, "member_ids").Select(m => ProjectMember(c, card, m)).ToList()) : Api.NotFound());
    }

    static JObject ProjectMember(Ctx c, JObject card, int memberId) => new()
    {
        ["id"] = memberId, ["member"] = c.V.Member(memberId), ["is_assigned"] = Views.Ids(card, "member_ids").Contains(memberId),
        ["is_active"] = ((int?)c.S.Get("members", memberId)["status"] ?? 0) == 0,
    };

    static IResult CreateCard(Ctx c)
    {
        var sent = c.Item("board_tasks");
        var title = ((string)sent?["title"])?.Trim();
        if (string.IsNullOrEmpty(title))
            return Api.Error(400, "title", "The card title is required.");
        if (c.Find("lists", (int?)sent["board_list_id"]) is not { } list)
            return Api.Error(400, "board_list_id", "The list is not in this organization.");
        var card = new JObject { ["board_list_id"] = list["id"] };
        var projectId = (int)ProjectOf(c, card)["id"];
        card["title"] = title;
        card["sequence_number"] = c.All("cards").Where(x => (int)ProjectOf(c, x)["id"] == projectId).Max(x => (int?)x["sequence_number"]) + 1 ?? 1;
        card["order"] = c.All("cards").Where(x => (int)x["board_list_id"] == (int)list["id"]).Max(x => (int?)x["order"]) + 1 ?? 1;
        foreach (var key in new[] { "description", "raw_description", "due_date", "planned_start_date", "done_date", "project_item_id" })
            card[key] = null;
        card["member_ids"] = new JArray();
        card["label_ids"] = new JArray();
        card["Priority"] = 0;
        card["project_board_task_status"] = 0;
        return Api.Ok("board_tasks", c.V.Card(c.Add("cards", card)));
    }

    static IResult EditCard(Ctx c)
    {
        if (c.Id == 0)
            return Api.Ok("board_tasks", Array.Empty<JObject>());
        if (c.Find("cards", c.Id) is not { } card)
            return Api.NotFound();
        var sent = c.Item("board_tasks") ?? new JObject();
        var project = ProjectOf(c, card);
        switch (c.Action("board_task_actions"))
        {
            case "task_action_done":
                if (Filters.IsNull(card["done_date"]))
                    card["done_date"] = Api.Now;
                break;
            case "task_action_not_done":
                card["done_date"] = null;
                break;
            case "task_action_edit_description":
                card["description"] = sent["description"];
                card["raw_description"] = sent["raw_description"];
                break;
            case "task_action_manage_member":
                var member = (int?)sent["member_id"] ?? 0;
                if (c.Find("members", member) == null)
                    return Api.Error(400, "member_id", "The member is not in this organization.");
                if (!Toggle(card, "member_ids", member, (bool?)sent["assign"] ?? false))
                    break;
                if ((bool?)sent["assign"] == true)
                    NotificationEndpoints.AssignedToTask(c, card, member);
                break;
            case "task_action_manage_label":
                var label = c.Find("labels", (int?)sent["label_id"]);
                if (label == null || (int)label["project_id"] != (int)project["id"])
                    return Api.Error(400, "label_id", "The label is not one of the card's project.");
                Toggle(card, "label_ids", (int)label["id"], (bool?)sent["assign"] ?? false);
                break;
            case "task_action_edit_planned_start_date":
            case "task_action_edit_planned_end_date":
                var date = Api.ParseDate((string)sent["date_field_value"]);
                if (date == null && !string.IsNullOrWhiteSpace((string)sent["date_field_value"]))
                    return Api.Error(400, "date_field_value", "The date cannot be read.");
                card[c.Action("board_task_actions").EndsWith("start_date") ? "planned_start_date" : "due_date"] = date == null ? null : Api.Local(date.Value);
                break;
            case "task_action_edit_priority":
                var priority = (int?)sent["priority"] ?? -1;
                if (priority is < 0 or > 4)
                    return Api.Error(400, "priority", "The priority must be 0 to 4.");
                card["Priority"] = priority;
                break;
            case "task_action_edit_status":
                var list = c.Find("lists", (int?)sent["board_list_id"]);
                if (list == null)
                    return Api.Error(400, "board_list_id", "The list is not in this organization.");
                card["board_list_id"] = list["id"];
                card["order"] = c.All("cards").Where(x => (int)x["board_list_id"] == (int)list["id"]).Max(x => (int?)x["order"]) + 1 ?? 1;
                break;
            default:
                return Api.Error(400, "action", "Unknown card action.");
        }
        c.S.Touch("cards", card);
        return Api.Ok("board_tasks", c.V.Card(card));
    }

    static JObject ProjectOf(Ctx c, JObject card) =>
        c.S.Get("projects", (int)c.S.Get("boards", (int)c.S.Get("lists", (int)card["board_list_id"])["board_id"])["project_id"]);

    public static bool Toggle(JObject e, string key, int id, bool on)
    {
        var ids = Views.Ids(e, key);
        if (ids.Contains(id) == on)
            return false;
        if (on)
            ids.Add(id);
        else
            ids.Remove(id);
        e[key] = new JArray(ids);
        return true;
    }
}
